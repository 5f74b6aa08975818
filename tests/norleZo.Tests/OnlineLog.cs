using System.IO;
using System.Reflection;
using Online.Logging;
using SharedOnlineAndViewer.Helpers;

namespace norleZo.Tests
{
    /// <summary>
    /// Writes a ".is" file through Online's own logging code.
    /// </summary>
    internal static class OnlineLog
    {
        /// <summary>
        /// Sets up the writer the way LoggingManager and LogPreservedData.Inititalize leave it: one
        /// channel entry per logged input, a temporary file of doubles per channel written through
        /// its Writer, the temporary writers closed, then WriteISFile into the opened ".is" writer.
        /// </summary>
        internal static string WriteIs(string dir, params (string name, DeviceType type, decimal rate, double[] samples)[] channels)
        {
            var log = new LogPreservedData(null) { NoOfInputs = channels.Length, RefInputIndex = 0, LargestDataRateMultiplier = 1 };
            for (int i = 0; i < channels.Length; i++)
            {
                var c = new LogSingleChannelPreservedData
                {
                    Name = channels[i].name,
                    TypeOfDeviceIndex = (int)channels[i].type,
                    DeviceID = "SN" + i,
                    DeviceChannelIndex = i + 1,
                    MyDataMultiplier = 0.5,
                    MyRange = 20,
                    MyRangeMultiplier = 1d,
                    MyUnit = "V",
                    SamplingRate = channels[i].rate,
                    MyPath = Path.Combine(dir, "log" + i + "_.tmp"),
                };
                c.Writer = new BinaryWriter(File.Open(c.MyPath, FileMode.Create, FileAccess.Write, FileShare.None));
                foreach (double d in channels[i].samples) c.Writer.Write(d);
                c.Writer.Close();
                log.ChannelData.Add(c);
            }
            string isPath = Path.Combine(dir, "log.is");
            // The ".is" writer is private and opened by a private step of Inititalize that needs the
            // running application, so it is set directly.
            FieldInfo isWriter = typeof(LogPreservedData).GetField("ISWriter", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var writer = new BinaryWriter(File.Open(isPath, FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                isWriter.SetValue(log, writer);
                log.WriteISFile();
            }
            return isPath;
        }
    }
}
