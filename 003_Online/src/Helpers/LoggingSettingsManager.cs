/*
 * Holds the logging setup (folder, file name, file-type and overwrite choices, recording time and
 * sampling rate) and re-validates it as each piece changes. Most setters call a validator that
 * adds or removes a fixed message in MyErrors or MyWarnings. MyErrors and MySampleErrors together
 * decide IsLoggable, while the disk-space message in MyWarnings does not block logging. Required
 * disk space is recomputed from the selected inputs, their logging rates, the recording time and
 * the file type, then checked against the drive resolved from MyPath. UpdateInputSources must run
 * once the inputs exist, because it subscribes to their selection changes and sets the maximum
 * rate that SetSamplingRate divides down from.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using Online.Inputs;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Online.Helpers
{
    /// <summary>
    /// These fields are serialized: path, file name, name position, both option collections,
    /// recording time text, manual-exit and sample-number flags, requested rate and
    /// maxAllowedSamplingRate. Derived values, messages and the drive handle are not serialized,
    /// and Deserialize rebuilds them by assigning through the setters.
    /// </summary>
    [Serializable]
    public class LoggingSettingsManager: BindableBase
    {
        [NonSerialized]
        AppResources myAppResources;
        /// Identifies the number of selected inputs
        #region MyNoOfSelectedInputs Property
        [NonSerialized]
        int _MyNoOfSelectedInputs;
        /// <summary>
        /// Each assignment re-checks the no-source error and recomputes required space; this setter
        /// raises no change notification of its own.
        /// </summary>
        public int MyNoOfSelectedInputs
        {
            get { return _MyNoOfSelectedInputs; }
            set {
                _MyNoOfSelectedInputs = value;
                ValidateSourceAvailabilty();
                UpdateSpace();
            }
        }
        #endregion

        #region IsLoggable Property
        [NonSerialized]
        bool _IsLoggable;
        public bool IsLoggable
        {
            get { return _IsLoggable; }
            set
            {
                _IsLoggable = value;
                OnPropertyChanged("IsLoggable");
            }
        }
        #endregion

        /// <summary>
        /// Snapshot of each input's ShouldBeLogged taken by UpdateInputSources and indexed like
        /// MyInputs; later selection changes do not refresh it.
        /// </summary>
        [NonSerialized]
        public bool[] isSelectedInputBuffered;

        #region IsNameAtEnd Property
        private bool _IsNameAtEnd;
           
        /// <summary>
        /// When true, an empty file name is accepted and the name is not tested; see
        /// ValidateFileName.
        /// </summary>
        public bool IsNameAtEnd
        {
            get { return _IsNameAtEnd; }
            set {
                if (!(_IsNameAtEnd == value))
                {
                    _IsNameAtEnd = value;
                    ValidateFileName();
                    OnPropertyChanged("IsNameAtEnd");
                }
            }
        }
        #endregion

        #region MyFileName Property
        private string _MyFileName;
        public string MyFileName
        {
            get { return _MyFileName; }
            set {
                _MyFileName = value;
                ValidateFileName();
                OnPropertyChanged("MyFileName");
            }
        }
        #endregion

        #region MyPath Property
        /// <summary>
        /// Drive of MyPath, set by ValidatePath and read by ValidateSpace. It is null while the
        /// path is invalid, and then the space check does nothing.
        /// </summary>
        [NonSerialized]
        DriveInfo di;

        private string _MyPath;
        public string MyPath
        {
            get { return _MyPath; }
            set {
                _MyPath = value;
                ValidatePath();
                OnPropertyChanged("MyPath");
            }
        }
        #endregion

        #region MyFileTypes Property
        private TwoStateSingleSelectableCollection _MyFileTypeOptions;
        public TwoStateSingleSelectableCollection MyFileTypeOptions
        {
            get { return _MyFileTypeOptions; }
            set
            {
                _MyFileTypeOptions = value;
                OnPropertyChanged("MyFileTypeOptions");
            }
        }
        #endregion

        #region MyInputs Property
        
        /// <summary>
        /// Reads the application-wide input collection on every access instead of keeping a list,
        /// so every loop here sees the current inputs.
        /// </summary>
        public ObservableCollection<Input> MyInputs {
            get{
                return AppResources.MyMainViewModel.MyInputs;
            }
        }
        #endregion

        #region MyRequiredSpace Property
        [NonSerialized]
        double  _MyRequiredSpace;
        /// <summary>
        /// Byte estimate from UpdateSpace; each assignment re-checks free space on the selected
        /// drive.
        /// </summary>
        public double MyRequiredSpace
        {
            get { return _MyRequiredSpace; }
            set {
                _MyRequiredSpace = value;
                ValidateSpace();
                OnPropertyChanged("MyRequiredSpace");
            }
        }
        #endregion

        #region MyRecordingLength Property
        /// <summary>
        /// Property to identify the recording time
        /// Calculated in seconds
        /// </summary>
        [NonSerialized]     decimal _MyRecordingTimeS;
        public decimal MyRecordingTimeS
        {
            get { return _MyRecordingTimeS; }
            set {
                _MyRecordingTimeS = value; 
                UpdateSpace();
                OnPropertyChanged("MyRecordingTimeS");
            }
        }
        #endregion

        #region MyRequiredTime Property
        /// <summary>
        /// This 12-character initial text is assigned to the field directly, so it is not
        /// validated. Deserialize replaces any text whose length is not 16.
        /// </summary>
        string _MyRecordingTimeText = "000000000000";

        public string MyRecordingTimeText
        {
            get { return _MyRecordingTimeText; }
            set {
               
                _MyRecordingTimeText = value;
                ValidateTime(_MyRecordingTimeText);
                OnPropertyChanged("MyRecordingTimeText");
            }
        }

        /// <summary>
        /// Parses the layout ddd.hh:mm:ss.fff by position: days at 0-2, hours 4-5, minutes 7-8,
        /// seconds 10-11 and milliseconds 13-15; separator characters are not checked. Any of these
        /// adds timeError and leaves MyRecordingTimeS at its previous value: a wrong length, an
        /// unparsable field, an hour, minute or second out of range, or a total of zero.
        /// </summary>
        private void ValidateTime(string text)
        {
            if (text != null && text.Length == 16)
            {
                int d, h, m, s, ms;
                bool parsedDays = int.TryParse(text.Substring(0, 3), out d);
                bool parsedHours = int.TryParse(text.Substring(4, 2), out h);
                bool parsedMinutes = int.TryParse(text.Substring(7, 2), out m);
                bool parsedSeconds = int.TryParse(text.Substring(10, 2), out s);
                bool parsedMilliseconds = int.TryParse(text.Substring(13, 3), out ms);

                bool valid = parsedDays && parsedHours && parsedMinutes && parsedSeconds && parsedMilliseconds
                    && h < 24 && m < 60 && s < 60;

                // This constructor yields 1 scaled by 10^-3, i.e. 0.001. Example: 001.02:03:04.500
                // gives ((1*24+2)*60+3)*60+4 = 93784 plus 500*0.001, so 93784.5 seconds.
                decimal multiplier = new decimal(1, 0, 0, false, 3);
                decimal totalSeconds = (((d * 24 + h) * 60 + m) * 60 + s) + ms * multiplier;

                if (valid && totalSeconds > decimal.Zero)
                {
                    if (MyErrors.Contains(timeError))
                        MyErrors = MyErrors.Replace(timeError, string.Empty);

                    MyRecordingTimeS = totalSeconds;
                }
                else
                {
                    if (!MyErrors.Contains(timeError))
                        MyErrors += timeError;
                }
            }
            else
            {
                if (!MyErrors.Contains(timeError))
                    MyErrors += timeError;
            }
        }
        #endregion

        #region MyOverwritePermissions Property
       private TwoStateSingleSelectableCollection _MyOverwritePermissions;
        public TwoStateSingleSelectableCollection MyOverwritePermissions
        {
            get { return _MyOverwritePermissions; }
            set {
                _MyOverwritePermissions = value;
                OnPropertyChanged("MyOverwritePermissions");
            }
        }
        #endregion

        #region MyErrors Property
        /// <summary>
        /// Each message appears at most once in its string: validators test Contains before
        /// appending and remove it with Replace, so the remaining messages keep the order in which
        /// the problems appeared.
        /// </summary>
        [NonSerialized] static string nameError = "Invalid file name" + Environment.NewLine;
        [NonSerialized] static string pathError = "Invalid path" + Environment.NewLine;
        [NonSerialized] static string spaceWarning = "Not enough space" + Environment.NewLine;
        [NonSerialized] static string timeError = "Not Valid Time" + Environment.NewLine;
        [NonSerialized] static string sourceError = "No Source is Selected" + Environment.NewLine;
        [NonSerialized] static string sampleError = "Not Enough Samples";

        [NonSerialized]
        string _MyErrors;
        /// <summary>
        /// Every assignment recomputes IsLoggable. It is true only when MyErrors is empty and
        /// either no sample error is set or IsManualExit is on. IsLoggable is assigned only when
        /// its value flips.
        /// </summary>
        public string MyErrors
        {
            get { return _MyErrors; }
            set {
                _MyErrors = value;
                if ((MyErrors == String.Empty) && (MySampleErrors == null || IsManualExit))
                {
                    if(!IsLoggable)
                        IsLoggable = true;
                }
                else
                {
                    if (IsLoggable)
                        IsLoggable = false;
                }

                OnPropertyChanged("MyErrors");
            }
        }

        [NonSerialized]
        string _MySampleErrors;
        /// <summary>
        /// Uses the same rule as MyErrors, so whichever string changes, IsLoggable reflects both.
        /// </summary>
        public string MySampleErrors
        {
            get { return _MySampleErrors; }
            set
            {
                _MySampleErrors = value;
                if ((MyErrors == String.Empty) && (MySampleErrors == null || IsManualExit))
                {
                    if (!IsLoggable)
                        IsLoggable = true;
                }
                else
                {
                    if (IsLoggable)
                        IsLoggable = false;
                }

                OnPropertyChanged("MySampleErrors");
            }
        }
        #endregion

        #region MyWarnings Property
        [NonSerialized]
        string _MyWarnings;
        public string MyWarnings
        {
            get { return _MyWarnings; }
            set {
                _MyWarnings = value;
                OnPropertyChanged("MyWarnings");
            }
        }
        #endregion

        #region IsManualExit Property
        private bool _IsManualExit;
        /// <summary>
        /// Manual exit makes UpdateSpace set required space to 0, which normally clears the space
        /// warning when a drive is known.
        /// </summary>
        public bool IsManualExit
        {
            get { return _IsManualExit; }
            set { 
                _IsManualExit = value;
                UpdateSpace();
                OnPropertyChanged("IsManualExit");
            }
        }
        #endregion

        #region IsSampleNoRequired Property
        private bool _IsSampleNoRequired;
        /// <summary>
        /// Affects only the space estimate, adding the digits of sample numbers when a .csv file is
        /// written.
        /// </summary>
        public bool IsSampleNoRequired
        {
            get { return _IsSampleNoRequired; }
            set {
                if (!(_IsSampleNoRequired == value))
                    _IsSampleNoRequired = value;
                UpdateSpace();
                OnPropertyChanged("IsSampleNoRequired");
            }
        }
        #endregion

        #region MyRequiredSamplingRate Property

        /// <summary>
        /// Requested rate in samples per second; SetSamplingRate derives the rate actually applied.
        /// </summary>
        double _MyRequiredSamplingRate = 125000;

        public double MyRequiredSamplingRate
        {
            get { return _MyRequiredSamplingRate; }
            set { 
               
                _MyRequiredSamplingRate = value;
                SetSamplingRate();
                OnPropertyChanged("MyRequiredSamplingRate");
            }
        }
        
        /// <summary>
        /// Maximum rate taken from the first input's device in UpdateInputSources. It stays 0 until
        /// then, which makes SetSamplingRate report 0 and leave the inputs untouched.
        /// </summary>
        decimal maxAllowedSamplingRate = 0;

        [NonSerialized]
        double dataRateValue = 0;
        /// <summary>
        /// Sets sampling rate of all the channels at once
        /// </summary>
        private void SetSamplingRate()
        {
            // Applies one whole-number decimation of the maximum rate to every input. The
            // requested rate must be nonzero for the division; Deserialize replaces values below 1
            // with 125000.
            if (maxAllowedSamplingRate > 0)
            {
                // Example: maximum 1,000,000 and request 300,000 give about 3.33, rounded to 3, so
                // 333,333.33 is applied. A request above twice the maximum rounds to 0 and is
                // raised to 1, so the maximum itself is used. Math.Round on decimal rounds halves
                // to even, so 2.5 becomes 2.
                int decimation = (int)Math.Round(maxAllowedSamplingRate / (decimal)_MyRequiredSamplingRate);
                if (decimation < 1)
                    decimation = 1;

                decimal selectedDataRate = maxAllowedSamplingRate / (decimal)decimation;
                if (selectedDataRate < 1)
                    selectedDataRate = 1;
                
                MySelectedSamplingRate = (double)selectedDataRate;

                for (int i = 0; i < MyInputs.Count; i++)
                {
                    MyInputs[i].MySelectedLoggingSampleRate = (double)selectedDataRate;
                }
            }
            else MySelectedSamplingRate = 0;
        }

        #endregion

        #region MySelectedSamplingRate Property
        [NonSerialized]
         double _MySelectedSamplingRate;
        public double  MySelectedSamplingRate 
        {
            get { return _MySelectedSamplingRate; }
            set {
                _MySelectedSamplingRate = value;
                OnPropertyChanged("MySelectedSamplingRate"); 
            }
        }
        #endregion 
        /// <summary>
        /// Subscribes to updatings of the logging inputs and updates the non-buffered information of selected inputs to local variables.
        /// </summary>
        public void UpdateInputSources()
        {
            isSelectedInputBuffered = new bool[AppResources.MyMainViewModel.MyInputs.Count ];
            for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++ )
            {
                isSelectedInputBuffered[i] = AppResources.MyMainViewModel.MyInputs[i].ShouldBeLogged;
                 // Removing the handler before adding it keeps one subscription per input however
                 // often this method runs.
                 AppResources.MyMainViewModel.MyInputs[i].LoggingInputUpdated -= MyInputs_LoggingInputUpdated;
                 AppResources.MyMainViewModel.MyInputs[i].LoggingInputUpdated += MyInputs_LoggingInputUpdated;
            }

            if (MyInputs.Count > 0)
            {
                // The first input's device rate serves as the maximum for all inputs; with no
                // inputs, the previous maximum is kept.
                maxAllowedSamplingRate = MyInputs[0].DevicePackage.DecimalBufferedDataRate;
            }

            // SetSamplingRate runs before UpdateSelection, so the space estimate triggered through
            // MyNoOfSelectedInputs uses the newly applied per-input rates.
            SetSamplingRate();

            UpdateSelection();
        }
        
        /// <summary>
        /// Any change in an input's logging selection recounts selected inputs and recomputes
        /// required space.
        /// </summary>
        void MyInputs_LoggingInputUpdated(object sender, EventArgs e)
        {
            UpdateSelection();
            UpdateSpace();
        }

        void MyFileTypeOptions_SelectionUpdated(object sender, EventArgs e)
        {
            UpdateSpace();
        }

        public LoggingSettingsManager(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            // Both strings start empty before any validator runs, because every validator calls
            // Contains on them.
            MyErrors = string.Empty;
            MyWarnings = string.Empty;

            MyOverwritePermissions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyOverwritePermissions.AddItem(
                new TwoStateSelectUnselectEvent()
                {
                    MyName = "Replace Existing Files"
                }
                );
            MyOverwritePermissions.AddItem(
               new TwoStateSelectUnselectEvent()
               {
                   MyName = "Make Numbered Files If Already Exists "
               }
               );

            MyFileTypeOptions = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            // The handler is attached before the options are added, so any selection event raised
            // while filling them already recomputes space.
            MyFileTypeOptions.SelectionUpdated += new EventHandler<EventArgs>(MyFileTypeOptions_SelectionUpdated);
            
            // Item order matters: UpdateSpace reads index 0 as both files, 1 as .is only and 2 as
            // .csv only.
            MyFileTypeOptions.AddItem(
               new TwoStateSelectUnselectEvent()
               {
                   MyName = "Save both .csv and .is files"
               }
               );
            MyFileTypeOptions.AddItem(
               new TwoStateSelectUnselectEvent()
               {
                   MyName = "Keep only .is file"
               }
               );
            MyFileTypeOptions.AddItem(
               new TwoStateSelectUnselectEvent()
               {
                   MyName = "Keep only .csv file"
               }
               );

            // With no path or name yet, the validators below leave name and path errors in
            // MyErrors, so IsLoggable starts false until Deserialize supplies them.
            UpdateSelection();
            UpdateSpace();
            ValidateFileName();
            ValidateSourceAvailabilty();
            ValidatePath();
            ValidateSpace();
        }

        private void ValidateFileName()
        {
            try
            {
                // A name is required unless IsNameAtEnd is set. When a name is tested,
                // constructing a FileInfo is the test: any exception it throws lands in the catch
                // and records nameError.
                if (((MyFileName != null) && (MyFileName != String.Empty) ) || IsNameAtEnd)
                {
                    if (!IsNameAtEnd)
                    {
                        FileInfo f = new FileInfo(MyFileName); // check if the name is invalid
                    }

                    if (MyErrors.Contains(nameError))
                        MyErrors = MyErrors.Replace(nameError, string.Empty);
                }
                else
                {
                    if(!MyErrors.Contains(nameError))
                        MyErrors += nameError;
                }
            }
            catch(Exception)
            {
                if (!MyErrors.Contains(nameError))
                    MyErrors += nameError;
            }
        }

        private void ValidatePath()
        {
            try
            {
                // Only paths containing ':' are accepted, so a path without a drive designator
                // counts as invalid. The root of the full path gives the DriveInfo for the space
                // check, and space is re-checked at once against the new drive.
                if (MyPath != null && MyPath.Contains(':') && (MyPath != String.Empty))
                {
                    FileInfo f = new FileInfo(MyPath); // check if the path is invalid
                    string root = Path.GetPathRoot(f.FullName);
                    di = new DriveInfo(root);

                    if (MyErrors.Contains(pathError))
                        MyErrors = MyErrors.Replace(pathError, string.Empty);

                    ValidateSpace();
                }
                else
                {
                    // Clearing di stops later space checks, so any space warning already present
                    // stays until a valid path is set.
                    di = null;

                    if(!MyErrors.Contains(pathError) )
                        MyErrors += pathError;
                }
            }
            catch(Exception)
            {
                di = null;

                if (!MyErrors.Contains(pathError))
                    MyErrors += pathError;
            }
        }

        private void ValidateSpace()
        {
            try
            {
                // Free space must be strictly greater than the estimate; equality also adds the
                // warning. If reading TotalFreeSpace throws, for example when the drive is not
                // ready, the warning is added as well.
                if (di != null)
                {
                    if (di.TotalFreeSpace > MyRequiredSpace)
                    {
                        if(MyWarnings.Contains(spaceWarning))
                            MyWarnings = MyWarnings.Replace(spaceWarning, string.Empty);
                    }
                    else
                    {
                        if(!MyWarnings.Contains(spaceWarning))
                            MyWarnings += spaceWarning;
                    }
                   
                }
            }
            catch (Exception)
            {
                if (!MyWarnings.Contains(spaceWarning))
                    MyWarnings += spaceWarning;
            }
        }

        private void ValidateSourceAvailabilty()
        {
            if (MyNoOfSelectedInputs != 0)
            {
                if(MyErrors.Contains(sourceError))
                    MyErrors = MyErrors.Replace(sourceError, string.Empty);
            }
            else
            {
                if(!MyErrors.Contains(sourceError))
                    MyErrors += sourceError;
            }
        }

        /// <summary>
        /// Estimates the bytes a timed run will write; with manual exit there is no fixed length,
        /// so the estimate is 0. It also writes each logged input's MyRecordingLength. Exceptions
        /// are swallowed and leave the previous estimate.
        /// </summary>
        private void UpdateSpace()
        {
            if (IsManualExit)
                MyRequiredSpace = 0;
            else
            {
                try
                {
                    long length = 0;
                    long sampleNumberBytes = 0;
                    for (int i = 0; i < MyInputs.Count; i++)
                    {
                        if (MyInputs[i].ShouldBeLogged)
                        {
                            // Length rounds up: 125000 samples/s for 0.5 s gives 62500, and 3
                            // samples/s for 0.5 s gives ceil(1.5) = 2.
                            MyInputs[i].MyRecordingLength = (long)Math.Ceiling(((decimal)MyInputs[i].MySelectedLoggingSampleRate) * MyRecordingTimeS);
                            
                            if (this.IsSampleNoRequired && (this.MyFileTypeOptions.MySelectedIndex == 0 || this.MyFileTypeOptions.MySelectedIndex == 2))
                            {
                                {
                                    string s = MyInputs[i].MyRecordingLength.ToString();
                                    int lengthOfString = s.Length;
                                    long numbersWithLowerPlaces = 0;

                                    // Counts the digits of the numbers 1 to N: full blocks of
                                    // shorter numbers, then N's own block. Example N = 150: 9*1 +
                                    // 90*2 = 189 for 1..99, then (150-99)*3 = 153, total 342.
                                    // numbersWithLowerPlaces restarts per input while
                                    // sampleNumberBytes accumulates across inputs.
                                    for (int j = 0; j < lengthOfString - 1; j++)
                                    {
                                        numbersWithLowerPlaces += 9 * (long)Math.Pow(10, j);
                                        sampleNumberBytes += 9 * (long)Math.Pow(10, j) * (j + 1);
                                    }

                                    sampleNumberBytes += (MyInputs[i].MyRecordingLength - numbersWithLowerPlaces) * (lengthOfString);
                                }
                            }
                            length += MyInputs[i].MyRecordingLength;
                        }
                    }

                    // Bytes per sample are 26 for both files, 18 for .csv only and 16 for .is
                    // only. The 4000 extra bytes and the sample-number digits are added only when
                    // a .csv is written. Any other index leaves the estimate unchanged.
                    if (MyFileTypeOptions.MySelectedIndex == 0)
                        MyRequiredSpace = (length * 26 + sampleNumberBytes + 4000);
                    else if (MyFileTypeOptions.MySelectedIndex == 2)
                        MyRequiredSpace = (length * 18 + sampleNumberBytes + 4000);
                    else if (MyFileTypeOptions.MySelectedIndex == 1)
                        MyRequiredSpace = (length * 16);
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Counts inputs with ShouldBeLogged; assigning the count re-runs the no-source check and
        /// the space estimate. If the inputs cannot be read, the exception is swallowed and the
        /// count stays as it was.
        /// </summary>
        private void UpdateSelection()
        {
            try
            {
                int selectedNumber = 0;

                for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
                {
                    if (AppResources.MyMainViewModel.MyInputs[i].ShouldBeLogged)
                    {
                        selectedNumber++;
                    }
                }
                
                MyNoOfSelectedInputs = selectedNumber;
            }
            catch (Exception)
            { }
        }

        #region Serializing / De-Serializing
        /// <summary>
        /// Restores settings through the public setters, so each validator and the space estimate
        /// run as values arrive. Missing or empty values fall back to defaults: the personal
        /// folder, a fixed name, one second and 125000 samples/s. Option collections keep their
        /// instances and copy the saved selection.
        /// </summary>
        public void Deserialize(LoggingSettingsManager source)
        {
            try
            {
                if (source != null)
                {
                    if(!string.IsNullOrEmpty(source.MyPath))
                        MyPath = source.MyPath;
                    else
                        MyPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

                    if(!string.IsNullOrEmpty(source.MyFileName))
                        MyFileName = source.MyFileName;
                    else
                        MyFileName = "syvoZo Data";

                    if(source.MyOverwritePermissions != null)
                        MyOverwritePermissions.DeSerialize(source.MyOverwritePermissions);
                    else
                        MyOverwritePermissions.DeSerialize(null);

                    IsManualExit = source.IsManualExit;

                    if (source.MyFileTypeOptions != null)
                        MyFileTypeOptions.DeSerialize(source.MyFileTypeOptions);
                    else
                        MyFileTypeOptions.DeSerialize(null);

                    IsSampleNoRequired = source.IsSampleNoRequired;

                    IsNameAtEnd = source.IsNameAtEnd;

                    if (source.MyRecordingTimeText == null || source.MyRecordingTimeText.Length != 16)
                        MyRecordingTimeText = "000.00:00:01.000";
                    else
                        MyRecordingTimeText = source.MyRecordingTimeText;

                    // Rates below 1 are replaced, which keeps SetSamplingRate from dividing by
                    // zero.
                    if(source.MyRequiredSamplingRate >= 1)
                        MyRequiredSamplingRate = source.MyRequiredSamplingRate;
                    else
                        MyRequiredSamplingRate = 125000;
                }
                else
                {
                    MyPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                    MyFileName = "syvoZo Data";
                    MyOverwritePermissions.DeSerialize(null);
                    IsManualExit = false;
                    MyFileTypeOptions.DeSerialize(null);
                    IsSampleNoRequired = true;
                    IsNameAtEnd = false;
                    MyRecordingTimeText = "000.00:00:01.000";
                    MyRequiredSamplingRate = 125000;
                }
            }
            catch (Exception err) {ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, err);}
        }
        #endregion
    }
}
