using System;
using System.IO;
using System.Reflection;
using Online.Logging;
using Xunit;

namespace Online.Tests
{
    /// <summary>
    /// The ".csv" file written at the end of a logging run from the channels' temporary files.
    /// </summary>
    public class LogCsvTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "OnlineLogCsv" + Guid.NewGuid().ToString("N"));

        public LogCsvTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CsvHoldsTheHeaderAndOneRowPerSampleWithEmptyCellsForAShorterChannel()
        {
            // As Inititalize and AddData leave a run: a temporary file of doubles per channel,
            // closed before the file is written.
            LogPreservedData log = new LogPreservedData(null) { NoOfInputs = 2 };
            double[][] samples = { new double[] { 1.5, -2, 3 }, new double[] { 0.25 } };
            for (int i = 0; i < 2; i++)
            {
                LogSingleChannelPreservedData channel = new LogSingleChannelPreservedData()
                {
                    Name = "CH " + (i + 1), DeviceID = "SN" + i, DeviceChannelIndex = i + 1, MyUnit = "V",
                    SamplingRate = 1000m / (i + 1), DecimalDelay = 0, MyPath = Path.Combine(dir, "run" + i + "_.tmp")
                };
                using (BinaryWriter writer = new BinaryWriter(File.Create(channel.MyPath)))
                    foreach (double d in samples[i])
                        writer.Write(d);
                log.ChannelData.Add(channel);
            }

            string csvPath = Path.Combine(dir, "run.csv");
            // The writer is private and opened by a step of Inititalize that needs the running
            // program, so it is set directly.
            using (StreamWriter csv = new StreamWriter(File.Create(csvPath)))
            {
                typeof(LogPreservedData).GetField("CSVWriter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(log, csv);
                log.WriteCSVFile();
            }

            string nl = Environment.NewLine;
            Assert.Equal(
                "Software version,1.1.0.0" + nl + "No Of Inputs,2" + nl + "Name,CH 1,CH 2" + nl + "ID,SN0,SN1" + nl +
                "Channel,1,2" + nl + "Unit,V,V" + nl + "Sampling Rate,1000,500" + nl + "Delay,0,0" + nl + "No Of Samples,3,1" + nl +
                "1,1.500E+000,2.500E-001" + nl + "2,-2.000E+000," + nl + "3,3.000E+000," + nl,
                File.ReadAllText(csvPath));
        }
    }
}
