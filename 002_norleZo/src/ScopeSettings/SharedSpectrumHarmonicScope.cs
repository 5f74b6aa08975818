/*
 * Holds the window-function settings for a spectrum view: a choice of window type and an alpha
 * value, and it can be serialized. The constructor fills a single-selection collection with seven
 * window types, and a selection change flows through the event handler into MyWindowType. Changes
 * to the type or to alpha reach UpdateWindowSettingsRunInBack, which runs the update on the
 * application dispatcher. inLockMode stays true until DeSerialize finishes, so updates before that
 * run at once. After that, alpha changes go to a background task that takes two shared locks and
 * counts itself in a shared queue counter.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using FourierTransformLibrary.WindowFunctions;
using GeneralItems.Classes;
using norleZo.ApplicationWide;
using norleZo.Helpers;

namespace norleZo.ScopeSettings
{
    [Serializable]
    public class SharedSpectrumHarmonicScope:BindableBase
    {
        /// <summary>
        /// Starts true so that setters used during construction and DeSerialize update directly
        /// instead of queueing background work. Marked NonSerialized, so a serializer does not
        /// restore it.
        /// </summary>
        [NonSerialized]
        private bool inLockMode = true;
        [NonSerialized]
        private AppResources myAppResources;
        [NonSerialized]
        private WindowFunctionTypes _MyWindowType;
        private TwoStateSingleSelectableCollection _MyWindowTypes;
        private double _MyAlpha;

        public SharedSpectrumHarmonicScope()
            :base()
        {
            // The handler is attached before any item is added, so selections made while the list
            // is being filled or deserialized already reach MyWindowType.
            this.MyWindowTypes = new TwoStateSingleSelectableCollection(AppResources.MyDispatcher);
            this.MyWindowTypes.SelectionUpdated += this.MyWindowTypes_SelectionUpdated;
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Rectangular, MyName="Rectangular" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Bartlett, MyName="Bartlett" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Blackman, MyName="Blackman" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.FlatTop, MyName="Flat Top" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Hamming, MyName="Hamming" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Hanning, MyName="Hanning" });
            this.MyWindowTypes.AddItem(new MITFFTWindow { MyWindowType = WindowFunctionTypes.Kaiser, MyName = "Kaiser" });
        }

        public SharedSpectrumHarmonicScope(AppResources myAppResources)
            : this()
        {
            try
            {
                this.myAppResources = myAppResources;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }


        /// <summary>
        /// Setting the same value again does nothing. An update runs only when myAppResources was
        /// supplied and inLockMode is still true; otherwise only the field changes, and no change
        /// notification is raised.
        /// </summary>
        public WindowFunctionTypes MyWindowType
        {
            get
            {
                return this._MyWindowType;
            }
            set
            {
                if (this._MyWindowType != value)
                {
                    this._MyWindowType = value;
                    if (this.myAppResources!= null)
                    {
                        if (this.inLockMode)
                        {
                            UpdateWindowSettingsRunInBack();
                        }
                    }
                }
            }
        }

        public TwoStateSingleSelectableCollection MyWindowTypes
        {
            get
            {
              return this._MyWindowTypes;
            }
            set
            {
              this._MyWindowTypes = value;
              this.OnPropertyChanged("MyWindowTypes");
            }
        }


        public double MyAlpha
        {
            get
            {
                return this._MyAlpha;
            }
            set
            {
                if (this._MyAlpha != value)
                {
                    this._MyAlpha = value;
                    // In lock mode the update runs in the caller's flow. Otherwise it is handed to
                    // ChangeAsync and the setter returns without waiting. OnPropertyChanged fires
                    // in both cases.
                    if (this.inLockMode)
                        UpdateWindowSettingsRunInBack();
                    else
                        this.ChangeAsync(SharedSpectrumHarmoincScopeAsyncCommands.ChangeWindowSettings);
                    this.OnPropertyChanged("MyAlpha");
                }
            }
        }
        

        /// <summary>
        /// Selections that are not MITFFTWindow items make the cast yield null, and reading
        /// MyWindowType from it would throw.
        /// </summary>
        void MyWindowTypes_SelectionUpdated(object sender, EventArgs e)
        {
            if (this.MyWindowTypes.MySelectedItem != null)
                this.MyWindowType = (this.MyWindowTypes.MySelectedItem as MITFFTWindow).MyWindowType;
        }

        /// <summary>
        /// Takes LockChanges before LockSpectralDisplay. Any other code that holds both must take
        /// them in the same order, or the two can deadlock.
        /// </summary>
        private void ChangeWindowSettingsRunOnAsync()
        {
            lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockChanges)
            {
                lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockSpectralDisplay)
                {
                    this.UpdateWindowSettingsRunInBack();
                }
            }
        }

        private void UpdateWindowSettingsRunInBack()
        {
            // Dispatcher.FromThread gives null for a thread without a dispatcher, so a worker
            // thread always takes the Invoke branch. Invoke blocks until the UI thread has run the
            // update, while any locks the caller holds stay held.
            if (Dispatcher.FromThread(Thread.CurrentThread) != AppResources.MyDispatcher)
            {
                AppResources.MyDispatcher.Invoke((Action)(() =>
                {
                    UpdateWindowSettingsRunOnUI();
                }));

            }
            else
                UpdateWindowSettingsRunOnUI();
        }

        private void UpdateWindowSettingsRunOnUI()
        {
        }
      
        
        /// <summary>
        /// Forces lock mode so that the property writes below update synchronously. With a null
        /// source, alpha falls back to 1 and the collection is reset from null.
        /// </summary>
        public void DeSerialize(SharedSpectrumHarmonicScope source)
        {
            this.inLockMode = true;
            try
            {
                if (source != null)
                {
                    this.MyAlpha = source.MyAlpha;
                    if (source.MyWindowTypes != null)    
                        this.MyWindowTypes.DeSerialize(source.MyWindowTypes);
                    else
                        this.MyWindowTypes.DeSerialize((TwoStateSingleSelectableCollection)null);
                }
                else
                {
                    this.MyAlpha = 1;
                    this.MyWindowTypes.DeSerialize((TwoStateSingleSelectableCollection)null);
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
            // Runs even after a logged exception, so from here on alpha changes always go through
            // ChangeAsync.
            this.inLockMode = false;
        }


        /// <summary>
        /// Fire-and-forget: the caller gets no task or result. A command not matched by the switch
        /// still bumps the counter up and back down and does nothing else.
        /// </summary>
        public void ChangeAsync(SharedSpectrumHarmoincScopeAsyncCommands command)
        {
            System.Threading.Tasks.Task.Run((Action)(() =>
            {
                lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockWorkerCounter)
                {
                    // The increment and the decrement in finally bracket the whole task, so the
                    // counter equals the number of changes queued or running, for example 2 while
                    // two alpha edits are still pending.
                    GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.MyQueuedChangesCounter++;
                }
                try
                {
                    switch (command)
                    {
                        case SharedSpectrumHarmoincScopeAsyncCommands.ChangeWindowSettings:
                            this.ChangeWindowSettingsRunOnAsync();
                            break;
                    }
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
                catch (Exception e)
                {
                    ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                }
                finally
                {
                    lock (GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        GeneralItems.FlagsAndLocks.BasicFlagsAndLocks.MyQueuedChangesCounter--;
                    }
                }
            }));
        }
    }

    
}
