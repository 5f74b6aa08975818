/*
 * Keeps the program's list of inputs and passes per-cycle work (spectral evaluation, spatial
 * gathering, disconnection) on to each one, and computes the next reference-axis index that every
 * input has reached. Operations whose inputs have the same set of sampling rate and delay pairs
 * share one OperationInputVariant. OperationInputVariantsManager hands these out and drops each
 * one once its last operation leaves. A variant builds one horizontal marker array per spatial
 * cycle and fills each dependent input's vertical data against it, caching the outcome until
 * RegisterSpatialRestart starts a new cycle. Spatial data is kept only while some registered
 * operation has spatial buffering selected.
 */
using Online.ApplicationWide;
using Online.DeviceWide;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using SharedOnlineAndViewer.Configurations.PEController;
using Online;
using GeneralItems.Classes;

namespace Online.Inputs
{
	public class InputsManager :BindableBase
	{
        ObservableCollection<Input> _MyInputs;
		public ObservableCollection<Input> MyInputs
		{
            get
            {
                return _MyInputs;
            }
            set
            {
                _MyInputs = value;
                // The same collection is also handed to the main view model, so the constructor's
                // empty collection and any later replacement reach both places.
                AppResources.MyMainViewModel.MyInputs = value;
                OnPropertyChanged("MyInputs");
            }
           
        
        }

        public InputsManager()
        {
          
            MyInputs = new ObservableCollection<Input>();
           
        }
        /// <summary>
        /// Asks each input, in list order, to evaluate its spectral data; nothing is collected
        /// here.
        /// </summary>
        public void CollectSpectrumData()
        {
            

            for (int i = 0; i < MyInputs.Count; i++)
            {
                MyInputs[i].EvaluateSpectral();
            }
        }

        public void Disconnect()
        {
            // Index 0 is disposed and then removed on each pass, so the loop ends only when the
            // collection is empty.
            while (MyInputs.Count > 0)
            {
                
                MyInputs[0].Dispose();
                MyInputs.RemoveAt(0);
            }
        }
        /// <summary>
        /// Only reopens changes through the application-wide flag; no input's indexes are touched.
        /// </summary>
        public void ResetInputIndexers()
        {
            AppFlagsAndLocks.AreChangesUnBlocked = true;
            
        }
        public void ResetAnalysisIndexers()
        {
            // Every input's analysis index returns to zero. Each input required in analysis
            // overwrites AnalysisStartIndex, so with several the last one in the list wins, and
            // with none the value is left as it was.
            for (int i = 0; i < MyInputs.Count; i++)
            {
                if (MyInputs[i].IsRequiredInAnalysis)
                    AppInfo.AnalysisStartIndex = MyInputs[i].DevicePackage.MyCommunicator.MyEndingPosition;
                MyInputs[i].AnalysisIndex = 0;
            }
        }

        /// <summary>
        /// Returns the highest reference-axis index reached by any input, after snapping each
        /// input's ending position down to its own sample grid.
        /// </summary>
        public long GetNextIndex_ForReferenceInput()
        {
            long minIndex = 0;
            long endingPosition = 0;

            long currMax = 0;
            for (int i = 0; i < MyInputs.Count; i++)
            {
                HorizontalAxisBasedInputVariant variant = MyInputs[i].MyHABIV;
                DevPackage package = MyInputs[i].DevicePackage;
               
                    // Positions at or below the variant's MinIndex are raised to MinIndex, so the
                    // grid step below never starts from before the first valid index.
                    minIndex = package.MyCommunicator.MyEndingPosition <= variant.MinIndex? variant.MinIndex : package.MyCommunicator.MyEndingPosition;
                    // Integer division rounds down onto the grid MinIndex + k·DataRateMultiplier,
                    // e.g. MinIndex 10, position 27, multiplier 4: (27−10)/4 = 4, 4·4+10 = 26.
                    minIndex = (minIndex - variant.MinIndex) / variant.DataRateMultiplier * variant.DataRateMultiplier + variant.MinIndex;
                    // Converts to the reference axis and rounds up, e.g. 26 with MultiplierFromRef
                    // 4 and IndexShiftRef 0 gives 6.5, which becomes 7.
                    endingPosition = (long)Math.Ceiling((decimal)minIndex * 1.0m / variant.MultiplierFromRef + variant.IndexShiftRef);
                    if (endingPosition > currMax)
                    {
                        currMax = endingPosition;
                       
                    }
                }
           
                    // currMax starts at 0, so an empty list gives 0 and no negative index is ever
                    // returned.
                    return currMax;
            



            
        }

        /// <summary>
        /// Each input prepares itself before the spatial gathering that follows.
        /// </summary>
        public void ConfigureBeforeSpatialDataGathering()
        {
            for(int i=0;i<MyInputs.Count;i++)
            {
                MyInputs[i].ConfigureBeforeSpatialDataGathering();
            }

        }

        public void GatherSpatialData()
        {
            for (int i = 0; i < MyInputs.Count; i++)
            {
                MyInputs[i].GatherSpatialData();
            }
        }

        public void PrepareSpatialYData()
        {
            for (int i = 0; i < MyInputs.Count; i++)
            {
                MyInputs[i].PrepareSpatialYData();
            }
        }

       
    }

    /// <summary>
    /// Shared spatial context for operations whose inputs have the same set of sampling rate and
    /// delay pairs; it owns the common horizontal markers and one wrapper per input used.
    /// </summary>
    public class OperationInputVariant
    {
        /// <summary>
        /// Holds one representative per distinct sampling rate and delay pair; its count selects
        /// the no, single or multiple variant path.
        /// </summary>
        List<HorizontalAxisBasedInputVariant> inputVariantsCollection = new List<HorizontalAxisBasedInputVariant>();
        /// <summary>
        /// Wrappers for the inputs of every registered operation, kept unique by IsEqual; nothing
        /// here removes them.
        /// </summary>
        List<InputForOperationInputVariant> dependentInputs = new List<InputForOperationInputVariant>();

        public List<HorizontalAxisBasedInputVariant> Variants
        {
            get { return inputVariantsCollection; }
        }

        public List<InputForOperationInputVariant> DependentInputs
        {
            get { return dependentInputs; }
        }

        /// <summary>
        /// Starts as an empty array rather than null, so readers and the Length check in
        /// ClearSpatialXData always have an array.
        /// </summary>
        double[] spatialHorizontalMarkers=new double[0];

        /// <summary>
        /// Caches the evaluation for the current cycle: while true, ComputeSpatialEvaluation
        /// returns the stored result without recomputing.
        /// </summary>
        bool isCurrentSpatialDone = false;
        bool isCurrentSpatialComputable = false;

        bool isRequiredInSpatial = false;

        List<Operations.Operation> registeredUsers = new List<Operations.Operation>();

        /// <summary>
        /// The first input seen with each sampling rate and delay pair becomes that pair's
        /// representative; later inputs with the same pair are skipped.
        /// </summary>
        public OperationInputVariant(List<Input> inputs)
        {
           for(int i=0;i<inputs.Count;i++)
            {
                HorizontalAxisBasedInputVariant inputVariant = inputs[i].MyHABIV;
                bool alreadyPresent = false;
                for(int j=0;j<inputVariantsCollection.Count;j++)
                {
                    if(inputVariant.DecimalSamplingRate==inputVariantsCollection[j].DecimalSamplingRate&&inputVariant.DecimalDelay==inputVariantsCollection[j].DecimalDelay)
                    {
                        alreadyPresent = true;
                        break;
                    }
                        
                }
                if (!alreadyPresent)
                    inputVariantsCollection.Add(inputs[i].MyHABIV);
            }
        }

        public double[] SpatialHorizontalMarkers
        {
            get { return spatialHorizontalMarkers; }
        }

        /// <summary>
        /// Lets the next ComputeSpatialEvaluation call recompute instead of returning the cached
        /// result.
        /// </summary>
        public void RegisterSpatialRestart()
        {
            isCurrentSpatialDone = false;
        }

        public bool ComputeSpatialEvaluation()
        {
            if (isCurrentSpatialDone)
            {
                return isCurrentSpatialComputable;
            }
            else
            {
                isCurrentSpatialDone=true;
                try
                {
                    isCurrentSpatialComputable = false;
                    // The || short-circuits, so the single-variant check runs only when at least
                    // one variant exists; either path returning true ends the evaluation here.
                    if (EvaluateSpatialIfNoVariant() ||
                        EvaluateSpatialIfSingleVariant()) return isCurrentSpatialComputable;
                    // Only reached with two or more variants. It relies on
                    // isCurrentSpatialComputable, so it is set to true before merging.
                    isCurrentSpatialComputable = true;
                    EvaluateSpatialIfMultipleVariants();
                
                  
                }
                catch(Exception ex)
                {
                    // The failure is logged and the cycle counts as not computable, which clears
                    // the X and Y data below; later calls in the same cycle return false from the
                    // cache.
                    ErrorFileStream.Write(GetType().Name, MethodInfo.GetCurrentMethod().Name, ex);

                    isCurrentSpatialComputable = false;
                }

                //if spatial is not computable, clear spatial data
                if(!isCurrentSpatialComputable)
                {
                    ClearSpatialXData();
                    ClearSpatialYData();
                }


                return isCurrentSpatialComputable;
                
            }
        }

        private bool EvaluateSpatialIfNoVariant()
        {
            if (inputVariantsCollection.Count == 0)
            {
                ClearSpatialXData();
                ClearSpatialYData();

                isCurrentSpatialComputable = false;

                return true;
            }
            else
                return false;
        }

        private bool EvaluateSpatialIfSingleVariant()
        {
            if (inputVariantsCollection.Count == 1)
            {
                // The field now points at the variant's own array, not a copy.
                spatialHorizontalMarkers = inputVariantsCollection[0].SpatialXData;

                for (int i = 0; i < dependentInputs.Count; i++)
                    dependentInputs[i].GetSpatialYDataDefault();

                isCurrentSpatialComputable = true;

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Builds one shared marker array from every variant's X data and asks each dependent input
        /// to produce Y values on it.
        /// </summary>
        private void EvaluateSpatialIfMultipleVariants()
        {
            if (isCurrentSpatialComputable)
            {
                double[][] spatialXs = new double[inputVariantsCollection.Count][];
                decimal[] dataRates = new decimal[inputVariantsCollection.Count];

                for (int i = 0; i < spatialXs.Length; i++)
                {
                    spatialXs[i] = inputVariantsCollection[i].SpatialXData;
                    dataRates[i] = inputVariantsCollection[i].DataRateSpatialComputing;
                }

                // Each variant's X data and spatial data rate go in at the same array position.
                spatialHorizontalMarkers = GeneralItems.Methods.GenericMethods.GetXArray_WithMinDataRate_TrimUnavailableEndings(spatialXs, dataRates);

                for (int i = 0; i < dependentInputs.Count; i++)
                {
                    // The first input that cannot supply Y data stops the loop. Later inputs are
                    // not asked, and the caller then clears every input's Y data.
                    if (!dependentInputs[i].GetSpatialYData(spatialHorizontalMarkers))
                    {
                        isCurrentSpatialComputable = false;
                        
                        return;
                    }
                }
            }
        }

        private void ClearSpatialXData()
        {
            // A new empty array is assigned rather than emptying the current one, because in the
            // single-variant case the field may be a variant's own SpatialXData.
            if(spatialHorizontalMarkers.Length>0)
                spatialHorizontalMarkers=new double[0];
        }

        private void ClearSpatialYData()
        {
            for (int i = 0; i < dependentInputs.Count; i++)
                dependentInputs[i].ClearSpatialYData();
        }

        /// <summary>
        /// Adds the operation once, points it at this variant and adds a wrapper for each of its
        /// inputs not already present.
        /// </summary>
        public void RegisterUser(Online.Operations.Operation source)
        {
            if (!registeredUsers.Contains(source))
                registeredUsers.Add(source);

            source.MyInputVariant = this;
            for (int i = 0; i < source.AllInputs.Count; i++)
            {
                bool alreadyPresent = false;
                for (int j = 0; j < dependentInputs.Count; j++)
                {
                    if (dependentInputs[j].IsEqual(source.AllInputs[i]))
                    {
                        alreadyPresent = true;
                        break;
                    }
                }
                if (!alreadyPresent)
                    dependentInputs.Add(new InputForOperationInputVariant(source.AllInputs[i]));
            }

            // Removing before adding means repeated registration of the same operation leaves a
            // single handler.
            source.SpatialRequirementForOperationChanged -= obj_SpatialRequirementForOperationChanged;
            source.SpatialRequirementForOperationChanged += obj_SpatialRequirementForOperationChanged;
        }

        void obj_SpatialRequirementForOperationChanged(object sender, EventArgs e)
        {
            ReVerifySpatialUsers();
        }

        public bool UnregisterObject(Online.Operations.Operation obj)
        {
            if (registeredUsers.Contains(obj))
                registeredUsers.Remove(obj);


            obj.SpatialRequirementForOperationChanged -= obj_SpatialRequirementForOperationChanged;

            ReVerifySpatialUsers();

            // True when no operations remain registered. LeaveVariant uses this result, and
            // this method never removes dependent inputs.
            return registeredUsers.Count == 0;
        }

        /// <summary>
        /// Recomputes which dependent inputs are needed. An input is needed when any registered
        /// operation with spatial buffering selected contains it. Unneeded inputs lose their Y
        /// data, and the markers are cleared when no input is needed.
        /// </summary>
        private void ReVerifySpatialUsers()
        {
            isRequiredInSpatial = false;

            for (int i = 0; i < dependentInputs.Count; i++)
            {
                dependentInputs[i].IsRequiredInSpatial = false;
                Input dependentInput = dependentInputs[i].MyInput;

                for (int j = 0; j < registeredUsers.Count; j++)
                {
                    Online.Operations.Operation opObj = registeredUsers[j];

                    if (opObj.IsSelectedSpatialBuffered)
                    {
                        if (opObj.AllInputs.Contains(dependentInput))
                        {
                            dependentInputs[i].IsRequiredInSpatial = true;
                            isRequiredInSpatial = true;
                        }
                    }
                }

                if (!dependentInputs[i].IsRequiredInSpatial)
                    dependentInputs[i].ClearSpatialYData();
            }

            if (!isRequiredInSpatial)
            {
                ClearSpatialXData();
            }
        }

        /// <summary>
        /// Matches when the given inputs' distinct sampling rate and delay pairs are exactly this
        /// variant's, e.g. pairs (1000,0),(1000,0),(500,0) reduce to two, matching a variant
        /// holding those two. An empty input list never matches.
        /// </summary>
        public bool IsEqual(List<Input> inputs)
        {
             List<HorizontalAxisBasedInputVariant> allUniqueInputVariants = new List<HorizontalAxisBasedInputVariant>();
            //get all unique input variants
            for (int i = 0; i < inputs.Count; i++)
            {
                HorizontalAxisBasedInputVariant inputVariant = inputs[i].MyHABIV;
                bool alreadyPresent = false;
                for (int j = 0; j < allUniqueInputVariants.Count; j++)
                {
                    if (inputVariant.DecimalSamplingRate == allUniqueInputVariants[j].DecimalSamplingRate && inputVariant.DecimalDelay == allUniqueInputVariants[j].DecimalDelay)
                    {
                        alreadyPresent = true;
                        break;
                    }

                }
                if (!alreadyPresent)
                    allUniqueInputVariants.Add(inputs[i].MyHABIV);
            }

            // With equal counts of distinct pairs on both sides, finding every given pair in the
            // collection is enough to prove the sets are the same.
            if (allUniqueInputVariants.Count != inputVariantsCollection.Count)
                return false;
            else
            {
                for (int i = 0; i < allUniqueInputVariants.Count; i++)
                {
                    HorizontalAxisBasedInputVariant inputVariant = allUniqueInputVariants[i];
                    bool foundThisInCollection = false;
                    for (int j = 0; j < inputVariantsCollection.Count; j++)
                    {
                        if (inputVariant.DecimalSamplingRate == inputVariantsCollection[j].DecimalSamplingRate && inputVariant.DecimalDelay == inputVariantsCollection[j].DecimalDelay)
                        {
                            foundThisInCollection = true;
                            break;
                        }

                    }
                    if (!foundThisInCollection)
                        return false;
                }
                if (allUniqueInputVariants.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Finds the wrapper by reference equality with the input and returns its vertical buffer,
        /// or null if this variant does not hold that input.
        /// </summary>
        public double[] GetSpatialBuffer(Input input)
        {
            for(int i=0;i<dependentInputs.Count;i++)
            {
                if (dependentInputs[i].MyInput == input)
                {
                    return dependentInputs[i].VerticalBuffer;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Keeps the variants in use and shares one between operations with matching input layouts.
    /// </summary>
    public class OperationInputVariantsManager
    {
        List<OperationInputVariant> allVariants = new List<OperationInputVariant>();
        /// <summary>
        /// The first existing variant that matches the operation's inputs is reused; otherwise a
        /// new one is created, registered and stored. The operation is registered either way.
        /// </summary>
        public OperationInputVariant GetVariant(Online.Operations.Operation sender)
        {
            OperationInputVariant variant=null;
            for(int i=0;i<allVariants.Count;i++)
            {
                if(allVariants[i].IsEqual(sender.AllInputs))
                {
                    variant = allVariants[i];
                    variant.RegisterUser(sender);
                    break;
                }
            }
            if(variant==null)
            {
                variant = new OperationInputVariant(sender.AllInputs);
                variant.RegisterUser(sender);
                allVariants.Add(variant);
            }
            return variant;
        }

        /// <summary>
        /// Operations without a variant are ignored. The variant is dropped once its last user
        /// leaves, and a later GetVariant for the same inputs builds a new one.
        /// </summary>
        public void LeaveVariant(Online.Operations.Operation sender)
        {
            if (sender.MyInputVariant != null)
            {
                OperationInputVariant variant = sender.MyInputVariant;

                bool noUsersLeft = variant.UnregisterObject(sender);

                if (noUsersLeft)
                {
                    allVariants.Remove(variant);
                }
            }
        }

        /// <summary>
        /// Starts a new spatial cycle for every stored variant so each recomputes on its next
        /// evaluation.
        /// </summary>
        public void RegisterSpatialRestart()
        {
            for (int i = 0; i < allVariants.Count; i++)
            {
                allVariants[i].RegisterSpatialRestart();
            }
        }
    }

    /// <summary>
    /// Input whose channel configuration is built from the type indicators V and A.
    /// </summary>
    [Serializable]
    public class PEController_Input:Input
    {
        public PEController_Input(AppResources myAppResources,DevPackage myDevicePackage,
            int inputNo,string serialNo)
            : base()
        {
            List<string> myTypeIndicators = new List<string>();
            myTypeIndicators.Add("V");
            myTypeIndicators.Add("A");
            MyInputConfiguration = new ChannelConfiguration(myTypeIndicators);

            MyUnits = (MyInputConfiguration as ChannelConfiguration).Units;
            // The data multiplier is the reciprocal of the configured sensitivity under double
            // division, so a sensitivity of 2 gives 0.5 and a sensitivity of zero gives infinity.
            MyDataMultiplier = 1.0 / (MyInputConfiguration as ChannelConfiguration).Sensitivity;

            // Runs only after the configuration, units and multiplier have been set.
            InitializeInputClass(myAppResources, myDevicePackage,
                          inputNo, serialNo);
        }
    }
}
