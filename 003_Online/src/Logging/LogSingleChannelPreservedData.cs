/*
 * Holds one logged channel's descriptive values, the path of its temporary raw-data file and the
 * writer and reader on that file. WriteToBinary emits the channel's IS header entry, closing the
 * writer first so the sample count can be taken from the file length. Dispose closes both streams
 * and deletes the temporary file on request.
 */
using System;
using System.IO;
using GeneralItems.Classes;
using System.Reflection;

namespace Online.Logging
{
    public class LogSingleChannelPreservedData
    {
        #region Variables and Properties

        public string Name { get; set; }
	
        public int TypeOfDeviceIndex { get; set; }

        public string DeviceID { get; set; }

        public int DeviceChannelIndex { get; set; }

        public double MyDataMultiplier { get; set; }

        public double MyRange { get; set; }

        public double MyRangeMultiplier { get; set; }

        public string MyUnit { get; set; }

        public decimal SamplingRate { get; set; }

        public decimal DecimalDelay { get; set; }

        public long NoOfSamples { get; set; }

        public double MaxNoiseValue { get; set; }

        public BinaryWriter Writer { get; set; }

        public BinaryReader Reader { get; set; }

        public string FileName { get; set; }

        public string MyPath { get; set; }

        /// <summary>
        /// Set by the CSV row loop once this channel's file reaches end of stream.
        /// </summary>
        public bool IsCSVReadCompleted { get; set; }
        #endregion Variables and Properties

        #region Internal Functions
        /// <summary>
        /// The field order must match the IS reader. Range and range multiplier appear only for
        /// bridge-type devices, so entries vary in length.
        /// </summary>
        public void WriteToBinary(BinaryWriter writer)
        {
            writer.Write(Name);
            writer.Write(TypeOfDeviceIndex);
            writer.Write(DeviceID);
            writer.Write(DeviceChannelIndex);
            writer.Write(MyDataMultiplier);
            if (TypeOfDeviceIndex == (int)SharedOnlineAndViewer.Helpers.DeviceType.INTBridge)
            {   // Only INT Bridge has multiple ranges, the INTi2-A1 has only one, hence directing the unspecified
                writer.Write(MyRange);
                writer.Write(MyRangeMultiplier);
            }
            writer.Write(MyUnit);
            writer.Write(SamplingRate);
            writer.Write(DecimalDelay);
            // The writer is closed first, so its buffered data reaches the file and the exclusive
            // open in UpdateSampleNo can succeed.
            if (Writer != null)
            {
                try
                {
                    Writer.Close();
                }
                catch(Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
            }
            UpdateSampleNo();
            writer.Write(NoOfSamples);
        }

        /// <summary>
        /// The count is the file length divided by 8, the size of one double; for example, 800
        /// bytes give 100 samples.
        /// </summary>
        public void UpdateSampleNo()
        {
            using(Reader = new BinaryReader(File.Open(MyPath, FileMode.Open, FileAccess.Read, FileShare.None)))
                NoOfSamples = Reader.BaseStream.Length / 8;
        }

        public void Dispose(bool delete)
        {
            if (Writer != null)
            {
                try { Writer.Close(); }
                catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e); }
            }
            if (Reader != null)
            {
                try { Reader.Close(); }
                catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e); }
            }
            // Without delete, the temporary file stays on disk for recovery after a failed save.
            if (delete)
            {
                if (File.Exists(MyPath)) File.Delete(MyPath);
            }            
        }
        #endregion Functions
    }
}
