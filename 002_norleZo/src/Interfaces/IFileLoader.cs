using System.Collections.Generic;
using System.IO;
using GeneralItems.Classes;
using norleZo.Inputs;
using norleZo.Trigger;

namespace norleZo.Interfaces
{
    /// <summary>
    /// Opens a recorded ".is" file and reads its channels' samples and trigger points.
    /// </summary>
    public interface IFileLoader
    {
        /// <summary>
        /// One entry per recorded channel, in header order.
        /// </summary>
        List<SourceInfo> Sources { get; }

        /// <summary>
        /// Null when every channel was copied into memory and the file was closed.
        /// </summary>
        BinaryReader FileReader { get; }

        /// <summary>
        /// Byte offset just past the sample data, where the viewer keeps its per-file settings.
        /// </summary>
        long SerializationStartLocation { get; }

        ResultError OpenFile(string fileName);

        ResultError CloseFile();

        ResultError ReadFile(long startSample, int length, int extrapolation, SourceInfo info, ref double[] data);

        ResultError GetEdgePoint(TriggerStructure data);
    }
}
