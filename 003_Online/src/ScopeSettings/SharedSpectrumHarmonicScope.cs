/*
 * Keeps the FFT window type and alpha value shared by the spectrum and harmonic scopes, and routes
 * each change to the UI thread. A selection in MyWindowTypes reaches MyWindowType through the
 * selection handler. Until DeSerialize finishes, inLockMode makes changes call the update
 * directly. After that, MyAlpha changes go through ChangeAsync, which holds the change and
 * spectral-display locks on a worker thread and marshals the update onto
 * AppResources.MyDispatcher.
 */
using FourierTransformLibrary.WindowFunctions;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using Online.ApplicationWide;
using Online.Helpers;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Online.ScopeSettings
{
    [Serializable]
    public class SharedSpectrumHarmonicScope : BindableBase
    {
        /// <summary>
        /// Only the parameterized constructor sets this, and MyWindowType starts an update only
        /// when it is non-null.
        /// </summary>
        [NonSerialized]
        AppResources myAppResources;

        [NonSerialized]
        WindowFunctionTypes _MyWindowType;
        /// <summary>
        /// The handler is attached before the seven options are added, so any selection raised
        /// while the list fills already reaches MyWindowType.
        /// </summary>
        public SharedSpectrumHarmonicScope()
        {
            MyWindowTypes = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            MyWindowTypes.SelectionUpdated += MyWindowTypes_SelectionUpdated;
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Rectangular, MyName = "Rectangular" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Bartlett, MyName = "Bartlett" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Blackman, MyName = "Blackman" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.FlatTop, MyName = "Flat Top" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Hamming, MyName = "Hamming" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Hanning, MyName = "Hanning" });
            MyWindowTypes.AddItem(new MITFFTWindow() { MyWindowType = WindowFunctionTypes.Kaiser, MyName = "Kaiser" });
        }
        public SharedSpectrumHarmonicScope(AppResources myAppResources) : this()
        {
            try
            {
                this.myAppResources = myAppResources;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }                     
        }
        /// <summary>
        /// A new value triggers an update only if resources are set and inLockMode is true; after
        /// DeSerialize ends, the value is just stored.
        /// </summary>
        public WindowFunctionTypes MyWindowType
        {
            get { return _MyWindowType; }
            set
            {
                if (_MyWindowType != value)
                {
                    _MyWindowType = value;
                    if (myAppResources != null)
                    {
                        if (inLockMode)
                            UpdateWindowSettingsRunInBack();
                    }
                }
            }
        }

        TwoStateSingleSelectableCollection _MyWindowTypes;
        public TwoStateSingleSelectableCollection MyWindowTypes { get => _MyWindowTypes; set { _MyWindowTypes = value; OnPropertyChanged("MyWindowTypes"); } }

        /// <summary>
        /// Copies the enum from the selected MITFFTWindow; a null selection leaves the current type
        /// unchanged.
        /// </summary>
        private void MyWindowTypes_SelectionUpdated(object sender, EventArgs e)
        {
            if (MyWindowTypes.MySelectedItem != null)
                MyWindowType = (MyWindowTypes.MySelectedItem as MITFFTWindow).MyWindowType;
        }

        /// <summary>
        /// Both locks are taken in a fixed order and held until the UI-thread update returns, so
        /// any other code taking both must use the same order to avoid deadlock.
        /// </summary>
        void ChangeWindowSettingsRunOnAsync()
        {
            lock (BasicFlagsAndLocks.LockChanges)
            {
                lock (BasicFlagsAndLocks.LockSpectralDisplay)
                {
                    UpdateWindowSettingsRunInBack();
                }
            }
        }

        void UpdateWindowSettingsRunInBack()
        {
            // A thread-pool thread has no dispatcher, so FromThread gives null and the work is
            // sent to the UI dispatcher, with Invoke blocking until it finishes; on the UI thread
            // the update runs directly.
            if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
            {
                AppResources.MyDispatcher.Invoke(new Action(() =>
                {
                    UpdateWindowSettingsRunOnUI();
                }));
            }
            else
                UpdateWindowSettingsRunOnUI();
        }

        void UpdateWindowSettingsRunOnUI()
        {
        }

        double _MyAlpha;
        public double MyAlpha
        {
            get => _MyAlpha;
            set
            {
                // Assigning the same alpha again queues no work and raises no notification.
                if (_MyAlpha != value)
                {
                    _MyAlpha = value;
                    // During DeSerialize the update runs synchronously; otherwise it is queued on
                    // a worker, so the setter returns at once.
                    if (inLockMode)
                        UpdateWindowSettingsRunInBack();
                    else
                        ChangeAsync(SharedSpectrumHarmoincScopeAsyncCommands.ChangeWindowSettings);
                    OnPropertyChanged("MyAlpha");
                }
            }
        }

        [NonSerialized]
        bool inLockMode = true;

        /// <summary>
        /// inLockMode is cleared after the copy even if the copy throws, because the catch only
        /// logs the error.
        /// </summary>
        public void DeSerialize(SharedSpectrumHarmonicScope source)
        {
            inLockMode = true;
            try
            {
                if (source != null)
                {                    
                    MyAlpha = source.MyAlpha;

                    if (source.MyWindowTypes != null)
                        MyWindowTypes.DeSerialize(source.MyWindowTypes);
                    else
                        MyWindowTypes.DeSerialize(null);
                }     
                else
                {
                    // With no saved settings, alpha falls back to 1 and the window list is reset
                    // through DeSerialize(null).
                    MyAlpha = 1;
                    MyWindowTypes.DeSerialize(null);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
            }
            inLockMode = false;
        }
     
        /// <summary>
        /// The Task is not returned, so callers cannot await it, and failures only reach the error
        /// file.
        /// </summary>
        public void ChangeAsync(SharedSpectrumHarmoincScopeAsyncCommands command)
        {
            Task.Run(() =>
            {
                lock (BasicFlagsAndLocks.LockWorkerCounter)
                {
                    // The counter tracks changes still in flight; each increment here is matched
                    // by the decrement in finally, even when the work throws.
                    BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    switch (command)
                    {
                        case SharedSpectrumHarmoincScopeAsyncCommands.ChangeWindowSettings:
                            ChangeWindowSettingsRunOnAsync();
                            break;
                    }
                }
                catch (TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            });
        }
    }
}
