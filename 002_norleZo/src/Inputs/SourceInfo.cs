/*
 * Describes one recorded input channel: header fields read from a binary stream in one of two
 * layouts, coarse and detailed transform sizes derived from the sample rate, flags with messages
 * telling whether spectrum and detailed analysis can run, and a reduced preview scaled to 0 to
 * 100. Samples are 8-byte doubles starting at byte offset StartIndex, so a header read and
 * StartIndex must be in place before EvaluateBasics, ReadData or CopyDataToDoubleArray, and
 * AllignToBoundary needs ReadData first. CopyDataToDoubleArray loads every sample into memory and
 * switches MyDataReadMethodType from FileRead to DoubleArray.
 */
using System;
using System.IO;
using GeneralItems.Methods;
using norleZo.ApplicationWide;

namespace norleZo.Inputs
{
    public class SourceInfo
    {
        /// <summary>
        /// Upper bound on preview points; ReadData takes every n-th sample so the preview holds at
        /// most this many.
        /// </summary>
        private const int dataDiagramPoints = 1000;
        private const int maxSingleReadDoubleSize = 65536 * 8;
        /// <summary>
        /// Works out to 4,194,304 bytes per chunk, that is 524,288 doubles, in
        /// CopyDataToDoubleArray.
        /// </summary>
        private const int maxSingleReadByteSize = maxSingleReadDoubleSize * 8;
        private const int maxSingleReadInt16Size = maxSingleReadByteSize / 2;



        public string Name { get; set; }

        /// <summary>
        /// Byte position in the stream where sample data starts; both readers seek to it and
        /// VerifySampleCount measures the available bytes from it.
        /// </summary>
        public long StartIndex { get; set; }

        public long NoOfSamples { get; set; }

        public long NoOfSamplesMinus1 { get; set; }
        public decimal SampleRateDecimal { get; set; }
        public double SampleRateDouble { get; set; }

        public long EndIndex { get; set; }

        public string DeviceID { get; set; }

        public int DeviceTypeIndex { get; set; }

        public double MyDataMultiplier { get; set; }

        /// <summary>
        /// Value in second file format
        /// </summary>
        public double MyRange { get; set; }

        /// <summary>
        /// Value in second file format
        /// </summary>
        public double MyRangeMultiplier { get; set; }


        public string MyUnit { get; set; }

        public int DeviceChannelIndex { get; set; }

        public double Offset { get; set; }

        public int DetailedOrder { get; set; }
        public int DetailedSize { get; set; }
        public int DetailedHalfSize { get; set; }

        public int CoarseOrder { get; set; }
        public int CoarseSize { get; set; }
        public int CoarseHalfSize { get; set; }

        public string DeviceName { get; set; }

        /// <summary>
        /// double normalized to 50 % , i.e. Range (0 - 100)
        /// </summary>
        public double[] DataDiagram { get; set; }

        public double HzPerBin { get; set; }
        public double BinPerHz { get; set; }


        public DataReadMethodType MyDataReadMethodType { get; set; }

        public bool IsSpectrumPossible { get; set; }
        public bool IsAnalysisPossible { get; set; }


        public string SpectrumImpossibleMessage { get; set; }
        public string AnalysisImpossibleMessage { get; set; }

        private void EvaluatePossibilities()
        {
            // Both flags start true and the messages empty, so each check can only turn a flag off
            // and add text.
            IsSpectrumPossible = true;
            IsAnalysisPossible = true;
            SpectrumImpossibleMessage = string.Empty;
            AnalysisImpossibleMessage = string.Empty;

            EvaluateSpectrumPossibility();
            EvaluateAnalysisPossibility();
        }

        private void EvaluateSpectrumPossibility()
        {
            int maxCoarseOrder = 17;
            double pow17 = Math.Pow(2, maxCoarseOrder);
            double maxDataStretchSupported = 3;
            // The limit is fixed at 2^17 regardless of rate, so CoarseOrder is 17 and CoarseSize
            // 131,072; e.g. at 1,000,000 S/s BinPerHz is 0.131072 and HzPerBin about 7.63.
            double maxSpectralSizeThatCanBeConsidered = pow17;
            if (maxSpectralSizeThatCanBeConsidered > pow17) maxSpectralSizeThatCanBeConsidered = pow17 + 1;
            CoarseOrder = (int)Math.Floor(Math.Log(maxSpectralSizeThatCanBeConsidered, 2));
            CoarseSize = (int)Math.Pow(2, CoarseOrder);
            CoarseHalfSize = CoarseSize / 2;
            BinPerHz = CoarseSize / SampleRateDouble;
            HzPerBin = 1 / BinPerHz;

            if (CoarseOrder < 15)
            {
                if (SpectrumImpossibleMessage != string.Empty) SpectrumImpossibleMessage += Environment.NewLine;
                IsSpectrumPossible = false;
                SpectrumImpossibleMessage = "Minimum supported data rate for harmonics and spectrum evaluation is 50 KS / s";
            }

            // 2^15 + 20 = 32,788 samples is the minimum for spectrum.
            if (NoOfSamples < Math.Pow(2, 15) + 20)
            {
                IsSpectrumPossible = false;
                if (SpectrumImpossibleMessage != string.Empty) SpectrumImpossibleMessage += Environment.NewLine;
                SpectrumImpossibleMessage += "Atleast " + (Math.Pow(2, 15) + 20) + " samples are required for harmonics and spectrum evaluation";
            }
        }

        private void EvaluateAnalysisPossibility()
        {
            uint maxDetailedOrder = 21;
            double maxPossibleSampleSizeByDecideByDataRate = Math.Pow(2, maxDetailedOrder);
            double minimumSuppotedDataRateDetailedAnalysis = 0.125;
            // Eight samples per hertz of rate, capped at 2^21 + 1 so the order never passes 21;
            // e.g. 50,000 S/s gives 400,000, order 18 and DetailedSize 262,144, while 1,000,000
            // S/s hits the cap and gives order 21 and size 2,097,152.
            double detailedSelectedPeriod = Math.Floor(SampleRateDouble / minimumSuppotedDataRateDetailedAnalysis);
            if (detailedSelectedPeriod > maxPossibleSampleSizeByDecideByDataRate) detailedSelectedPeriod = maxPossibleSampleSizeByDecideByDataRate + 1;
            DetailedOrder = (int)Math.Floor(Math.Log(detailedSelectedPeriod, 2));
            DetailedSize = (int)Math.Pow(2, DetailedOrder);
            DetailedHalfSize = DetailedSize / 2;

            if (SampleRateDecimal < 50000m)
            {
                IsAnalysisPossible = false;
                AnalysisImpossibleMessage = "Minimum supported data rate for Detailed Analysis is 50 KS / s";
            }

            // The sample minimum comes from AppConstants.DetailedSize, not from the DetailedSize
            // computed above.
            if (NoOfSamples < (AppConstants.DetailedSize + 20))
            {
                IsAnalysisPossible = false;
                if (AnalysisImpossibleMessage != string.Empty) AnalysisImpossibleMessage += Environment.NewLine;
                AnalysisImpossibleMessage += "Atleast " + (AppConstants.DetailedSize + 20) + " samples are required for Detailed Analysis";
            }
        }

        /// <summary>
        /// Needs the sample rates and NoOfSamples set, so it belongs after a header read.
        /// </summary>
        public void EvaluateBasics()
        {
            EvaluatePossibilities();
        }

        public SourceInfo()
        {
            MyDataReadMethodType = DataReadMethodType.FileRead;
        }

        /// <summary>
        /// Fields are read in the exact order they sit in the stream, so one read out of order
        /// shifts every later field; this layout carries Offset as a double and has no unit, which
        /// is fixed to A.
        /// </summary>
        public void ReadInfo_v1(BinaryReader reader)        // will be deprecated
        {
            Name = reader.ReadString();
            DeviceTypeIndex = reader.ReadInt32();
            DeviceID = reader.ReadString();                 // Not realy necessay if it is existing
            DeviceChannelIndex = reader.ReadInt32();        // Not really necessay if it is existing
            // The stored value is a divisor; e.g. 1000 gives a multiplier of 0.001.
            MyDataMultiplier = 1.0 / reader.ReadUInt16();   // Need trial if required
            reader.ReadDouble();                            // Timestamp - Not required as such
            SampleRateDecimal = reader.ReadDecimal();
            Offset = reader.ReadDouble();
            NoOfSamples = reader.ReadInt64();

            SampleRateDouble = (double)SampleRateDecimal;
            NoOfSamplesMinus1 = NoOfSamples - 1;
            MyUnit = "A";
        }

        public void ReadInfo_v2(BinaryReader reader)
        {
            Name = reader.ReadString();
            DeviceTypeIndex = reader.ReadInt32();
            DeviceID = reader.ReadString();                 // Not realy necessay if it is existing
            DeviceChannelIndex = reader.ReadInt32();        // Not really necessay if it is existing
            MyDataMultiplier = reader.ReadDouble();         // Need trial if required
            // Only this device type carries range and range multiplier in the v2 layout; for
            // others those two doubles are absent and both properties keep their previous values.
            if (DeviceTypeIndex == Const_DeviceTypes.INTBridge)     // Cfd - Current
            {
                MyRange = reader.ReadDouble();
                MyRangeMultiplier = reader.ReadDouble();
            }

            MyUnit = reader.ReadString() ;
            SampleRateDecimal = reader.ReadDecimal();
            // This layout stores Offset as a decimal, converted to double here.
            Offset = (double)reader.ReadDecimal();
            NoOfSamples = reader.ReadInt64();

            SampleRateDouble = (double)SampleRateDecimal;
            NoOfSamplesMinus1 = NoOfSamples - 1;
        }

        public void ReadData(BinaryReader reader)
        {
            VerifySampleCount(reader);

            long reducedSampleSize;
            int reducedNoOfSamples;

            if (NoOfSamples > dataDiagramPoints)
            {
                // The point count is floor(NoOfSamples / step), so every read stays inside the
                // data, and the +1 keeps that count below dataDiagramPoints; e.g. 1,500 samples
                // give step 2 and 750 points, and 2,500 give step 3 and 833 points with the last
                // read at sample 2,496.
                reducedSampleSize = NoOfSamples / dataDiagramPoints + 1 ;                                                          // More than one sample has to be considered. Otherwise it may exceed boundary
                reducedNoOfSamples = (int)(NoOfSamples / reducedSampleSize);
            }
            else
            {
                reducedSampleSize = 1;
                reducedNoOfSamples = (int)NoOfSamples;
            }

            double[] myData = new double[reducedNoOfSamples];
            reader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);

            for (int i = 0; i < reducedNoOfSamples; i ++)
            {
                myData[i] = reader.ReadDouble();
                // Skips the step - 1 samples between preview points, 8 bytes each.
                if (reducedSampleSize > 1) reader.BaseStream.Seek((reducedSampleSize - 1) * 8, SeekOrigin.Current);
            }

            DataDiagram = myData;

        }

        public void AllignToBoundary()
        {
            double min;
            double max;

            GenericMethods.GetMinMaxValues(DataDiagram, out min, out max);

            // Flat data, including a one-point preview, maps to the middle value 50, avoiding a
            // division by zero.
            if (max == min)
            {
                for (int i = 0; i < DataDiagram.Length; i++)
                {
                    DataDiagram[i] = 50;
                }
            }
            else
            {
                double diff = max - min;
                for (int i = 0; i < DataDiagram.Length; i++)
                {
                    // Linear map of min to 0 and max to 100; e.g. with min 2 and max 6 a sample of
                    // 3 becomes 25.
                    DataDiagram[i] = (DataDiagram[i] - min) / diff * 100;
                }
            }
        }


        double[] MyCompleteDoubleData;

        public double[] MyDataDouble
        {
            get { return MyCompleteDoubleData; }
        }


        private void VerifySampleCount(BinaryReader reader)
        {
            long available = reader.BaseStream.Length - StartIndex;
            // NoOfSamples must fit in whole 8-byte values after StartIndex; negative values or a
            // header claiming more samples than the bytes hold throw InvalidDataException before
            // any array is allocated.
            if (NoOfSamples < 0 || StartIndex < 0 || available < 0 || NoOfSamples > available / 8)
                throw new InvalidDataException("Number of samples does not match the data available in the file");
        }

        public void CopyDataToDoubleArray(BinaryReader reader)
        {
            VerifySampleCount(reader);
            reader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);
            MyCompleteDoubleData = new double[NoOfSamples];
            long iTotalByteSize = NoOfSamples * 8;
            // Whole chunks are read by the loop and the last chunk by the branch below; e.g.
            // 1,000,000 samples are 8,000,000 bytes, two reads: one full chunk of 524,288 doubles
            // and a remainder of 3,805,696 bytes holding 475,712 doubles.
            int finalReadCount = (int)Math.Ceiling((double)iTotalByteSize / maxSingleReadByteSize);
            int byteRemainder = (int)(iTotalByteSize % maxSingleReadByteSize);
            byte[] byteArray = new byte[maxSingleReadByteSize];
            int index = 0;
            for (int i = 0; i < finalReadCount - 1; i++)
            {
                reader.Read(byteArray, 0, maxSingleReadByteSize);
                // BitConverter decodes each 8-byte group in the machine's byte order.
                for (int j = 0; j < byteArray.Length; j += 8) MyCompleteDoubleData[index++] = BitConverter.ToDouble(byteArray, j);
            }
            if (byteRemainder > 0)
            {
                byteArray = new byte[byteRemainder] ;
                reader.Read(byteArray, 0, byteRemainder);
                for (int i = 0; i < byteArray.Length; i += 8) MyCompleteDoubleData[index++] = BitConverter.ToDouble(byteArray, i);
            }
            else
            {
                // When the byte size is an exact multiple of the chunk, the loop stopped one short
                // and this reads the last full chunk.
                byteArray = new byte[maxSingleReadByteSize];
                reader.Read(byteArray, 0, maxSingleReadByteSize);
                for (int i = 0; i < byteArray.Length; i += 8) MyCompleteDoubleData[index++] = BitConverter.ToDouble(byteArray, i);
            }
            MyDataReadMethodType = DataReadMethodType.DoubleArray;
        }
    }
}
