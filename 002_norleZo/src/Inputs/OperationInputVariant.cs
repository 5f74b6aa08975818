/*
 * Groups the inputs of one or more operations by distinct pair of sample rate and offset, keeping
 * one HorizontalAxisBasedInputVariant per pair and one InputForOperationInputVariant per distinct
 * input across all registered operations. Once per spatial round, ComputeSpatialEvaluation picks
 * the horizontal markers, either a single variant's own SpatialXData or an array merged from all
 * variants, and has each dependent input produce its spatial Y data on them.
 * RegisterSpatialRestart must run before each new round; otherwise the stored result is returned.
 * Registration tracks which operations use the variant and whether any needs spatial buffering,
 * clearing held data when none does.
 */
using System.Collections.Generic;

using GeneralItems.Classes;
using GeneralItems.Methods;
using norleZo.Operations;
using System;
using System.Reflection;

namespace norleZo.Inputs
{
    /// <summary>
    /// Contains unique input variant used by operations, i.e. Inputs that are selected for multiple operations will 
    /// be listed only once thus easing down the computation
    /// </summary>
    public class OperationInputVariant
    {
        public List<HorizontalAxisBasedInputVariant> Variants
        {
            get { return inputVariantsCollection; }
        }
        public List<InputForOperationInputVariant> DependentInputs
        {
            get { return dependentInputs; }
        }

        /// <summary>
        /// One entry per distinct pair of sample rate and offset, in order of first appearance; the
        /// entry is the MyHABIV of the first input that showed that pair.
        /// </summary>
        List<HorizontalAxisBasedInputVariant> inputVariantsCollection = new List<HorizontalAxisBasedInputVariant>();
        List<InputForOperationInputVariant> dependentInputs = new List<InputForOperationInputVariant>();

        double[] spatialHorizontalMarkers = new double[0];

        bool isCurrentSpatialDone = false;              // To ensure multiple operations are spared from repeat computation at every data arrival
        bool isCurrentSpatialComputable = false;        // To confirm if multiple consecutive variants are available and indeed unique

        bool isRequiredInSpatial = false;               // Whether this particular variant is required at Spatial (Atleast one operation is using it)

        /// <summary>
        /// Operations sharing this variant; ReVerifySpatialUsers scans them and UnregisterObject
        /// reports when the list becomes empty.
        /// </summary>
        List<Operation> registeredUsers = new List<Operation>();

        /// <summary>
        /// Create variant out of input
        /// </summary>
        /// <param name="input"></param>
        public OperationInputVariant(List<Input> inputs)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                SourceInfo info = inputs[i].Info;
                bool ifFound = false;
                for (int j = 0; j < inputVariantsCollection.Count; j++)
                {
                    // Pairs are compared with exact double equality, so rates that differ only by
                    // rounding count as separate variants.
                    if ((info.SampleRateDouble == inputVariantsCollection[j].DoubleSamplingRate) && (info.Offset == inputVariantsCollection[j].DoubleDelay))   // applicable only on input arrival or exclusion
                    {
                        ifFound = true;
                        break;
                    }
                }
                if (!ifFound)
                    inputVariantsCollection.Add(inputs[i].MyHABIV);
            }
        }

        /// <summary>
        /// Only clears the done flag; the next ComputeSpatialEvaluation call then recomputes
        /// markers and Y data.
        /// </summary>
        public void RegisterSpatialRestart()
        {
            isCurrentSpatialDone = false;
        }

        public double[] SpatialHorizontalMarkers
        {
            get { return spatialHorizontalMarkers; }
        }

        public bool ComputeSpatialEvaluation()
        {
            // After the first call in a round, every later caller gets the stored result with no
            // recomputation.
            if (isCurrentSpatialDone) return isCurrentSpatialComputable;                                        // No need to redo as all operation will avail it

            // Set before the work, so an evaluation that throws is not retried within the same
            // round; later callers just get false.
            isCurrentSpatialDone = true;                                                                        //Done with the setup for the current spatial data  
            
            try
            {
                isCurrentSpatialComputable = false;
                // Short-circuit order: no variants returns false, one variant returns true, and
                // only two or more variants reach the merge.
                if (EvaluateSpatialIfNoVariant() || EvaluateSpatialIfSingleVariant()) return isCurrentSpatialComputable;

                EvaluateSpatialIfMultipleVariants();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                isCurrentSpatialComputable = false;
            }

            // A failed or empty evaluation leaves no old markers or Y data behind for the
            // operations to draw.
            if (!isCurrentSpatialComputable)
            {
                ClearSpatialXData();
                ClearSpatialYData();
            }

            return isCurrentSpatialComputable;
        }

        /// <summary>
        /// When there no variants, to clear the axis and existing data
        /// </summary>
        /// <returns></returns>
        private bool EvaluateSpatialIfNoVariant()
        {
            if (inputVariantsCollection.Count == 0)
            {                                         // No data : Hence clear - it is required for operation to update the screen
                ClearSpatialXData();
                ClearSpatialYData();
                isCurrentSpatialComputable = false;

                // True here means the case was handled, not that it is computable; the caller
                // returns isCurrentSpatialComputable, which is false.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// For a  single Variant
        /// </summary>
        /// <returns></returns>
        private bool EvaluateSpatialIfSingleVariant()
        {
            if (inputVariantsCollection.Count == 1)
            {                              // Only one  Variant
                // The variant's array is referenced, not copied; PrepareSpatialXData rewrites it
                // in place when the length stays the same and allocates a new one otherwise.
                spatialHorizontalMarkers = inputVariantsCollection[0].SpatialXData;
                // Unlike the multi-variant path, no markers are passed and no result is checked,
                // so the single case is always reported computable.
                for (int i = 0; i < dependentInputs.Count; i++) dependentInputs[i].GetSpatialYDataDefault();
                return isCurrentSpatialComputable = true;
            }
            else
                return false;
        }

        /// <summary>
        /// For multiple variants
        /// </summary>
        /// <returns></returns>
        private void EvaluateSpatialIfMultipleVariants()
        {
            // Computable unless a dependent input fails to supply Y data for the merged markers.
            isCurrentSpatialComputable = true;
            if (inputVariantsCollection.Count > 1)
            {
                double[][] xDatas = new double[inputVariantsCollection.Count][];
                decimal[] dataRates = new decimal[inputVariantsCollection.Count];
                for (int i = 0; i < xDatas.Length; i++)
                {
                    xDatas[i] = inputVariantsCollection[i].SpatialXData;
                    dataRates[i] = inputVariantsCollection[i].DataRateSpatialComputing;
                }
                // Each variant's x data goes in with its DataRateSpatialComputing at the same
                // position of the two arrays; the helper's result becomes the shared markers.
                spatialHorizontalMarkers = GenericMethods.GetXArray_WithMinDataRate_TrimUnavailableEndings(xDatas, dataRates);

                for (int i = 0; i < dependentInputs.Count; i++)
                {
                    // Stops at the first input that reports false; inputs after it are not asked
                    // this round, and the caller then clears all Y data.
                    if (dependentInputs[i].GetSpatialYData(spatialHorizontalMarkers) == false)
                    { isCurrentSpatialComputable = false; return; }
                }
            }
        }


        private void ClearSpatialXData()
        {
            if (spatialHorizontalMarkers.Length != 0) spatialHorizontalMarkers = new double[0];
        }

        private void ClearSpatialYData()
        {
            for (int i = 0; i < dependentInputs.Count; i++) dependentInputs[i].ClearSpatialYData();
        }
        #region Manage registration of operations

        /// <summary>
        /// Repeated calls for one operation list it once, yet point its MyInputVariant here on
        /// every call and add any inputs not yet known.
        /// </summary>
        public void RegisterUser(Operation source)
        {
            if (!registeredUsers.Contains(source)) registeredUsers.Add(source);
            source.MyInputVariant = this;
            for (int i = 0; i < source.AllInputs.Count; i++)
            {
                bool ifFound = false;
                for (int j = 0; j < dependentInputs.Count; j++)
                {
                    // Inputs are merged across operations through IsEqual, so an input used by two
                    // operations gets a single InputForOperationInputVariant entry.
                    if (dependentInputs[j].IsEqual(source.AllInputs[i]))
                    {
                        ifFound = true;
                        break;
                    }
                }
                if (!ifFound)
                    dependentInputs.Add(new InputForOperationInputVariant(source.AllInputs[i]));
            }

            // Since 1.7.0.1
            source.SpatialRequirementForOperationChanged -= obj_SpatialRequirementForOperationChanged;
            // Removing before adding leaves exactly one subscription per operation however often
            // it registers, since removing an absent handler does nothing.
            source.SpatialRequirementForOperationChanged += obj_SpatialRequirementForOperationChanged;

        }

        void obj_SpatialRequirementForOperationChanged(object sender, EventArgs e)
        {
            ReVerifySpatialUsers();
        }

        /// <summary>
        /// Dependent inputs stay in the list; only the spatial requirement is rechecked. A true
        /// result tells OperationInputVariantsManager to drop this variant.
        /// </summary>
        public bool UnregisterObject(Operation obj)
        {

            if (registeredUsers.Contains(obj)) registeredUsers.Remove(obj);
            obj.SpatialRequirementForOperationChanged -= obj_SpatialRequirementForOperationChanged;
            ReVerifySpatialUsers();

            return registeredUsers.Count == 0;
        }

        //--------- New Work 1.7.0.6 ---------
        private void ReVerifySpatialUsers()
        {
            // Recomputed from scratch: an input is required when at least one registered operation
            // with IsSelectedSpatialBuffered set holds it in AllInputs, and the variant is
            // required when any input is.
            isRequiredInSpatial = false;

            for (int i = 0; i < dependentInputs.Count; i++)
            {
                dependentInputs[i].IsRequiredInSpatial = false;

                Input inp = dependentInputs[i].MyInput;
                for (int j = 0; j < registeredUsers.Count; j++)
                {
                    Operation op = registeredUsers[j];
                    if (op.IsSelectedSpatialBuffered)
                    {
                        if (op.AllInputs.Contains(inp))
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
                // With no spatial user left the markers are dropped too; the variants' own
                // SpatialXData arrays are not touched.
                ClearSpatialXData();
            }
        }


        #endregion Manage registration of operations

        #region Comparison methods
        /// <summary>
        /// Builds the distinct pair set the same way the constructor does and compares it with this
        /// variant's set, ignoring order; e.g. inputs at (1 MS/s, 0), (1 MS/s, 0) and (500 kS/s,
        /// 0.1) give two pairs and match a variant holding those two in either order.
        /// </summary>
        public bool IsEqual(List<Input> inputs)
        {
            List<HorizontalAxisBasedInputVariant> testCollection = new List<HorizontalAxisBasedInputVariant>();
            for (int i = 0; i < inputs.Count; i++)
            {
                SourceInfo info = inputs[i].Info;
                bool ifFound = false;
                for (int j = 0; j < testCollection.Count; j++)
                {
                    if ((info.SampleRateDouble == testCollection[j].DoubleSamplingRate) && (info.Offset == testCollection[j].DoubleDelay))   // applicable only on input arrival or exclusion
                    {
                        ifFound = true;
                        break;
                    }
                }
                if (!ifFound)
                    testCollection.Add(inputs[i].MyHABIV);
            }

            if (testCollection.Count != inputVariantsCollection.Count) return false;
            else
            {
                for (int i = 0; i < testCollection.Count; i++)
                {
                    var test = testCollection[i];
                    bool ifFound = false;
                    for (int j = 0; j < inputVariantsCollection.Count; j++)
                    {
                        if ((test.DoubleSamplingRate == inputVariantsCollection[j].DoubleSamplingRate) && (test.DoubleDelay == inputVariantsCollection[j].DoubleDelay))   // applicable only on input arrival or exclusion
                        {
                            ifFound = true;
                            break;
                        }
                    }
                    if (!ifFound)
                        return false;
                }

            }

            // Two empty sets still compare unequal, so an operation without inputs never shares an
            // existing variant.
            return testCollection.Count > 0;
        }
        #endregion Comparison methods

        #region Get Data

        /// <summary>
        /// Get the corresponding buffer of this input - Buffer is only for custom operation
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public double[] GetSpatialBuffer(Input input)
        {
            // Matches by reference on MyInput and returns null when the input is not one of this
            // variant's dependent inputs.
            for (int i = 0; i < dependentInputs.Count; i++)
            {
                if (dependentInputs[i].MyInput == input)
                {
                    return dependentInputs[i].VerticalBuffer;
                }
            }
            return null;
        }

        public double[] GetSpectralBuffer(Input input)
        {
            return null;
        }

        public double[] GetAnalysisBuffer(Input input)
        {
            return null;
        }

        #endregion Get Data
    }
}
