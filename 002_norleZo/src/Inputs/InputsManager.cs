/*
 * Holds the application's list of Input objects, mirrors that collection onto the main view model,
 * and passes each round's spatial and spectrum collection to every input in list order. It also
 * tears the inputs down, copies saved settings onto them by position, and finds the first
 * reference-input sample index that every input's MinIndex can reach.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using GeneralItems.Classes;
using norleZo.ScopeSettings;
using norleZo.Operations;
using System.Windows.Threading;
using norleZo.ApplicationWide;


namespace norleZo.Inputs
{
    [Serializable()]
    public class InputsManager : BindableBase
    {
        public void CollectSpatialData()
        {
            for (int i = 0; i < MyInputs.Count; i++)
                MyInputs[i].EvaluateSpatial();
        }

        public void CollectSpectrumData()
        {
            for (int i = 0; i < MyInputs.Count; i++)
                MyInputs[i].EvaluateSpectral();
        }

        /// <summary>
        /// Takes from the front until the list is empty, disposing each input before it leaves the
        /// collection, so every removal raises its own change notification.
        /// </summary>
        public void Disconnect()
        {
            while (MyInputs.Count > 0)
            {
                MyInputs[0].Dispose();
                MyInputs.RemoveAt(0);
            }
        }


        private ObservableCollection<Input> _MyInputs;

        public ObservableCollection<Input> MyInputs
        {
            get { return _MyInputs; }
            // The setter hands the same collection to the main view model, so
            // AppResources.MyMainViewModel must already exist when the constructor runs.
            set 
            { 
                _MyInputs = value;
                AppResources.MyMainViewModel.MyInputs = value;
                OnPropertyChanged("MyInputs"); 
            }
        }

        public InputsManager()
        {
            MyInputs = new ObservableCollection<Input>();
        }

 
        public void DeSerialize(InputsManager source)
        {
            try
            {
                if (source == null) return;
                // Settings are matched by position only; a null source or a differing count leaves
                // every input unchanged.
                if (source.MyInputs.Count != this.MyInputs.Count) return;
                for (int i = 0; i < MyInputs.Count; i++) this.MyInputs[i].DeSerialize(source.MyInputs[i]);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }



        public long GetNextIndex_ForReferenceInput()
        {
            long index = 0;
            long refIndex = 0;
            long max_RefIndex = 0;
            for (int i = 0; i < MyInputs.Count; i++)
            {
                HorizontalAxisBasedInputVariant haviv = MyInputs[i].MyHABIV;
                index = haviv.MinIndex;
                // Reverses the local mapping floor(MultiplierFromRef * (ref - IndexShiftRef)) and
                // rounds up, e.g. MinIndex 10, MultiplierFromRef 2 and IndexShiftRef 3.5 give
                // ceil(5 + 3.5) = 9; the largest result, never below 0, is returned.
                refIndex = (long)Math.Ceiling(index * 1.0m / haviv.MultiplierFromRef + haviv.IndexShiftRef);
                if (refIndex > max_RefIndex) max_RefIndex = refIndex;
            }
            return max_RefIndex;
        }

    }
}
