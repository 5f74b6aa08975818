/*
 * Runs a data-logging session for the selected inputs. Setting IsStopped to false starts a run;
 * setting it back to true, a timed run filling up in AddData, or an error raised through
 * IsErrorInLogging ends it. The private log flag gates everything: AddData writes only while it is
 * set, and each ending path clears it before touching IsStopped, so the nested setter call does
 * not end the run a second time. AddData is called repeatedly as device data arrives. It first
 * aligns the channels, then copies new ring-buffer samples, thinned by each channel's decimation
 * factor, into per-channel writers.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using Online.DeviceWide;
using Online.Helpers;
using Online.Inputs;
using Online.Logging;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Online.Helpers
{
    /// <summary>
    /// Of the fields declared here, only _MySettings is serialized, so a stored LoggingManager
    /// carries just its settings.
    /// </summary>
    [Serializable]
    public class LoggingManager : BindableBase
    {
        [NonSerialized]
        AppResources myAppResources;

        /// <summary>
        /// Every AddData call made while log is clear arms this flag. The next call made while
        /// logging clears it, after that call has set each channel's begin index and delay.
        /// </summary>
        [NonSerialized]
        bool isRunRecentlyInitiated = false;

        #region Properties / Fields

        /// <summary>
        /// Copies saved settings into the existing MySettings object rather than replacing it. A
        /// null source or null settings makes the settings manager load its defaults. Exceptions go
        /// to the error file and are not rethrown.
        /// </summary>
        public void DeSerialize(LoggingManager source)
        {
            try
            {
                if (source != null && source.MySettings != null)
                {
                    MySettings.Deserialize(source.MySettings);
                }
                else
                {
                    MySettings.Deserialize(null);
                }
            }
            catch (Exception err) { ErrorFileStream.Write(base.GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, err); }
        }

        #region State

        #region IsBusy Property
        [NonSerialized]
        bool _IsBusy;
        /// <summary>
        /// Identifies whether the Datalogger is busy with data logging
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                if (!(_IsBusy == value))
                {
                    _IsBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        #endregion

        #region IsPaused Property (Renamed to make implementation easy to understand)
        [NonSerialized]
        bool _IsPaused;

        /// <summary>
        /// Identifies whether the logging is paused or not
        /// </summary>
        public bool IsPaused
        {
            get { return _IsPaused; }
            set
            {
                // Unlike the other state setters, this one notifies even when the value is
                // unchanged and starts no logging action.
                _IsPaused = value;
                OnPropertyChanged("IsPaused");
            }
        }
        #endregion 

        #region IsStopped Property (Renamed to make implementation easy to understand)
        [NonSerialized]
        bool _IsStopped;

        /// <summary>
        /// Identifies whether the logging is stopped or not
        /// </summary>
        public bool IsStopped
        {
            get { return _IsStopped; }
            set
            {
                if (!(_IsStopped == value))
                {
                    _IsStopped = value;
                    // Stopping calls EndLogging only while log is set. EndLogging and
                    // TerminateLoggingPremature clear log first, so when they set this property
                    // the setter only stores the value and notifies.
                    if (_IsStopped)
                    {
                        if (log)
                            EndLogging();
                    }
                    else
                    {
                        // If InitiateLogging fails, it sets IsStopped back to true from inside
                        // this setter, so the notification below already reports true.
                        InitiateLogging();
                    }
                    OnPropertyChanged("IsStopped");
                }
            }
        }
        #endregion

        /// <summary>
        /// Identifies whether the start/stop button can be pressed
        /// This property is to disable the button click while logging conditions are still being set
        /// </summary>
        #region IsStartStopEnabled Property
        [NonSerialized]
        bool _IsStartStopEnabled;
        public bool IsStartStopEnabled
        {
            get { return _IsStartStopEnabled; }
            set
            {
                if (!(_IsStartStopEnabled == value))
                {
                    _IsStartStopEnabled = value;
                    OnPropertyChanged("IsStartStopEnabled");
                }
            }
        }
        #endregion

        /// <summary>
        /// Identifies there was an error while logging and the process is terminated
        /// </summary>
        #region IsErrorInLogging Property
        [NonSerialized]
        bool _IsErrorInLogging;
        public bool IsErrorInLogging
        {
            get { return _IsErrorInLogging; }
            set
            {
                if (!(_IsErrorInLogging == value))
                {
                    _IsErrorInLogging = value;
                    // TerminateLoggingPremature sets this property back to false from within this
                    // setter. After the notification it reads false, so a later error can raise it
                    // again.
                    if (_IsErrorInLogging)
                    {
                        TerminateLoggingPremature();
                    }
                    OnPropertyChanged("IsErrorInLogging");
                }
            }
        }
        #endregion

        #region IsLogging Property
        [NonSerialized]
        bool _IsLogging;
        /// <summary>
        /// Identifies whether actual logging is being carried out
        /// </summary>
        public bool IsLogging
        {
            get { return _IsLogging; }
            set { _IsLogging = value; }
        }
        #endregion
        #endregion

        #region MySettings Property
        LoggingSettingsManager _MySettings;
        public LoggingSettingsManager MySettings
        {
            get { return _MySettings; }
            set {
                _MySettings = value;
                OnPropertyChanged("MySettings");
            }
        }
        #endregion

        [NonSerialized] const int precision = 3;
        [NonSerialized] DriveInfo di;

        [NonSerialized]
        bool log;

        #endregion

        public LoggingManager(AppResources myAppResources)
        {
            this.myAppResources = myAppResources;
            MySettings = new LoggingSettingsManager(myAppResources);
            // The field starts false, so this runs the full setter, but with log clear it only
            // records the stopped state; no run is started or ended.
            IsStopped = true;
            IsStartStopEnabled = true;
        }

        [NonSerialized]
        LogPreservedData bufferedHeader;

        private void InitiateLogging()
        {
            // A new LogPreservedData is built for each start. Start/stop stays disabled while
            // Inititalize prepares it and is re-enabled whether or not that succeeds.
            bufferedHeader = new LogPreservedData(this);
            IsStartStopEnabled = false;
            ResultError e;
            e = bufferedHeader.Inititalize(_MySettings);
            if (e.IsValid)
            {
                log = true;
            }

            if (!e.IsValid)
            {
                // On failure log is still clear, so stopping here queues no finish; the result's
                // error text is shown in a modal box.
                IsStopped = true;
                UIResponseBasic.DisplayModalMessage(
                    new WPFMessageBoxViewModel(
                        "Logging Failed",
                        e.Error,
                        MessageBoxButton.OK));
            }

            IsStartStopEnabled = true;
        }

        /// <summary>
        /// The order matters. log is cleared before IsStopped is set, so EndLogging does not
        /// queue the normal finish; the buffered header is then disposed with true.
        /// </summary>
        private void TerminateLoggingPremature()
        {
            log = false;
            IsStopped = true;
            IsErrorInLogging = false;
            // The buffered data is disposed on the calling thread, whereas a normal finish is
            // handed to a task.
            bufferedHeader.Dispose(true);
        }


        /// <summary>
        /// Ends a run normally and leaves start/stop disabled until LoggingEndedByLogTaker
        /// re-enables it. EndSuccessfulLogging runs on a thread-pool task, so the caller, possibly
        /// AddData, does not wait for it. Exceptions raised while queuing are swallowed.
        /// </summary>
        private void EndLogging()
        {
            try
            {
                if (log)
                {
                    log = false;
                    IsStartStopEnabled = false;
                    IsStopped = true;
                    
                    System.Threading.Tasks.Task.Run(() => bufferedHeader.EndSuccessfulLogging());
                }
            }
            catch (Exception)
            {

            }
        }

        public void LoggingEndedByLogTaker()
        {
            IsStartStopEnabled = true;
        }

        /// <summary>
        /// With log clear, this only arms the alignment step. With log set, each channel gets the
        /// samples between its last logged position and its communicator's ending position. Any
        /// exception sets IsErrorInLogging, which ends the run at once.
        /// </summary>
        public void AddData()
        {
            if (log)
            {
                try
                {
                    if (isRunRecentlyInitiated)
                    {
                        var index = 0L;
                        var localIndex = 0L; decimal localDelay = (decimal)0.0;
                        // The reference input's local index and delay at the shared index form the
                        // zero point. Each channel's DecimalDelay is its own delay at that index
                        // minus the reference delay, so the reference channel gets 0.
                        index = AppResources.MyMainViewModel.MyInputManager.GetNextIndex_ForReferenceInput();
                        
                        localIndex = bufferedHeader.RelevantInputModels[bufferedHeader.RefInputIndex].MyInput.MyHABIV.GetLocalIndex(index);
                        localDelay = bufferedHeader.RelevantInputModels[bufferedHeader.RefInputIndex].MyInput.MyHABIV.GetLocalDelay(localIndex, index);

                        for (int i = 0; i < bufferedHeader.RelevantInputModels.Count; i++)
                        {
                            LogInputModel inputModelTemp = bufferedHeader.RelevantInputModels[i];
                            DevPackage devPackageTemp = inputModelTemp.MyInput.DevicePackage;

                            inputModelTemp.MyLogBeginIndex = inputModelTemp.MyInput.MyHABIV.GetLocalIndex(index);
                            bufferedHeader.ChannelData[i].DecimalDelay = inputModelTemp.MyInput.MyHABIV.GetLocalDelay(inputModelTemp.MyLogBeginIndex, index) - localDelay;
                        }

                        isRunRecentlyInitiated = false;
                    }

                    bool continueAdding = false;

                    for (int i = 0; i < bufferedHeader.RelevantInputModels.Count; i++)
                    {
                        var inputModelTemp = bufferedHeader.RelevantInputModels[i];

                        long lengthToAdd;
                        // Timed mode skips a full channel and otherwise takes the smaller of what
                        // is still needed and what has arrived. Example: begin 1000, ending 5000,
                        // factor 4, 200 logged and length 500 give available 4000/4-200 = 800 and
                        // remaining 300, so 300 are written. Manual mode writes everything
                        // available.
                        if (!bufferedHeader.IsManual)
                        {
                            if (inputModelTemp.MyLogSizeReached == inputModelTemp.MyRecordingLength)
                                continue;

                            var remainingToLog = inputModelTemp.MyRecordingLength - inputModelTemp.MyLogSizeReached;
                            //this excludes samples not collected from the current block
                            var availableToLog = (int)((inputModelTemp.MyInput.DevicePackage.MyCommunicator.MyEndingPosition - inputModelTemp.MyLogBeginIndex) / inputModelTemp.MyBufferedExtrapolation - inputModelTemp.MyLogSizeReached);
                            lengthToAdd = remainingToLog > availableToLog ? availableToLog : (int)remainingToLog;
                        }
                        else
                        {
                            //this excludes samples not collected from the current block
                            lengthToAdd = (int)((inputModelTemp.MyInput.DevicePackage.MyCommunicator.MyEndingPosition - inputModelTemp.MyLogBeginIndex) / inputModelTemp.MyBufferedExtrapolation - inputModelTemp.MyLogSizeReached);
                        }

                        // Logged samples sit one decimation step apart in the buffer, so begin
                        // 1000 with 200 logged and factor 4 resumes reading at 1800.
                        var localIndex = inputModelTemp.MyLogBeginIndex + inputModelTemp.MyLogSizeReached * inputModelTemp.MyBufferedExtrapolation;

                        LogSingleChannelPreservedData logIndividualTemp = bufferedHeader.ChannelData[i];
                        var data = inputModelTemp.MyInput.InputDataFromDevice;
                        // The AND mask wraps the position into the ring buffer. It equals a
                        // modulus only when the buffer length is a power of two; for example, 8192
                        // gives mask 8191.
                        int mask = data.Length - 1;
                        var decimator = inputModelTemp.MyBufferedExtrapolation;

                        // Access time of modulus operator is around 10ns. 
                        // So, when performance is matter, minimize that operation when you could.
                        if (decimator == 1)
                        {
                            for (int k = 0; k < lengthToAdd; k++)
                                logIndividualTemp.Writer.Write(data[localIndex++ & mask]);
                        }
                        else
                        {
                            for (int k = 0; k < lengthToAdd; k++)
                            {
                                logIndividualTemp.Writer.Write(data[localIndex & mask]);
                                localIndex += decimator;
                            }
                        }

                        inputModelTemp.MyLogSizeReached += lengthToAdd;
                        // In timed mode lengthToAdd never exceeds the remaining count, so every
                        // channel not skipped sets continueAdding. The run ends on the first call
                        // where all channels were already full on entry, which is one call after
                        // the last one fills.
                        if (inputModelTemp.MyLogSizeReached <= inputModelTemp.MyRecordingLength)
                            continueAdding = true;
                    }

                    // Manual runs never end here; only IsStopped or an error ends them.
                    if (!bufferedHeader.IsManual)
                    {
                        if (!continueAdding)
                        {
                            EndLogging();
                            return;
                        }
                    }
                }
                catch (Exception)
                {
                    IsErrorInLogging = true;
                    return;
                }
            }
            else
            {
                isRunRecentlyInitiated = true;
            }
        }

        delegate void avgDelegate(double[] max, double[] min, double[] avg, double[] p);
    }
}
