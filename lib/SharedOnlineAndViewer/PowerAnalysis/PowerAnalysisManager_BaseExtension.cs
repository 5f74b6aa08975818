using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using GeneralItems.Classes;
using global::PowerAnalysis.Helpers;

namespace SharedOnlineAndViewer.PowerAnalysis
{
    /// <summary>
    /// The sources chosen as one phase's voltage and current, by their place in the sources
    /// (-1 for none), so the choice is kept across restarts.
    /// </summary>
    [Serializable]
    public class PowerPhaseSelection : BindableBase
    {
        private int _MyVoltageIndex = -1;
        private int _MyCurrentIndex = -1;

        public int MyVoltageIndex
        {
            get { return _MyVoltageIndex; }
            set
            {
                _MyVoltageIndex = value;
                OnPropertyChanged("MyVoltageIndex");
            }
        }

        public int MyCurrentIndex
        {
            get { return _MyCurrentIndex; }
            set
            {
                _MyCurrentIndex = value;
                OnPropertyChanged("MyCurrentIndex");
            }
        }
    }

    /// <summary>
    /// The power analysis shared by both programs: the choice of each phase's voltage and current
    /// among the sources, the data model built from it, the buffer size for a source's sampling
    /// rate, and the results computed from the model. Each program acquires the data its own way.
    /// </summary>
    [Serializable]
    public abstract class PowerAnalysisManager_BaseExtension<T> : BindableBase
    {
        /// <summary>
        /// Three phases can be chosen.
        /// </summary>
        private const int NoOfPhases = 3;

        /// <summary>
        /// The time, in seconds, the data of an analysis should cover.
        /// </summary>
        private const decimal AnalysisDuration = 0.2m;

        [NonSerialized]
        private ObservableCollection<T> sourceCollection;
        [NonSerialized]
        private List<PhasePowerResult> _MyResults = new List<PhasePowerResult>();
        [NonSerialized]
        private DelegateCommandManual<object> _ComputeCmd;

        private int _MaxOrder = 21;
        private readonly List<PowerPhaseSelection> _MyPhases = new List<PowerPhaseSelection>();

        protected PowerAnalysisManager_BaseExtension(ObservableCollection<T> sourceCollection)
        {
            this.sourceCollection = sourceCollection;
            for (int i = 0; i < NoOfPhases; i++)
                _MyPhases.Add(new PowerPhaseSelection());
            _ComputeCmd = new DelegateCommandManual<object>(o => Task.Run(() => AcquireAndComputeSynched()));
        }

        /// <summary>
        /// The sources a phase's voltage and current are chosen from (the settings panel lists them).
        /// </summary>
        public ObservableCollection<T> MySources
        {
            get { return sourceCollection; }
        }

        public List<PowerPhaseSelection> MyPhases
        {
            get { return _MyPhases; }
        }

        /// <summary>
        /// The largest buffer order: a buffer holds at most 2^MaxOrder samples.
        /// </summary>
        public int MaxOrder
        {
            get { return _MaxOrder; }
            set
            {
                _MaxOrder = value;
                OnPropertyChanged("MaxOrder");
            }
        }

        public List<PhasePowerResult> MyResults
        {
            get { return _MyResults; }
        }

        /// <summary>
        /// The settings panel's Compute: runs an analysis away from the calling thread.
        /// </summary>
        public DelegateCommandManual<object> ComputeCmd
        {
            get { return _ComputeCmd; }
        }

        /// <summary>
        /// Acquires the data of the model and computes it.
        /// </summary>
        protected abstract void AcquireAndComputeSynched();

        /// <summary>
        /// One signal for every chosen voltage and current whose source exists, without data yet.
        /// </summary>
        protected PowerComputerDataModel AcquireDataModel()
        {
            PowerComputerDataModel model = new PowerComputerDataModel();
            for (int i = 0; i < _MyPhases.Count; i++)
            {
                AddSignal(model, _MyPhases[i].MyVoltageIndex, PowerSignalKind.Voltage, i + 1);
                AddSignal(model, _MyPhases[i].MyCurrentIndex, PowerSignalKind.Current, i + 1);
            }
            return model;
        }

        /// <summary>
        /// The smallest order whose 2^order samples, at the sampling rate (per second), cover the
        /// analysis duration, at most maxOrder. 100 kS/s over 0.2 s needs 20000 samples: order 15.
        /// </summary>
        protected uint AcquireNewOrder(decimal samplingRate, uint maxOrder)
        {
            decimal required = samplingRate * AnalysisDuration;
            uint order = 0;
            while (order < maxOrder && (decimal)Math.Pow(2, order) < required)
                order++;
            return order;
        }

        protected void Compute(PowerComputerDataModel model)
        {
            _MyResults = PowerComputer.Compute(model);
            OnPropertyChanged("MyResults");
        }

        /// <summary>
        /// Takes the choices and settings of a stored copy, or the defaults.
        /// </summary>
        public void Deserialize(PowerAnalysisManager_BaseExtension<T> source)
        {
            for (int i = 0; i < _MyPhases.Count; i++)
            {
                bool isStored = source != null && i < source.MyPhases.Count;
                _MyPhases[i].MyVoltageIndex = isStored ? source.MyPhases[i].MyVoltageIndex : -1;
                _MyPhases[i].MyCurrentIndex = isStored ? source.MyPhases[i].MyCurrentIndex : -1;
            }
            MaxOrder = source == null ? 21 : source.MaxOrder;
        }

        private void AddSignal(PowerComputerDataModel model, int sourceIndex, PowerSignalKind kind, int phase)
        {
            if (sourceCollection == null || sourceIndex < 0 || sourceIndex >= sourceCollection.Count)
                return;
            model.PhaseInfo.Add(new PowerSignal { Source = sourceCollection[sourceIndex], Kind = kind, Phase = phase });
        }
    }
}
