/*
 * Runs the file side of one logging session. Inititalize selects the inputs flagged for logging
 * and picks a reference input. It resolves file names and opens a temporary binary file per logged
 * channel plus the requested CSV and/or IS outputs. EndSuccessfulLogging closes the channel
 * writers and reads the temporary files back as doubles into the CSV table and/or IS binary. It
 * then offers a final name if requested and calls Dispose, which deletes the temporary files
 * unless building an output threw. ChannelData entries pair by index with RelevantInputModels.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Online.Helpers;
using System.Windows;
using Online.DeviceWide;
using Online.Views;
using Online.Inputs;
using GeneralItems.Classes;
using System.Globalization;
using System.Windows.Threading;
using System.Reflection;

namespace Online.Logging
{
    public class LogPreservedData
    {
        #region Variables

        /// <summary>
        /// Written as the first field of the IS header, as a length-prefixed string.
        /// </summary>
        private const string _RecognitionString = "Soldalin Technologies Device Recognition Value";

        /// <summary>
        /// Written both as the "Software version" row of the CSV and as the second field of the IS
        /// header.
        /// </summary>
        private const string _CompressionVersion = "1.1.0.0";

        /// <summary>
        /// Directory, name stem and ".csv" joined with a backslash; only assigned when a CSV is
        /// requested.
        /// </summary>
        private string CSVPath;

        /// <summary>
        /// Directory, name stem and ".is" joined with a backslash; only assigned when an IS file is
        /// requested.
        /// </summary>
        private string ISPath;
                
        /// <summary>
        /// Opened with FileMode.Create in OpenFileReadersAndWriters and stays null when no IS file
        /// is requested.
        /// </summary>
        private BinaryWriter ISWriter;
        
        /// <summary>
        /// Opened with FileMode.Create in OpenFileReadersAndWriters and stays null when no CSV is
        /// requested.
        /// </summary>
        private StreamWriter CSVWriter;

        /// <summary>
        /// Container
        /// </summary>
        private LoggingManager container;

        /// <summary>
        /// Either the name from the settings or a fixed placeholder when the name is chosen at the
        /// end; only its stem is used to build paths.
        /// </summary>
        private string fileName;

        /// <summary>
        /// When set, files start under a placeholder name with Rename permission, and after logging
        /// the user picks the final name in a window.
        /// </summary>
        private bool isNameAtEnd;

        /// <summary>
        /// Stem shared by the CSV, IS and temporary files; FinalizeNameForRawAndCSV may add a "(n)"
        /// suffix.
        /// </summary>
        private string fileNameWithoutExtension;

        /// <summary>
        /// Target directory for all files; created if it does not exist.
        /// </summary>
        private string path;

        /// <summary>
        /// Index into WindowPermissions; only the Rename value triggers the search for unused
        /// names.
        /// </summary>
        private int permissionType;

        private bool isManual;

        /// <summary>
        /// Set by SelectFileOptions; true for file-type indices 0 and 1.
        /// </summary>
        private bool shouldISBeMade;

        /// <summary>
        /// Set by SelectFileOptions; true for file-type indices 0 and 2.
        /// </summary>
        private bool shouldCsvBeMade;
        #endregion Variables

        #region Properties

        public string RecognitionString { get { return _RecognitionString; } }

        public string CompressionVersion { get { return _CompressionVersion; } }
        
        /// <summary>
        /// Counted up in Inititalize for each flagged input; the CSV loops and per-channel path
        /// loops run over this many ChannelData entries.
        /// </summary>
        public int NoOfInputs { get; set; }

        /// <summary>
        /// Position of the reference input among the logged inputs, not among all inputs; written
        /// into the IS header.
        /// </summary>
        public int RefInputIndex { get; set; }
        
        /// <summary>
        /// Largest DataRateMultiplierForLogging among logged inputs, or 0 when none are logged.
        /// </summary>
        public int LargestDataRateMultiplier { get; set; }

        /// <summary>
        /// One entry per logged input, filled in the same order as RelevantInputModels.
        /// </summary>
        public List<LogSingleChannelPreservedData> ChannelData { get; set; }

        public string FileName { get; set; }

        #endregion Properties

        #region File Writing

        /// <summary>
        /// The header goes first because it refreshes each channel's NoOfSamples from its file
        /// size, and WriteCSVContent uses those counts to bound the rows.
        /// </summary>
        public void WriteCSVFile()
        {   // Write the headings
            WriteCSVHeader();

            // Write the timings and data
            WriteCSVContent();
        }

        /// <summary>
        /// Writes two summary rows followed by seven per-channel rows, each a label then one value
        /// per channel. Two channels named A and B give "Name,A,B".
        /// </summary>
        private void WriteCSVHeader()
        {
            CSVWriter.WriteLine("Software version," + CompressionVersion);
            CSVWriter.WriteLine("No Of Inputs," + NoOfInputs);
            // Write StreamNames
            int lastIndex = NoOfInputs - 1;
            CSVWriter.Write("Name,");
            // Every channel but the last gets a trailing comma; the last is written separately so
            // the row does not end in a comma.
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].Name + ",");
            CSVWriter.Write(ChannelData[lastIndex].Name);
            CSVWriter.Write(Environment.NewLine);
            // Write Device IDs
            CSVWriter.Write("ID,");
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].DeviceID + ",");
            CSVWriter.Write(ChannelData[lastIndex].DeviceID);
            CSVWriter.Write(Environment.NewLine);
            // Write Indices
            CSVWriter.Write("Channel,");
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].DeviceChannelIndex + ",");
            CSVWriter.Write(ChannelData[lastIndex].DeviceChannelIndex);
            CSVWriter.Write(Environment.NewLine);
            // Write Units
            CSVWriter.Write("Unit,");
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].MyUnit + ",");
            CSVWriter.Write(ChannelData[lastIndex].MyUnit);
            CSVWriter.Write(Environment.NewLine);
            // Write Sampling Rates
            CSVWriter.Write("Sampling Rate,");
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].SamplingRate + ",");
            CSVWriter.Write(ChannelData[lastIndex].SamplingRate);
            CSVWriter.Write(Environment.NewLine);
            //Write Decimal Delays (Synchronization delays)
            CSVWriter.Write("Delay,");
            for (int i = 0; i < lastIndex; i++)
                CSVWriter.Write(ChannelData[i].DecimalDelay + ",");
            CSVWriter.Write(ChannelData[lastIndex].DecimalDelay);
            CSVWriter.Write(Environment.NewLine);
            // Write Sizes
            CSVWriter.Write("No Of Samples,");
            // UpdateSampleNo opens each temporary file with FileShare.None, so the channel writers
            // must already be closed when this runs.
            for (int i = 0; i < lastIndex; i++)
            {
                ChannelData[i].UpdateSampleNo();
                CSVWriter.Write(ChannelData[i].NoOfSamples + ",");
            }
            ChannelData[lastIndex].UpdateSampleNo();
            CSVWriter.Write(ChannelData[lastIndex].NoOfSamples);
            CSVWriter.Write(Environment.NewLine);
        }

        /// <summary>
        /// Writes one row per sample index: a 1-based row number, then for each channel its next
        /// double or an empty cell once that channel's file is used up. Counts of 3 and 5 give five
        /// rows, with the first channel's cells empty in rows 4 and 5.
        /// </summary>
        private void WriteCSVContent()
        {
            // Read and Write Equivalent Raw Data, initiate readers
            long maxOfSamples = 0;
            for (int i = 0; i < NoOfInputs; i++)
            {
                // The reader is kept on the channel, so Dispose can still close it if a read
                // throws something other than end of stream.
                ChannelData[i].Reader = new BinaryReader(File.Open(ChannelData[i].MyPath, FileMode.Open, FileAccess.Read, FileShare.None));
                if (ChannelData[i].NoOfSamples > maxOfSamples) maxOfSamples = ChannelData[i].NoOfSamples;
            }
            long no = 0;
            // The loop is bounded by the largest channel count, so shorter channels simply run out
            // early.
            for (long j = 0; j < maxOfSamples; j++)
            {
                // The row number is written before the cells, so every row starts with it even
                // when some channels are empty.
                CSVWriter.Write(++no);
                bool ShouldWrite = false;
                for (int i = 0; i < ChannelData.Count; i++)
                {
                    try
                    {
                        // The separator is written before the channel is checked, which keeps the
                        // columns aligned when a channel has no more data.
                        CSVWriter.Write(",");
                        if (!ChannelData[i].IsCSVReadCompleted)
                        {
                            // E3 with invariant culture gives culture-independent text; for
                            // example, 1234.5 becomes 1.235E+003.
                            CSVWriter.Write(ChannelData[i].Reader.ReadDouble().ToString("E3", CultureInfo.InvariantCulture));
                            ShouldWrite = true;
                        }
                    }
                    catch (EndOfStreamException)
                    {
                        // After end of stream the channel is marked completed, so later rows write
                        // only its separator.
                        ChannelData[i].IsCSVReadCompleted = true;
                    }
                }
                // Stops once no channel supplied a value in the current row.
                if (!ShouldWrite) break;
                CSVWriter.Write(Environment.NewLine);
            }
            // Close the reader
            for (int i = 0; i < NoOfInputs; i++)
                ChannelData[i].Reader.Close();
        }

        /// <summary>
        /// Writes the IS header in a fixed order: recognition string, version, reference index,
        /// largest multiplier, channel count, then each channel's entry. A reader of the file must
        /// follow the same order.
        /// </summary>
        private void WriteISHeader()
        {
            // Write Id
            ISWriter.Write(RecognitionString);
            // Write Compression Version
            ISWriter.Write(CompressionVersion);
            // RefInput No
            ISWriter.Write(RefInputIndex);
            // Largest Multiplier
            ISWriter.Write(LargestDataRateMultiplier);
            // Write Channel No
            ISWriter.Write(NoOfInputs);
            // For each Channel
            for (int i = 0; i < ChannelData.Count; i++)
                ChannelData[i].WriteToBinary(ISWriter);
        }

        /// <summary>
        /// Appends each channel's samples as one contiguous block, channel after channel. Each
        /// block holds exactly the NoOfSamples doubles already recorded in that channel's header
        /// entry.
        /// </summary>
        private void WriteISContent()
        {
            for (int i = 0; i < ChannelData.Count; i++)
            {
                // The using block closes the reader after the copy; the same reader is also stored
                // on the channel.
                using (BinaryReader reader = ChannelData[i].Reader = new BinaryReader(File.Open(ChannelData[i].MyPath, FileMode.Open, FileAccess.Read, FileShare.None)))
                    for (long j = 0; j < ChannelData[i].NoOfSamples; j++)
                        ISWriter.Write(ChannelData[i].Reader.ReadDouble());
            }
        }
       
        /// <summary>
        /// The header must come first because WriteToBinary closes each channel writer and recounts
        /// samples, and WriteISContent copies exactly those counts.
        /// </summary>
        public void WriteISFile()
        {
            // Write the headings
            WriteISHeader();
            // Write the timings and data
            WriteISContent();
        }

        /// <summary>
        /// Cleared and rebuilt on each Inititalize; entry i supplies the values copied into
        /// ChannelData[i].
        /// </summary>
        public List<LogInputModel> RelevantInputModels = new List<LogInputModel>();

        /// <summary>
        /// Snapshot of each input's ShouldBeLogged flag; it is reallocated only when the number of
        /// inputs changes.
        /// </summary>
        private bool[] isInputLogged = new bool[0];
        #endregion File Writing

        #region Initialize

        /// <summary>
        /// ChannelData starts empty, and Inititalize appends one entry per logged input.
        /// </summary>
        public LogPreservedData(LoggingManager container)
        {
            this.container = container;
            ChannelData = new List<LogSingleChannelPreservedData>();
        }

        public bool IsManual { get { return isManual; } }

        /// <summary>
        /// Returns IsValid true only when the settings have no errors, the files opened and at
        /// least one input is logged. Otherwise Error holds the settings errors, an exception
        /// message or "Illegal Number of Inputs". With no flagged input the files are still created
        /// before it returns invalid.
        /// </summary>
        public ResultError Inititalize(LoggingSettingsManager MySettings)
        {
            ResultError result = new ResultError();
            ObservableCollection<Input> Inputs = Online.ApplicationWide.AppResources.MyMainViewModel.MyInputs;
            result.IsValid = false;
            result.Error = string.Empty;
            
            RelevantInputModels.Clear();

            try
            {   // Attempt to open files and fail gracefully
                // Settings errors are passed back unchanged, and no file is touched.
                if (MySettings.MyErrors == string.Empty)
                {   // ...continue...
                    isNameAtEnd = MySettings.IsNameAtEnd;
                    if (!isNameAtEnd)
                    {
                         fileName = MySettings.MyFileName;
                         permissionType = MySettings.MyOverwritePermissions.MySelectedIndex;
                    }
                    else
                    {
                        // With the name chosen at the end, Rename permission forces the search for
                        // an unused name, so a placeholder file already in the folder is not
                        // overwritten.
                        fileName = "Logging output";
                        permissionType = (int)WindowPermissions.Rename;
                    }                   
                    path = MySettings.MyPath;
                    isManual = MySettings.IsManualExit;
                    
                    NoOfInputs = 0;
                    RefInputIndex = 0;
                    LargestDataRateMultiplier = 0;
                    int inputCount = Inputs.Count;
                    // The array is reused when the input count is unchanged; the loop below
                    // overwrites every slot.
                    if (!(isInputLogged.Length == inputCount))
                        isInputLogged = new bool[inputCount];
                    for (int i = 0; i < Inputs.Count; i++)
                    {
                        Input AnInput = Inputs[i];
                        isInputLogged[i] = AnInput.ShouldBeLogged;
                        AnInput.ShouldBeLoggedBuffered = isInputLogged[i];
                        if (isInputLogged[i])
                        {
                            RelevantInputModels.Add(new LogInputModel());
                            // NoOfInputs is still the index of the model just added, because it is
                            // only incremented afterwards.
                            RelevantInputModels[NoOfInputs].SetInput(AnInput);
                            // The strict comparison keeps the first of several equal multipliers
                            // as the reference. Multipliers 2, 4 and 4 give
                            // LargestDataRateMultiplier 4 and RefInputIndex 1.
                            if (LargestDataRateMultiplier < RelevantInputModels[NoOfInputs].DataRateMultiplierForLogging)
                            {
                                LargestDataRateMultiplier = RelevantInputModels[NoOfInputs].DataRateMultiplierForLogging;
                                RefInputIndex = NoOfInputs;
                            }
                            NoOfInputs++;
                            // Each logged input gets a ChannelData entry in the same position as
                            // its model, which InititateChannelHeaderForLogging relies on.
                            ChannelData.Add(new LogSingleChannelPreservedData());
                        }
                    }

                    // Also depends on what to save
                    SelectFileOptions(MySettings);

                    // Save in a folder
                    AssignNames();
                    // The order matters. SelectFileOptions derives the stem and output flags,
                    // which AssignNames needs to build paths, and the directory must exist before
                    // any name check or file open.
                    CreateRequiredDirectory();                    

                    // Optionally name the file after the logging data
                    try
                    {
                        // Names are settled before opening because FileMode.Create would truncate
                        // any existing file with the same name.
                        FinalizeNameForRawAndCSV(MySettings);
                        OpenFileReadersAndWriters();
                    }
                    catch (Exception ex)
                    {
                        // An open failure is reported in Error, and channel header setup is
                        // skipped.
                        result.Error = ex.Message;
                    }

                    if (result.Error == string.Empty)
                    {
                        // Channel headers are filled even when nothing is logged; in that case the
                        // loop does nothing.
                        bool ShouldContinue = RelevantInputModels.Count > 0;                        
                        InititateChannelHeaderForLogging();

                        if (!ShouldContinue)
                        {
                            result.Error = "Illegal Number of Inputs";
                        }
                        else result.IsValid = true;
                    }                    
                }
                else
                {
                    result.Error = MySettings.MyErrors;
                }
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Copies each logged input's descriptive values into the matching ChannelData entry. Delay
        /// and sample count start at zero; the count is later recomputed from the file size.
        /// </summary>
        private void InititateChannelHeaderForLogging()
        {
            for (int i = 0; i < RelevantInputModels.Count; i++)
            {
                // Input Variables
                Input AnInput = RelevantInputModels[i].MyInput;
                LogSingleChannelPreservedData MyPreservedChannelData = ChannelData[i];
                // Get Data from the Input
                MyPreservedChannelData.Name = AnInput.MyName;
                MyPreservedChannelData.TypeOfDeviceIndex = (int)AnInput.myDevResources.MyInfo.TypeOfDevice;
                MyPreservedChannelData.DeviceID = AnInput.DevicePackage.MyCommunicator.MySrNo;
                MyPreservedChannelData.DeviceChannelIndex = AnInput.MyIdentifier.MyShownChannelIndex;
                MyPreservedChannelData.MyDataMultiplier = AnInput.MyDataMultiplier;
                // Only bridge-type channels record a range and a range multiplier of 1, and
                // WriteToBinary writes those two fields under the same device-type test.
                if (AnInput.myDevResources.MyInfo.TypeOfDevice == SharedOnlineAndViewer.Helpers.DeviceType.INTBridge)
                {   // Only INT Bridge has multiple ranges, the INTi2-A1 has only one, hence directing the unspecified
                    // The range is the value of the item currently selected in the input's range
                    // collection.
                    MyPreservedChannelData.MyRange = (((AnInput as INTBridge_Input).MyRanges.MySelectedItem as DoublePrePostFormat).MyValue);
                    MyPreservedChannelData.MyRangeMultiplier = 1d;
                }
                MyPreservedChannelData.MyUnit = AnInput.MyUnits;
                MyPreservedChannelData.SamplingRate = RelevantInputModels[i].DataRateForLogging;
                MyPreservedChannelData.DecimalDelay = 0;
                MyPreservedChannelData.NoOfSamples = 0;
                MyPreservedChannelData.MaxNoiseValue = AnInput.MyTriggerTolerance;
            }
        }

        #endregion

        #region On Exit

        /// <summary>
        /// Normal exit commands of file saving and manual logging
        /// </summary>
        public void Dispose(bool delete)
        {   // Delete temp files and streams opened

            // Each close has its own try, so one failing stream does not stop the other streams or
            // the temporary files from being handled.
            try
            {   // Close Files
                if (CSVWriter != null) CSVWriter.Close();
            }
            catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e); }
            try
            {
                if (ISWriter != null) ISWriter.Close();
            }
            catch (Exception e) { ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e); }
            
            if (ChannelData != null)
            {   // Close Reader
                for (int i = 0; i < ChannelData.Count; i++)
                {
                    // Closes each channel's writer and reader and deletes its temporary file only
                    // when delete is true.
                    ChannelData[i].Dispose(delete);
                }
            }
        }

        /// <summary>
        /// The order matters. Channel writers close first so the temporary files can be reopened
        /// exclusively. Then the CSV and IS outputs are built and the optional rename runs. Finally
        /// the manager is told logging ended and everything is disposed.
        /// </summary>
        public void EndSuccessfulLogging()
        {   // Save files
            bool ShouldDelete = true;
            try
            {
                for (int i = 0; i < ChannelData.Count; i++)
                {
                    try
                    {
                        // A failure to close a channel writer is logged but does not keep the
                        // temporary files.
                        ChannelData[i].Writer.Close();
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                    }                   
                }

                if (shouldCsvBeMade)
                {
                    try
                    {
                        WriteCSVFile();
                        CSVWriter.Close();
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                        // A failure while building the CSV is logged and clears ShouldDelete, so
                        // the temporary files stay on disk.
                        ShouldDelete = false;
                    }
                }

                if (shouldISBeMade)
                {
                    try
                    {
                        WriteISFile();
                        ISWriter.Close();
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                        // A failure while building the IS file likewise keeps the temporary files.
                        ShouldDelete = false;
                    }                    
                }

                // Optionally, rename the file
                if (isNameAtEnd)
                    SaveInNewFile();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                ShouldDelete = false;
            }

            // The manager is notified whether or not saving succeeded.
            container.LoggingEndedByLogTaker();

            // Temporary files are deleted only if no output step threw.
            Dispose(ShouldDelete);
        }

        /// <summary>
        /// Runs the naming window on the dispatcher held by AppResources; from another thread,
        /// Invoke blocks the caller until the window is done.
        /// </summary>
        private void SaveInNewFile()
        {
            if (Online.ApplicationWide.AppResources.MyDispatcher != Dispatcher.CurrentDispatcher)
                Online.ApplicationWide.AppResources.MyDispatcher.Invoke(DispatcherPriority.Send, new System.Action(() => { SaveInNewFileUI(); }));
            else SaveInNewFileUI();
        }

        private void SaveInNewFileUI()
        {
            try
            {
                // When both outputs exist, the CSV path supplies the current name and directory.
                string sourcePath = shouldCsvBeMade ? CSVPath : ISPath;
                string PreviousName = Path.GetFileNameWithoutExtension(sourcePath);
                string path = Path.GetDirectoryName(sourcePath);
                LogNameGetterWindow Window;
                // The window receives one or two extensions, matching the outputs that were
                // actually written.
                if (shouldISBeMade && shouldCsvBeMade) Window = new LogNameGetterWindow(PreviousName, path, ".is", ".csv");
                else if (shouldCsvBeMade) Window = new LogNameGetterWindow(PreviousName, path, ".csv", null);
                else Window = new LogNameGetterWindow(PreviousName, path, ".is", null);
                Window.ShowDialog();
            }
            catch(Exception e)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                // Errors are logged and then shown to the user in a modal message.
                UIResponseBasic.DisplayModalMessageSameThread(new WPFMessageBoxViewModel("Save File Error", e.Message, MessageBoxButton.OK));
            }
        }
        #endregion On Exit

        #region Training Section

        /// <summary>
        /// Under Rename permission, appends "(n)" to the stem, counting from 0, until no CSV, IS or
        /// temporary file with the resulting names exists. If run.csv exists, it tries "run(0)",
        /// then "run(1)" if that is also taken. Afterwards the permission returns to the settings'
        /// choice.
        /// </summary>
        private void FinalizeNameForRawAndCSV(LoggingSettingsManager MySettings)
        {   
            int NewNameIndex = 0;
            if (permissionType == (int)WindowPermissions.Rename)
            {   // Find a name that is not used yet by any of the files to be created
                string fileTitle = fileNameWithoutExtension;
                while (true)
                {   // This ensures protection against more than one copies of the file in the same directory                                
                    bool IsSameExists = false;
                    // The temporary files are checked only when neither output file clashes, since
                    // any single clash is enough to try the next suffix.
                    if (shouldCsvBeMade && File.Exists(CSVPath)) IsSameExists = true;
                    else if (shouldISBeMade && File.Exists(ISPath)) IsSameExists = true;
                    else
                    {   //Check if there is any of the raw files containing the same name already
                        for (int i = 0; i < NoOfInputs; i++)
                        {
                            if (File.Exists(ChannelData[i].MyPath))
                            {
                                IsSameExists = true;
                                break;
                            }
                        }
                    }
                    if (IsSameExists)
                    {   
                        // The suffix is always added to the base stem, not to the previous
                        // attempt, so the names never become "run(0)(1)".
                        fileTitle = fileNameWithoutExtension + "(" + NewNameIndex++ + ")";
                        if (shouldCsvBeMade) CSVPath = path + "\\" + fileTitle + ".csv";
                        if (shouldISBeMade) ISPath = path + "\\" + fileTitle + ".is";
                        // Temporary names append the channel index and "_.tmp" to the stem, for
                        // example run(0)0_.tmp.
                        for (int i = 0; i < NoOfInputs; i++) ChannelData[i].MyPath = path + "\\"  + fileTitle + i + "_.tmp";
                    }
                    else
                    {   //The new name is available
                        break;
                    }
                }
                // The chosen stem is kept so the later rename window starts from it.
                fileNameWithoutExtension = fileTitle;

                // Change the Permissions
                permissionType = MySettings.MyOverwritePermissions.MySelectedIndex;
            }
        }
        
        /// <summary>
        /// Builds every path from the directory and stem with a backslash; two channels with stem
        /// "log" get log0_.tmp and log1_.tmp.
        /// </summary>
        private void AssignNames()
        {
            if (shouldCsvBeMade) CSVPath = path + "\\" + fileNameWithoutExtension + ".csv";
            if (shouldISBeMade) ISPath = path + "\\" + fileNameWithoutExtension + ".is";
            for (int i = 0; i < NoOfInputs; i++) ChannelData[i].MyPath = path + "\\" + fileNameWithoutExtension + i + "_.tmp";
        }
        
        /// <summary>
        /// Opens All File Readers and Writers
        /// </summary>
        private void OpenFileReadersAndWriters()
        {
            // FileMode.Create truncates any existing file, and FileShare.None holds each file
            // exclusively while open, which is why readers can only open them after the writers
            // are closed.
            if (shouldCsvBeMade) CSVWriter = new StreamWriter(File.Open(CSVPath, FileMode.Create, FileAccess.Write, FileShare.None));
            if (shouldISBeMade) ISWriter = new BinaryWriter(File.Open(ISPath, FileMode.Create, FileAccess.Write, FileShare.None));
            // Each of these writers receives the raw doubles for one logged channel.
            for (int i = 0; i < NoOfInputs; i++) ChannelData[i].Writer = new BinaryWriter(File.Open(ChannelData[i].MyPath, FileMode.Create, FileAccess.Write, FileShare.None));
        }
        
        /// <summary>
        /// Index 0 gives both outputs, 1 gives IS only and 2 gives CSV only; any other index yields
        /// IS only.
        /// </summary>
        private void SelectFileOptions(LoggingSettingsManager MySettings)
        {
            // 0 - Is and CSV file
            // 1 - Is file Only
            // 2 - CSV file only

            shouldCsvBeMade = ((MySettings.MyFileTypeOptions.MySelectedIndex == 0) || (MySettings.MyFileTypeOptions.MySelectedIndex == 2));
            shouldISBeMade = !(MySettings.MyFileTypeOptions.MySelectedIndex == 2);
            // The configured name's extension is dropped, because each output adds its own.
            fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);            
        }

        private void CreateRequiredDirectory()
        {
            // Save to the directory selected
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        #endregion Training Section
    }
}
