/*
 * Loads a binary capture file of several sampled channels, then serves their samples and
 * edge-trigger positions to callers. OpenFile checks a fixed header and a version string, reads
 * one SourceInfo per channel, and lays out each channel's block of 8-byte doubles as consecutive
 * byte ranges. Small files are then copied into memory; otherwise the BinaryReader stays open for
 * seek-based reads. ReadFile and GetEdgePoint dispatch on each source's MyDataReadMethodType,
 * either to an in-memory path over MyDataDouble or to a stream path over FileReader. The stream
 * path shares one reader position across all helpers, so every search or read depends on the Seek
 * done just before it. Edge finding walks backwards from EndSample to bracket the latest
 * transition between LevelLow and LevelHigh, then refines it with a small centred moving average
 * around Level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GeneralItems.Classes;
using norleZo.Inputs;
using norleZo.Interfaces;
using norleZo.Trigger;
using SharedOnlineAndViewer.Helpers;
using System.Reflection;
namespace norleZo.Player
{
    public class FileLoader : IFileLoader
    {
        /// <summary>
        /// Upper limits checked in OpenFile before data is copied into memory. The first caps the
        /// sample count summed over all channels; the second caps only the first channel's count.
        /// </summary>
        private const int maxTotalSamplesDoubleArray = 11534336;
        private const int maxSamplesDoubleArray = 6291456;
        /// <summary>
        /// Selects the source-description layout: 0 for the beta version string (ReadInfo_v1) and 1
        /// for the later one (ReadInfo_v2). Only OpenFile sets it.
        /// </summary>
        private int compressionVersionNo = 0;
        /// <summary>
        /// Filled by OpenFile in file order and replaced by a new empty list in CloseFile.
        /// </summary>
        public List<SourceInfo> Sources { get; set; }
        /// <summary>
        /// Stays open while any source reads from the file. The stream-path methods seek this
        /// reader and read from wherever it stands, so its position is state shared between calls.
        /// </summary>
        public BinaryReader FileReader { get; set; }
        public double EndTime { get; set; }
        /// <summary>
        /// Byte offset just past the last channel's sample block, as computed in OpenFile; nothing
        /// after it is read in this class.
        /// </summary>
        public long SerializationStartLocation { get; set; }
        /// <summary>
        /// Read from the header for version 1.1.0.0. The beta version has no such fields and gets 0
        /// here and 1 for LargestDataRateMultiplier.
        /// </summary>
        public int RefInputIndex { get; set; }
        public int LargestDataRateMultiplier { get; set; }
        public FileLoader()
        {
            Sources = new List<SourceInfo>();
        }
        /// <summary>
        /// Returns IsValid true only when the header, every source description and the file-length
        /// check all pass and the sample data were loaded. Otherwise Error holds the first problem
        /// found, and the file is closed with Sources emptied.
        /// </summary>
        public ResultError OpenFile(string fileName)
        {
            // Error stays string.Empty until a check fails; each later stage runs only while it is
            // still empty.
            var temp = new ResultError {Error = string.Empty, IsValid = false};
            var allInMemory = true;
            try
            {
                // Either branch leaves Sources as a fresh empty list; CloseFile also releases a
                // previously opened reader.
                if (FileReader != null)
                    CloseFile();
                else
                    Sources = new List<SourceInfo>();
                // FileShare.None holds the file exclusively for as long as FileReader stays open.
                FileReader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None));
                long totalSamples = 0;
                // The first length-prefixed string must equal a fixed identification value;
                // anything else rejects the file without reading further.
                if (FileReader.ReadString() != "Soldalin Technologies Device Recognition Value")
                    temp.Error = "Illegal Format";
                else
                {
                    var compressionVersion = FileReader.ReadString();
                    // Only these two version strings are accepted; the beta layout carries no
                    // reference-input or multiplier fields.
                    if (compressionVersion == "1.0.0.1 Beta")
                    {
                        RefInputIndex = 0;
                        LargestDataRateMultiplier = 1;
                        compressionVersionNo = 0;
                    }
                    else if (compressionVersion == "1.1.0.0")
                    {
                        RefInputIndex = FileReader.ReadInt32();
                        LargestDataRateMultiplier = FileReader.ReadInt32();
                        compressionVersionNo = 1;
                    }
                    else
                        temp.Error = "Invalid compression";
                    if (temp.Error == string.Empty)
                    {
                        // Number of channels; zero or a negative count ends with "Illegal Number
                        // of Inputs".
                        var size = FileReader.ReadInt32();
                        if (size > 0)
                        {
                            for (var i = 0; i < size; i++)
                            {
                                Sources.Add(new SourceInfo());
                                if (compressionVersionNo == 0)
                                    Sources[i].ReadInfo_v1(FileReader);
                                else
                                    Sources[i].ReadInfo_v2(FileReader);
                                // Summed before the checks below, so a rejected source is counted
                                // too, but the error then stops the load anyway.
                                totalSamples += Sources[i].NoOfSamples;
                                // A negative multiplier, a negative device type index, or a
                                // channel with no samples makes the whole file invalid; the loop
                                // stops at the first bad source.
                                if (Sources[i].MyDataMultiplier < 0 || Sources[i].DeviceTypeIndex < 0 ||
                                    Sources[i].NoOfSamples <= 0)
                                {
                                    temp.Error = "Illegal Format";
                                    break;
                                }
                            }
                            if (temp.Error == string.Empty)
                            {
                                // Sample data starts right after the last source description, and
                                // channels follow one another at 8 bytes per sample. Example: with
                                // data starting at byte 100 and channels of 3 and 2 samples,
                                // channel 0 gets StartIndex 100 and EndIndex 116, channel 1 gets
                                // StartIndex 124 and EndIndex 132, and end is 140.
                                Sources[0].StartIndex = FileReader.BaseStream.Position;
                                long end = Sources[0].StartIndex;
                                for (var i = 1; i < size; i++)
                                {
                                    end += Sources[i - 1].NoOfSamples*8;
                                    // EndIndex is the offset of the channel's last sample, not one
                                    // past it.
                                    Sources[i - 1].EndIndex = end - 8;
                                    Sources[i].StartIndex = end;
                                }
                                if (size > 0)
                                {
                                    end += Sources[size - 1].NoOfSamples*8;
                                    Sources[size - 1].EndIndex = end - 8;
                                }
                                // A stream shorter than the computed end means some channel's
                                // samples are missing.
                                if (FileReader.BaseStream.Length < end)
                                    temp.Error = "Invalid File Length";
                                // Set even when the length check failed; in that case the load is
                                // aborted and the file is closed.
                                SerializationStartLocation = end;
                            }
                        }
                        else
                            temp.Error = "Illegal Number of Inputs";
                    }
                }
                if (temp.Error == string.Empty)
                {
                    // Only the first channel is tested against the per-channel limit. The
                    // true/false result is not used here; the read method each source ends up with
                    // is checked after the loop.
                    if (totalSamples <= maxTotalSamplesDoubleArray && Sources[0].NoOfSamples <= maxSamplesDoubleArray)
                        ReadCompleteFileInDoubleArray(FileReader);
                    for (var i = 0; i < Sources.Count; i++)
                    {
                        // Called on each source in this fixed order, each with the same reader.
                        Sources[i].EvaluateBasics();
                        Sources[i].ReadData(FileReader);
                        Sources[i].AllignToBoundary();
                    }
                    temp.IsValid = true;
                }
            }
            catch (EndOfStreamException ex)
            {
                // Any short read while parsing headers or data is reported as a length problem.
                // Other exceptions pass their own message through. Both are logged.
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                temp.Error = "Invalid File Length";
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                temp.Error = ex.Message;
            }
            if (temp.IsValid)
            {
                // The reader is closed only when no source still needs file reads. If even one
                // source uses FileRead, the file stays open and exclusively locked.
                foreach (SourceInfo t in Sources)
                {
                    if (t.MyDataReadMethodType == DataReadMethodType.FileRead)
                    {
                        allInMemory = false;
                        break;
                    }
                }
                if (allInMemory)
                    CloseLoadedFile();
            }
            else
                CloseFile();
            return temp;
        }
        /// <summary>
        /// Closes and drops the reader but keeps Sources, so in-memory sources stay usable. If
        /// Close throws, it returns false and the reader stays set.
        /// </summary>
        public bool CloseLoadedFile()
        {
            try
            {
                if (FileReader != null)
                {
                    FileReader.Close();
                    FileReader = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                return false;
            }
        }
        /// <summary>
        /// Reopens the file without reading any header, so stream reads rely on the StartIndex
        /// offsets computed by the last OpenFile; the file must still have that layout.
        /// </summary>
        public void OpenTemporaryClosedFile(string fileName)
        {
            FileReader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None));
        }
        /// <summary>
        /// Unlike CloseLoadedFile, this also discards every SourceInfo.
        /// </summary>
        public ResultError CloseFile()
        {
            CloseLoadedFile();
            Sources = new List<SourceInfo>();
            return new ResultError();
        }
        /// <summary>
        /// Asks each source in turn to copy its samples into memory. It stops at the first
        /// exception and reports false; sources handled before that are left as they were.
        /// </summary>
        bool ReadCompleteFileInDoubleArray(BinaryReader reader)
        {
            try
            {
                for (int i = 0; i < Sources.Count; i++)
                    Sources[i].CopyDataToDoubleArray(reader);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
   
        /// <summary>
        /// Fills data with length samples of one channel, taking every extrapolation-th sample from
        /// startSample. A read method other than the two handled gives an error result without
        /// touching data.
        /// </summary>
        public ResultError ReadFile(long startSample, int length, int extrapolation, SourceInfo info, ref double[] data)
        {
            switch (info.MyDataReadMethodType)
            {
                case DataReadMethodType.FileRead:
                    return ReadFileThroughReader(startSample, length, extrapolation, info, ref data);
                case DataReadMethodType.DoubleArray:
                    return ReadFileThroughDoubleArray(startSample, length, extrapolation, info, ref data);
            }
            return new ResultError() { Error = "Invalid Data Read Method!", IsValid = false };
        }

        /// <summary>
        /// Reads from info.MyDataDouble; on success data[k] = source[startSample +
        /// k*extrapolation]. Example: startSample 10, length 4 and extrapolation 3 read indices 10,
        /// 13, 16 and 19, which needs NoOfSamples of at least 20.
        /// </summary>
        ResultError ReadFileThroughDoubleArray(long startSample, int length, int extrapolation, SourceInfo info, ref double[] data)
        {
            var temp = new ResultError { Error = string.Empty, IsValid = false };
            // j walks the source array, while i or k walks the output array; j is narrowed to int
            // because array indices are int.
            int i = 0, j = (int)startSample, k = 0; // k is used in case of extrapolation
            double[] source = info.MyDataDouble;

            try
            {
                // Checks run in order: stride, then buffer, then source, then range. The first one
                // that fails sets Error, and nothing is copied.
                if (extrapolation > 0)
                {
                    // The caller supplies the output buffer, which must be exactly length long; it
                    // is filled in place.
                    if (length > 0 && data != null && data.Length == length)
                    {
                        if (info != null)
                        {
                            // The last source index read is startSample + (length - 1) *
                            // extrapolation, so that must lie within the channel.
                            if (startSample >= 0 && startSample + (long)(length - 1) * extrapolation < info.NoOfSamples)
                            {
                                // Stride 1 copies a contiguous run; otherwise j jumps by the
                                // stride after each copy.
                                if (extrapolation == 1)
                                        while (i < length)
                                            data[i++] = source[j++]; 
                                else
                                    for (; k < length; k++)
                                    {
                                        data[k] = source[j];
                                        j += extrapolation;
                                    }
                                temp.IsValid = true;
                            }
                            else
                                temp.Error = "Invalid start of data requested";
                        }
                        else
                            temp.Error = "Invalid source requested";
                    }
                    else
                        temp.Error = "Invalid length of data requested";
                }
                else
                    temp.Error = "Invalid extrapolation factor requested";
            }
            catch (Exception ex)
            {
                // An exception is only logged: IsValid stays false and Error stays empty, so
                // callers must test IsValid rather than Error.
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }

        /// <summary>
        /// Same checks and result as the in-memory path, but the samples come from FileReader,
        /// which must be open.
        /// </summary>
        ResultError ReadFileThroughReader(long startSample, int length, int extrapolation, SourceInfo info, ref double[] data)
        {
            var temp = new ResultError { Error = string.Empty, IsValid = false };
            try
            {
                if (extrapolation > 0)
                {
                    if (length > 0 && data != null && data.Length == length)
                    {
                        if (info != null)
                        {
                            if (startSample >= 0 && startSample + (long)(length - 1) * extrapolation < info.NoOfSamples)
                            {
                                // Absolute byte offset of the first requested sample: the channel
                                // start plus 8 bytes per earlier sample.
                                FileReader.BaseStream.Seek(info.StartIndex + startSample*8, SeekOrigin.Begin);
                                if (extrapolation == 1)
                                {
                                
                                        var bytes = FileReader.ReadBytes(length*8);
                                        int i = 0, j = 0;
                                        while (i < length)
                                        {
                                            data[i++] = BitConverter.ToDouble(bytes, j);
                                            j += 8;
                                        }
                               
                                }
                                else
                                {
                                    // Bytes to skip after each sample so the next read lands
                                    // extrapolation samples later. Example: extrapolation 3 gives
                                    // 16, so after reading sample n the reader skips n+1 and n+2
                                    // and then reads n+3.
                                    var exo = (extrapolation - 1) * 8;
                                    for (int i = 0; i < length - 1; i++)
                                    {
                                        data[i] = FileReader.ReadDouble();
                                        FileReader.BaseStream.Seek(exo, SeekOrigin.Current);
                                    }
                                    // The last sample is read outside the loop, so no skip is done
                                    // past it.
                                    data[length - 1] = FileReader.ReadDouble();
                                }

                                temp.IsValid = true;
                            }
                            else
                                temp.Error = "Invalid start of data requested";
                        }
                        else
                            temp.Error = "Invalid source requested";
                    }
                    else
                        temp.Error = "Invalid length of data requested";
                }
                else
                    temp.Error = "Invalid extrapolation factor requested";
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }

        /// <summary>
        /// Finds the latest edge of data.EdgeType before EndSample on data.Source, then writes it
        /// to data.TriggerSample and sets IsPossible true. When no edge is bracketed, data is left
        /// unchanged but the result is still valid.
        /// </summary>
        public ResultError GetEdgePoint(TriggerStructure data)
        {
            switch (data.Source.MyDataReadMethodType)
            {
                case DataReadMethodType.FileRead:
                    return GetEdgePointThroughReader(data);
                case DataReadMethodType.DoubleArray:
                    return GetEdgePointThroughDoubleArray(data);
            }
            return new ResultError() { Error = "Invalid Data Read Method!", IsValid = false };
        }

        /// <summary>
        /// In-memory edge search over data.Source.MyDataDouble. Only a null structure, a bad
        /// stride, a source not in Sources, a bad sample range or a non-finite Level gives an
        /// invalid result.
        /// </summary>
        public ResultError GetEdgePointThroughDoubleArray(TriggerStructure data)
        {
            var temp = new ResultError { Error = string.Empty, IsValid = false };
            try
            {
                if (data == null)
                {
                    temp.Error = "Trigger structure received is null";
                    return temp;
                }
                if (data.Extrapolation <= 0)
                {
                    temp.Error = "Invalid extrapolation value";
                    return temp;
                }
                if (!Sources.Contains(data.Source))
                {
                    temp.Error = "Invalid source";
                    return temp;
                }
                // EndSample must be a real sample and lie after StartSample. The backward searches
                // below then stay between StartSample + 1 and EndSample.
                if (data.StartSample >= data.EndSample || data.StartSample < 0 || data.EndSample >= data.Source.NoOfSamples)
                {
                    temp.Error = "Invalid sample length";
                    return temp;
                }
                if (double.IsInfinity(data.Level) || double.IsNaN(data.Level))
                {
                    temp.Error = "Invalid level";
                    return temp;
                }
                // Kept in byte units, as on the stream path, and divided by 8 wherever it is used
                // as an array index.
                var loc = data.EndSample * 8;
                long max = loc;
                if (data.EdgeType == TriggerEdgeType.Falling)
                {
                    // Steps back from EndSample by the stride to the most recent sample at or
                    // below LevelLow. The result is how many samples back that sample lies, or -1
                    // if there is none.
                    long positionOfPreviousCross = FindReverseFlowIndexOfValueSmallerThanOrEqualTo(data.EndSample - data.StartSample, data.LevelLow, data.Extrapolation, data.Source.MyDataDouble, (int)(max/8));
                    if (positionOfPreviousCross >= 0)
                    {
                        // Moves the search start to the sample just before the low point: max/8
                        // becomes EndSample - positionOfPreviousCross - 1.
                        max -= positionOfPreviousCross * 8 + 8;
                        long secondaryPosition;
                        // From there it keeps stepping back until a sample reaches LevelHigh. ret
                        // is that step times the stride, and secondaryPosition is the first step
                        // that reached Level. Example with stride 1, samples 0.4, 0.6, 0.8, 1.0
                        // going back, Level 0.5 and LevelHigh 0.9: secondaryPosition is 1 and ret
                        // is 3.
                        long ret = FindReverseFlowIndexOfValueGreaterThanOrEqualTo(data.EndSample - data.StartSample - (positionOfPreviousCross + 1), data.LevelHigh, data.Level, out secondaryPosition, data.Extrapolation,data.Source.MyDataDouble,(int)(max/8));
                        // A negative ret means nothing at or above Level was found, so no edge is
                        // reported.
                        if (ret >= 0)
                        {
                            // Coarse trigger position relative to EndSample. Example: EndSample
                            // 1000, positionOfPreviousCross 10 and ret 5 give offset -14, so
                            // TriggerSample is 986 when no refinement applies.
                            long offset = -ret - positionOfPreviousCross + 1;
                            int value;
                            int count;
                            int arrayLength;
                            int avgCountMinusOne;
                            int halfAvgCountMinusOne;
                            // Picks the smoothing width from the number of steps between the two
                            // bracketing points. When it returns false (fewer than 6 steps), the
                            // coarse offset is used as is.
                            if (GetAverageItemsIndex(out value, out count, out arrayLength, out avgCountMinusOne, out halfAvgCountMinusOne, ret, secondaryPosition, data.Extrapolation))
                            {
                                // max/8 becomes EndSample - positionOfPreviousCross - ret. That is
                                // the first sample copied, and the items then run forward towards
                                // the low point.
                                max -= ret * 8 - 8;
                                var allItems = GetItemsFromPointAtoB(value, data.Extrapolation, data.Source.MyDataDouble, (int)(max/8));
                                double runningavg;
                                // Centred moving average of count samples, with
                                // halfAvgCountMinusOne on each side. i stops early enough that i +
                                // halfAvgCountMinusOne stays inside allItems. With count 3, the
                                // average at i is (allItems[i-1] + allItems[i] + allItems[i+1]) /
                                // 3.
                                for (var i = halfAvgCountMinusOne; i < value - halfAvgCountMinusOne; i++)
                                {
                                    runningavg = allItems[i];
                                    for (var j = halfAvgCountMinusOne; j > 0; j--)
                                    {
                                        runningavg += allItems[i + j] + allItems[i - j];
                                    }
                                    runningavg /= count;
                                    // The first smoothed value at or below Level marks the falling
                                    // crossing; if none is found, the coarse offset stays.
                                    if (runningavg <= data.Level)
                                    {
                                        offset += i * data.Extrapolation;
                                        break;
                                    }
                                }
                            }
                            // Set whenever both bracketing points were found, whether or not the
                            // smoothing pass moved the offset.
                            data.IsPossible = true;
                            data.TriggerSample = data.EndSample + offset;
                        }
                    }
                }
                else
                {
                    // The rising edge mirrors the falling case. It first finds the latest sample
                    // at or above LevelHigh, then goes further back to one at or below LevelLow,
                    // noting where Level was first met.
                    long positionOfPreviousCross = FindReverseFlowIndexOfValueGreaterThanOrEqualTo(data.EndSample - data.StartSample, data.LevelHigh, data.Extrapolation, data.Source.MyDataDouble, (int)(max / 8));
                    if (positionOfPreviousCross >= 0)
                    {
                        max -= positionOfPreviousCross * 8 + 8;
                        long secondaryPosition;
                        long ret = FindReverseFlowIndexOfValueSmallerThanOrEqualTo(data.EndSample - data.StartSample - (positionOfPreviousCross + 1), data.LevelLow, data.Level, out secondaryPosition, data.Extrapolation, data.Source.MyDataDouble, (int)(max / 8));
                        if (ret >= 0)
                        {
                            long offset = -ret - positionOfPreviousCross + 1;
                            int value;
                            int count;
                            int arrayLength;
                            int avgCountMinusOne;
                            int halfAvgCountMinusOne;
                            if (GetAverageItemsIndex(out value, out count, out arrayLength, out avgCountMinusOne, out halfAvgCountMinusOne, ret, secondaryPosition, data.Extrapolation))
                            {
                                max -= ret * 8 - 8;
                                var allItems = GetItemsFromPointAtoB(value, data.Extrapolation, data.Source.MyDataDouble, (int)(max / 8));
                                bool setFirst = false;
                                double start1 = 0, start2 = 0;
                                double runningavg;
                                // Same centred average as in the falling case, but here the scan
                                // stops at the first smoothed value at or above Level.
                                for (var i = halfAvgCountMinusOne; i < value - halfAvgCountMinusOne; i++)
                                {
                                    runningavg = allItems[i];
                                    for (var j = halfAvgCountMinusOne; j > 0; j--)
                                    {
                                        runningavg += allItems[i + j] + allItems[i - j];
                                    }
                                    runningavg /= count;
                                    if (setFirst)
                                    {
                                        if (runningavg <= data.Level)
                                        {
                                            start2 = i * data.Extrapolation;
                                        }
                                    }
                                    else
                                    {
                                        if (runningavg >= data.Level)
                                        {
                                            start1 = start2 = i * data.Extrapolation;
                                            setFirst = true;
                                            break;
                                        }
                                    }
                                }
                                // For a rising edge, uses the midpoint of the upward crossing
                                // (start1) and the later downward crossing (start2). The loop
                                // breaks right after start1 is set, so start2 keeps the same value
                                // here and the added offset is start1.
                                offset += (long)((start1 + start2) / 2);
                            }
                            data.IsPossible = true;
                            data.TriggerSample = data.EndSample + offset;
                        }
                    }
                }
                // Valid even when no edge was found; callers tell the two cases apart through
                // data.IsPossible.
                temp.IsValid = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                temp.Error = ex.Message;
            }
            return temp;
        }

        /// <summary>
        /// Stream version of the edge search. The same checks and offsets apply, but every search
        /// reads through FileReader from the position set by the Seek before it, so FileReader must
        /// be open.
        /// </summary>
        public ResultError GetEdgePointThroughReader(TriggerStructure data)
        {
            var temp = new ResultError { Error = string.Empty, IsValid = false };
            try
            {
                if (data == null)
                {
                    temp.Error = "Trigger structure received is null";
                    return temp;
                }
                if (data.Extrapolation <= 0)
                {
                    temp.Error = "Invalid extrapolation value";
                    return temp;
                }
                if (!Sources.Contains(data.Source))
                {
                    temp.Error = "Invalid source";
                    return temp;
                }
                if (data.StartSample >= data.EndSample || data.StartSample < 0 || data.EndSample >= data.Source.NoOfSamples)
                {
                    temp.Error = "Invalid sample length";
                    return temp;
                }
                if (double.IsInfinity(data.Level) || double.IsNaN(data.Level))
                {
                    temp.Error = "Invalid level";
                    return temp;
                }
                // Absolute byte offset of EndSample within the file.
                var loc = data.Source.StartIndex + data.EndSample * 8;
                long max = loc;
                FileReader.BaseStream.Seek(loc, SeekOrigin.Begin);
                if (data.EdgeType == TriggerEdgeType.Falling)
                {
                    long positionOfPreviousCross = FindReverseFlowIndexOfValueSmallerThanOrEqualTo(data.EndSample - data.StartSample, data.LevelLow, data.Extrapolation);
                    if (positionOfPreviousCross >= 0)
                    {
                        max -= positionOfPreviousCross * 8 + 8;
                        // The search leaves the reader wherever it stopped, so the next search
                        // must seek explicitly to the sample before the low point.
                        FileReader.BaseStream.Seek(max, SeekOrigin.Begin);
                        long secondaryPosition;
                        long ret = FindReverseFlowIndexOfValueGreaterThanOrEqualTo(data.EndSample - data.StartSample - (positionOfPreviousCross + 1), data.LevelHigh, data.Level, out secondaryPosition, data.Extrapolation);
                        if (ret >= 0)
                        {
                            long offset = -ret - positionOfPreviousCross + 1;
                            int value;
                            int count;
                            int arrayLength;
                            int avgCountMinusOne;
                            int halfAvgCountMinusOne;
                            if (GetAverageItemsIndex(out value, out count, out arrayLength, out avgCountMinusOne, out halfAvgCountMinusOne, ret, secondaryPosition, data.Extrapolation))
                            {
                                max -= ret * 8 - 8;
                                // Seeks to the first sample to be smoothed, as on the in-memory
                                // path: the channel start plus EndSample - positionOfPreviousCross
                                // - ret samples.
                                FileReader.BaseStream.Seek(max, SeekOrigin.Begin);
                                var allItems = GetItemsFromPointAtoB(value, data.Extrapolation); // Oh my! This requires lot of reading, Hard Drives might suffer
                                double runningavg;
                                for (var i = halfAvgCountMinusOne; i < value - halfAvgCountMinusOne; i++)
                                {
                                    runningavg = allItems[i];
                                    for (var j = halfAvgCountMinusOne; j > 0; j--)
                                    {
                                        runningavg += allItems[i + j] + allItems[i - j];
                                    }
                                    runningavg /= count;
                                    if (runningavg <= data.Level)
                                    {
                                        offset += i * data.Extrapolation;
                                        break;
                                    }
                                }
                            }
                            data.IsPossible = true;
                            data.TriggerSample = data.EndSample + offset;
                        }
                    }
                }
                else
                {
                    // Rising edge: first the latest sample at or above LevelHigh, then further
                    // back to one at or below LevelLow.
                    long positionOfPreviousCross = FindReverseFlowIndexOfValueGreaterThanOrEqualTo(data.EndSample - data.StartSample, data.LevelHigh, data.Extrapolation);
                    if (positionOfPreviousCross >= 0)
                    {
                        max -= positionOfPreviousCross * 8 + 8;
                        FileReader.BaseStream.Seek(max, SeekOrigin.Begin);
                        long secondaryPosition;
                        long ret = FindReverseFlowIndexOfValueSmallerThanOrEqualTo(data.EndSample - data.StartSample - (positionOfPreviousCross + 1), data.LevelLow, data.Level, out secondaryPosition, data.Extrapolation);
                        if (ret >= 0)
                        {
                            long offset = -ret - positionOfPreviousCross + 1;
                            int value;
                            int count;
                            int arrayLength;
                            int avgCountMinusOne;
                            int halfAvgCountMinusOne;
                            if (GetAverageItemsIndex(out value, out count, out arrayLength, out avgCountMinusOne, out halfAvgCountMinusOne, ret, secondaryPosition, data.Extrapolation))
                            {
                                max -= ret * 8 - 8;
                                FileReader.BaseStream.Seek(max, SeekOrigin.Begin);
                                var allItems = GetItemsFromPointAtoB(value, data.Extrapolation); // Oh my! This requires lot of reading, Hard Drives might suffer
                                double runningavg;
                                for (var i = halfAvgCountMinusOne; i < value - halfAvgCountMinusOne; i++)
                                {
                                    runningavg = allItems[i];
                                    for (var j = halfAvgCountMinusOne; j > 0; j--)
                                    {
                                        runningavg += allItems[i + j] + allItems[i - j];
                                    }
                                    runningavg /= count;
                                    // On this path, as on the in-memory path, a rising edge is
                                    // placed at the first smoothed value at or above Level.
                                    if (runningavg >= data.Level)
                                    {
                                        offset += i * data.Extrapolation;
                                        break;
                                    }
                                }
                            }
                            data.IsPossible = true;
                            data.TriggerSample = data.EndSample + offset;
                        }
                    }
                }
                // As on the in-memory path, the result is valid even when no edge was bracketed.
                temp.IsValid = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
                temp.Error = ex.Message;
            }
            return temp;
        }
        /// <summary>
        /// Backward scan through FileReader from its current position. Reading a double moves
        /// forward 8 bytes, so seeking back (extrapolation + 1) * 8 bytes lands extrapolation
        /// samples before the one just read. Example: with stride 1 at byte p, it reads p, moves to
        /// p+8, then seeks to p-8.
        /// </summary>
        long FindReverseFlowIndexOfValueGreaterThanOrEqualTo(long length, double value, int extrapolation)
        {
            long temp = -1;
            try
            {
                int size = (int)(length / extrapolation);
                int loop2Count = size - 1;
                int moveBackCount = (extrapolation + 1) * -8;
                // The loop covers size - 1 samples. The last one is read below without a seek
                // back, and a match there returns length - 1.
                for (int i = 0; i < loop2Count; i++)
                {
                    if (FileReader.ReadDouble() >= value)
                    {
                        // Counts samples back from the starting position: step i lies
                        // i*extrapolation samples back.
                        temp = i * extrapolation;
                        break;
                    }
                    FileReader.BaseStream.Seek(moveBackCount, SeekOrigin.Current);
                }
                if (temp == -1)
                    if (FileReader.ReadDouble() >= value)
                        temp = length - 1;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        long FindReverseFlowIndexOfValueSmallerThanOrEqualTo(long length, double value, int extrapolation)
        {
            long temp = -1;
            try
            {
                int size = (int)(length/extrapolation);
                int loop2Count = size - 1;
                int moveBackCount = (extrapolation + 1) * -8;
                for (int i = 0; i < loop2Count; i++)
                {
                    if (FileReader.ReadDouble() <= value)
                    {
                        temp = i*extrapolation;
                        break;
                    }
                    FileReader.BaseStream.Seek(moveBackCount, SeekOrigin.Current);
                }
                if (temp == -1)
                    if (FileReader.ReadDouble() <= value)
                        temp = length - 1;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// Forward scan from the reader's current position over at most length samples. Returns the
        /// index of the first sample at or above value, or -1.
        /// </summary>
        long FindForwardFlowIndexOfValueGreaterThanOrEqualTo(long length, double value)
        {
            long temp = -1;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (FileReader.ReadDouble() >= value)
                    {
                        temp = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// Same forward scan as above, but for the first sample at or below value.
        /// </summary>
        long FindForwardFlowIndexOfValueSmallerThanOrEqualTo(long length, double value)
        {
            long temp = -1;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (FileReader.ReadDouble() <= value)
                    {
                        temp = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// Backward stream scan that stops at the first sample at or above value, while also
        /// tracking samples at or above valueRef. ref2Point is the first such step, counted in
        /// steps; temp is the latest one, which is the stopping sample when value is not below
        /// valueRef. The return is temp times the stride, so it is negative when no sample met
        /// valueRef.
        /// </summary>
        long FindReverseFlowIndexOfValueGreaterThanOrEqualTo(long length, double value, double valueRef, out long ref2Point, int extrapolation)
        {
            long temp = -1;
            bool setFirst = true;
            ref2Point = -1;
            try
            {
                int size = (int)(length / extrapolation);
                int loop2Count = size - 1;
                int moveBackCount = (extrapolation + 1) * -8;
                for (int i = 0; i < loop2Count; i++)
                {
                    var readValue = FileReader.ReadDouble();
                    if (readValue >= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = i;
                            setFirst = false;
                        }
                        temp = i;
                    }
                    if (readValue >= value)
                    {
                        break;
                    }
                    FileReader.BaseStream.Seek(moveBackCount, SeekOrigin.Current);
                }
                // Only when the loop met valueRef nowhere is the last sample checked. A match
                // there sets ref2Point to length - 1 and temp to the loop count.
                if (temp == -1)
                {
                    var readValue = FileReader.ReadDouble();
                    if (readValue >= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = length - 1;
                            setFirst = false;
                        }
                        temp = loop2Count;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp * extrapolation;
        }
        /// <summary>
        /// Mirror of the scan above for falling values: it stops at the first sample at or below
        /// value and tracks samples at or below valueRef.
        /// </summary>
        long FindReverseFlowIndexOfValueSmallerThanOrEqualTo(long length, double value, double valueRef, out long ref2Point, int extrapolation)
        {
            long temp = -1;
            bool setFirst = true;
            ref2Point = -1;
            var moveBackCount = (extrapolation + 1) * -8;
            try
            {
                int size = (int)(length / extrapolation);
                int loop2Count = size - 1;
               
                for (int i = 0; i < loop2Count; i++)
                {
                    var readValue = FileReader.ReadDouble();
                    if (readValue <= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = i;
                            setFirst = false;
                        }
                        temp = i;
                    }
                    if (readValue <= value)
                    {
                        break;
                    }
                    FileReader.BaseStream.Seek(moveBackCount, SeekOrigin.Current);
                }
                if (temp == -1)
                {
                    var readValue = FileReader.ReadDouble();
                    if (readValue <= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = length - 1;
                            setFirst = false;
                        }
                        temp = loop2Count;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp * extrapolation;
        }
        /// <summary>
        /// Reads length samples forward from the reader's current position, taking every
        /// extrapolation-th one. The edge methods call it with length of at least 6, since
        /// GetAverageItemsIndex returns true only then.
        /// </summary>
        double[] GetItemsFromPointAtoB(int length, int extrapolation)
        {
            var temp = new double[length];
            int extraLength = (extrapolation - 1)*8;
            if (extraLength == 0)
            {
                for (int i = 0; i < length; i++)
                    temp[i] = FileReader.ReadDouble();
            }
            else
            {
                // Skips after every sample except the last, so no seek goes beyond the final
                // sample read.
                for (int i = 0; i < length - 1; i++)
                {
                    temp[i] = FileReader.ReadDouble();
                    FileReader.BaseStream.Seek(extraLength, SeekOrigin.Current);
                }
                temp[length - 1] = FileReader.ReadDouble();
            }
            return temp;
        }
        /// <summary>
        /// In-memory backward scan from startIndex in steps of the stride, testing size = length /
        /// extrapolation samples in all. Returns how many samples back the first match lies, or -1.
        /// An index below zero throws; that is logged and gives -1.
        /// </summary>
        long FindReverseFlowIndexOfValueGreaterThanOrEqualTo(long length, double value, int extrapolation, double[] data, int startIndex)
        {
            long temp = -1;
            try
            {
                int size = (int)(length / extrapolation);
                for (long i = 0; i < size; i++)
                {
                    if (data[startIndex] >= value)
                    {
                        temp = i * extrapolation;
                        break;
                    }
                    startIndex -= extrapolation;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        long FindReverseFlowIndexOfValueSmallerThanOrEqualTo(long length, double value, int extrapolation, double[] data, int startIndex)
        {
            long temp = -1;
            try
            {
                int size = (int)(length / extrapolation);
                for (long i = 0; i < size; i++)
                {
                    if (data[startIndex] <= value)
                    {
                        temp = i * extrapolation;
                        break;
                    }
                    startIndex -= extrapolation;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// In-memory forward scan from startIndex over length samples. Returns the index of the
        /// first sample at or above value, or -1.
        /// </summary>
        long FindForwardFlowIndexOfValueGreaterThanOrEqualTo(long length, double value, double[] data, int startIndex)
        {
            long temp = -1;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (data[startIndex++] >= value)
                    {
                        temp = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// Forward scan for the first sample at or below value, or -1.
        /// </summary>
        long FindForwardFlowIndexOfValueSmallerThanOrEqualTo(long length, double value, double[] data, int startIndex)
        {
            long temp = -1;
            try
            {
                for (int i = 0; i < length; i++)
                {
                    if (data[startIndex++] <= value)
                    {
                        temp = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp;
        }
        /// <summary>
        /// In-memory counterpart of the valueRef scan, with the same ref2Point and temp rules.
        /// Every one of the size steps is tested in the loop, and there is no separate last read.
        /// </summary>
        long FindReverseFlowIndexOfValueGreaterThanOrEqualTo(long length, double value, double valueRef, out long ref2Point, int extrapolation, double[] data, int startIndex)
        {
            long temp = -1;
            bool setFirst = true;
            ref2Point = -1;
            try
            {
                int size = (int)(length / extrapolation);
                for (long i = 0; i < size; i++)
                {
                    if (data[startIndex] >= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = i;
                            setFirst = false;
                        }
                        temp = i;
                    }
                    if (data[startIndex] >= value)
                    {
                        break;
                    }
                    startIndex -= extrapolation;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp * extrapolation;
        }
        /// <summary>
        /// Falling-value version of the in-memory valueRef scan.
        /// </summary>
        long FindReverseFlowIndexOfValueSmallerThanOrEqualTo(long length, double value, double valueRef, out long ref2Point, int extrapolation, double[] data, int startIndex)
        {
            long temp = -1;
            bool setFirst = true;
            ref2Point = -1;
            try
            {
                int size = (int)(length / extrapolation);
                for (long i = 0; i < size; i++)
                {
                    if (data[startIndex] <= valueRef)
                    {
                        if (setFirst)
                        {
                            ref2Point = i;
                            setFirst = false;
                        }
                        temp = i;
                    }
                    if (data[startIndex] <= value)
                    {
                        break;
                    }
                    startIndex -= extrapolation;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex);
            }
            return temp * extrapolation;
        }
        /// <summary>
        /// Copies length samples from startIndex onward, every extrapolation-th one, into a new
        /// array.
        /// </summary>
        double[] GetItemsFromPointAtoB(int length, int extrapolation, double[] data, int startIndex)
        {
            var temp = new double[length];
            if (extrapolation == 1)
            {
                for (int i = 0; i < length; i++)
                    temp[i] = data[startIndex++];
            }
            else
            {
                for (int i = 0; i < length; i++)
                {
                    temp[i] = data[startIndex];
                    startIndex+= extrapolation;
                }
            }
            return temp;
        }

        /// <summary>
        /// Chooses the moving-average width from the distance between the two bracketing points.
        /// values = (index1 - index2) / extrapolation, and values/6 rounded down is reduced to 5, 3
        /// or 1. Example: values 20 gives 3, so the caller averages 3 samples with one on each
        /// side; values 40 gives 5; values below 6 give 0 and false.
        /// </summary>
        bool GetAverageItemsIndex(out int values, out int averageCount, out int averagedArrayLength, out int avgCountMinus1, out int halfAvgCountMinus1, long index1, long index2, int extrapolation)
        {
            values = (int)((index1 - index2) / extrapolation);
            averageCount = (int)Math.Floor(values / 6.0);
            if (averageCount >= 5)
                averageCount = 5;
            else if (averageCount >= 3)
                averageCount = 3;
            else if (averageCount >= 1)
                averageCount = 1;
            if (averageCount > 0)
            {
                // halfAvgCountMinus1 is the number of neighbours taken on each side: 2, 1 or 0 for
                // widths 5, 3 and 1.
                averagedArrayLength = values / averageCount;
                avgCountMinus1 = averageCount - 1;
                halfAvgCountMinus1 = avgCountMinus1/2;
                return true;
            }
            averagedArrayLength = 0;
            avgCountMinus1 = 0;
            halfAvgCountMinus1 = 0;
            return false;
        }
    }
}
