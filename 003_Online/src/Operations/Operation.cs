/*
 * Evaluates a user-defined arithmetic expression over the data of several inputs and produces one
 * derived channel. The expression is an ordered list of Operator steps in HistoryIdentifier. Each
 * step reads constants, inputs by position in AllInputs, or earlier results, and writes either the
 * final buffer or a numbered intermediate slot. RefreshInputMapper binds the history's input slots
 * to the application's connectable inputs, and every INPUT operand relies on that binding. The
 * same step loop runs over AnalysisData buffers in AnalyzeOperation, over the input variant's
 * spatial buffers in EvaluateSpatial and AutoSetOscilloscope, and over each input's SpectrumData
 * in EvaluateSpectral.
 */
#region Directives

using System;
using System.Threading.Tasks;
using System.Reflection;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;
using System.Drawing;

using GeneralItems.Enums;
using GeneralItems.Classes.Operations;
using GeneralItems.Classes;
using GeneralItems.FlagsAndLocks;
using SharedOnlineAndViewer.DeviceWide.Operations;
using SharedOnlineAndViewer.SingleInstance;
using SharedOnlineAndViewer.Helpers;
using Themes.Managers;
using Online.Channels;
using Online.ApplicationWide;
using Online.DeviceWide;
using Online.Inputs;

#endregion Directives

namespace Online.Operations
{
    /// <summary>
    /// Of the fields declared here, only _HistoryIdentifer and _IsSingleInputVariant are written by
    /// the formatter. The rest are NonSerialized and hold their default values after
    /// deserialization. In the shown code they are filled by RefreshNoOfStates, RefreshInputMapper
    /// and the allocation methods.
    /// </summary>
    [Serializable]
    public class Operation : Channel
    {
        #region "Fields"
        /// <summary>
        /// History entry that holds the expression. Its MyOperationsCollection is the ordered step
        /// list, and its Inputs are the input slots that INPUT operands refer to by position.
        /// </summary>
        private HistoryOperationViewModel _HistoryIdentifer;
        /// <summary>
        /// One buffer per intermediate slot. A ResultIndex or COMPUTED value of k uses element k-1,
        /// while 0 means SpectrumData itself. AllocateSpectrumResources sizes these buffers and
        /// ReleaseSpectrumResources empties them.
        /// </summary>
        [NonSerialized]
        double[][] myIntermediateSpectrumStates;
        /// <summary>
        /// Spatial counterpart of the spectrum slots. They are sized to the marker count at the
        /// start of each spatial pass and emptied again at its end.
        /// </summary>
        [NonSerialized]
        double[][] myIntermediateSpatialStates;
        /// <summary>
        /// Highest ResultIndex in the step list, set by RefreshNoOfStates; for example, steps
        /// writing to 1, 2 and 0 give 2.
        /// </summary>
        [NonSerialized]
        int myNoOfStates;
        /// <summary>
        /// Holds the same value as myNoOfStates. It sets the length of both intermediate arrays and
        /// of AnalyzeOperation's temporary results.
        /// </summary>
        [NonSerialized]
        int myNoOfIntermediateStates;
        /// <summary>
        /// Supplies the spatial markers and the per-input spatial buffers. It is assigned only when
        /// every history input slot found a match.
        /// </summary>
        [NonSerialized]
        OperationInputVariant _MyInputVariant;
        /// <summary>
        /// True when all bound inputs share one MyHABIV. It is serialized, unlike the index maps it
        /// is derived from.
        /// </summary>
        bool _IsSingleInputVariant;
        /// <summary>
        /// Position i is history input slot i, and the value is that input's index in
        /// AllConnectableInputs. ReValidateNames reads names through this map.
        /// </summary>
        [NonSerialized]
        List<int> LocalToGlobalIndex = new List<int>();
        /// <summary>
        /// Indexed by position in AllConnectableInputs, and holds the history slot bound to that
        /// entry.
        /// </summary>
        [NonSerialized]
        List<int> GlobalToLocalIndex = new List<int>();
        /// <summary>
        /// Bound inputs in history slot order, so AllInputs[k] is the input that an INPUT operand
        /// with value k reads.
        /// </summary>
        [NonSerialized]
        List<Input> _AllInputs = new List<Input>();
        /// <summary>
        /// Expression text with input names substituted in, refreshed by ReValidateNames.
        /// </summary>
        [NonSerialized]
        private string _IdentifierCodeName;

        #endregion "Fields"

        #region "Constructors"

        /// <summary>
        /// Creates the operation.
        /// </summary>
        /// <param name="operation">The operation.</param>
        /// <param name="name">The name.</param>
        public Operation(HistoryOperationViewModel operation, string name, AppResources myAppResources)
        {
            // Resources are stored and a provisional OperationInfo is created before any input is
            // bound. RefreshInputMapper replaces it with one built from the inputs' limits when
            // every slot is matched.
            this.myAppResources = myAppResources;
            myDevResources = new DevResources();
            myDevResources.MyInfo = new OperationInfo(1, 0.5, 0.5);
            MyInfo = myDevResources.MyInfo;
            // The history must be set before the next two calls, because both read it.
            // RefreshNoOfStates sizes the intermediate slots from its steps, and
            // RefreshInputMapper binds its inputs.
            HistoryIdentifier = operation;
            RefreshNoOfStates();
            RefreshInputMapper();
            Initialize();

            // The name is set after mapping. ReValidateNames then writes the input names into the
            // history and rebuilds IdentifierCodeName.
            MyName = name;
            ReValidateNames();
            IsUsed = true;
            inLockMode = false;
        }

        #endregion "Constructors"

        #region "Functions&Subroutines"

        public override void BulkValidateRunInBack()
        {
            base.BulkValidateRunInBack();
            // Runs after the base pass, so the resolved expression picks up the inputs' current
            // names.
            ReValidateNames();
        }

        public override void BulkValidateRunOnUI()
        {
            // Measurements are added before the base UI pass runs.
            AddMeasurementsRunInBack();
            base.BulkValidateRunOnUI();
        }

        /// <summary>
        /// Marks every application input as needed or not needed by this operation. Each needed
        /// input gets an AnalysisData buffer of detailsSize, and the others drop to an empty
        /// buffer, so memory follows the current expression. resultArray gets a buffer of its own
        /// of detailsSize.
        /// </summary>
        public void AllocateAnalyzerSpaceToInputs(ref double[] resultArray, int detailsSize)
        {
            for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
            {
                if (AllInputs.Contains(AppResources.MyMainViewModel.MyInputs[i]))
                {
                    AppResources.MyMainViewModel.MyInputs[i].IsRequiredInAnalysis = true;
                    // An existing buffer of the right length is kept along with its contents, and
                    // only a size change allocates. With detailsSize 512, an input already holding
                    // 512 values is left as is, while one holding 0 values gets a new array.
                    if (AppResources.MyMainViewModel.MyInputs[i].AnalysisData.Length != detailsSize)
                        AppResources.MyMainViewModel.MyInputs[i].AnalysisData = new double[detailsSize];
                }
                else
                {
                    AppResources.MyMainViewModel.MyInputs[i].IsRequiredInAnalysis = false;
                    if (AppResources.MyMainViewModel.MyInputs[i].AnalysisData.Length != 0)
                        AppResources.MyMainViewModel.MyInputs[i].AnalysisData = new double[0];
                }
            }
            // The result gets its own buffer, so writes to it never land in an input's buffer.
            resultArray = new double[detailsSize];
        }

        /// <summary>
        /// Runs the step list once over the analysis buffers and writes the final values into
        /// result. The temporary slots are new arrays of result.Length on every call, so no values
        /// carry over between calls. INPUT operands read AnalysisData. Calling
        /// AllocateAnalyzerSpaceToInputs first, with detailsSize equal to result.Length, keeps all
        /// lengths equal.
        /// </summary>
        public void AnalyzeOperation(double[] result)
        {
            double[][] TempResults = new double[myNoOfIntermediateStates][];
            for (int i = 0; i < myNoOfIntermediateStates; i++)
                TempResults[i] = new double[result.Length];

            for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
            {
                Operator myOperation = HistoryIdentifier.MyOperationsCollection[i];
                double constant = 0;
                // Operands default to result itself. An operand that the switches below do not set
                // therefore reads the final buffer as it stands.
                double[] input1 = result;
                double[] input2 = result;
                double[] output = result;

                // ResultIndex 0 writes the final result, and k writes slot k-1. Steps run in list
                // order, so a COMPUTED operand sees only values that earlier steps wrote.
                if (myOperation.ResultIndex != 0)
                    output = TempResults[myOperation.ResultIndex - 1];
                // An INPUT value is a position in AllInputs, cast from a double. COMPUTED 0 reads
                // the final buffer as it stands, and COMPUTED k reads slot k-1.
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.CONSTANT:
                        constant = myOperation.MyOperand1.MyValue;
                        break;

                    case OperandType.INPUT:
                        input1 = AllInputs[(int)myOperation.MyOperand1.MyValue].AnalysisData;
                        break;

                    case OperandType.COMPUTED:
                        if (myOperation.MyOperand1.MyValue == 0)
                            input1 = result;
                        else
                            input1 = TempResults[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                }
                // Only the binary operations read a second operand; for unary ones input2 stays at
                // result and is ignored. When both operands are constants, the second value
                // overwrites constant.
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        switch (myOperation.MyOperand2.MyType)
                        {
                            case OperandType.CONSTANT:
                                constant = myOperation.MyOperand2.MyValue;
                                break;

                            case OperandType.INPUT:
                                input2 = AllInputs[(int)myOperation.MyOperand2.MyValue].AnalysisData;
                                break;

                            case OperandType.COMPUTED:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    input2 = result;
                                else
                                    input2 = TempResults[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                    default:
                        break;
                }
                // Worked example: (A + B) * 2 as two steps. First, ADD with INPUT 0 and INPUT 1
                // writes ResultIndex 1. Then MULTIPLY with COMPUTED 1 and CONSTANT 2 writes
                // ResultIndex 0. With A = [1, 2] and B = [3, 4], slot 0 becomes [4, 6] and result
                // becomes [8, 12].
                PerformOperation(myOperation, input1, input2, constant, output);
            }
        }

        private static void PerformOperation(Operator myOperation, double[] myYData1, double[] myYData2, double myConstant, double[] myYDataOut)
        {
            // The kernel is chosen by operand kinds, and unary operations use only myYData1.
            // Exceptions from a kernel are logged and not rethrown. A failed step leaves its
            // output partly or wholly unwritten, and the caller's loop goes on to the next step.
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        // Operand 1 is tested first, so when both operands are constants the
                        // constant-first form runs over myYData2.
                        if (myOperation.MyOperand1.MyType == OperandType.CONSTANT)
                            PerformOperation(myOperation, myYData2, myConstant, myYDataOut, 0);
                        else if (myOperation.MyOperand2.MyType == OperandType.CONSTANT)
                            PerformOperation(myOperation, myYData1, myConstant, myYDataOut, 1);
                        else
                            PerformOperation(myOperation, myYData1, myYData2, myYDataOut);
                        break;
                    case OperationTypes.ABSOLUTE:
                    case OperationTypes.COS:
                    case OperationTypes.CUBE:
                    case OperationTypes.NEGATIVE:
                    case OperationTypes.LOG10:
                    case OperationTypes.LN:
                    case OperationTypes.SIN:
                    case OperationTypes.SQUARED:
                    case OperationTypes.SQRT:
                    case OperationTypes.TAN:
                        PerformOperation(myOperation, myYData1, myYDataOut);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private static void PerformOperation(Operator myOperation, double[] myYData1, double[] myYData2, double[] myYDataOut)
        {
            // Element-wise binary operation. The loop length is myYData1.Length, so myYData2 and
            // myYDataOut must be at least that long. Otherwise an IndexOutOfRangeException is
            // caught and logged, and the output is filled only up to the failing index. The output
            // may be one of the inputs, because index i is read before it is written.
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] + myYData2[i];
                        break;

                    // Double division by zero does not throw; it gives infinity or NaN in the
                    // output.
                    case OperationTypes.DIVIDE:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] / myYData2[i];
                        break;

                    case OperationTypes.MULTIPLY:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] * myYData2[i];
                        break;

                    case OperationTypes.POWER:
                        // myYData1[i] is the base and myYData2[i] the exponent; 2 and 3 give 8.
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = Math.Pow(myYData1[i], myYData2[i]);
                        break;

                    case OperationTypes.SUBTRACT:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] - myYData2[i];
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private static void PerformOperation(Operator myOperation, double[] myYData, double myConstant, double[] myYDataOut, int index)
        {
            // Applies one scalar and one array. index selects the operand order, which matters
            // only for SUBTRACT, DIVIDE and POWER. With index 0 the constant is the left operand
            // (10 - x); with any other value it is the right operand (x - 10). ADD and MULTIPLY
            // give the same result either way.
            try
            {
                if (index == 0)
                {
                    // The inner catch of each branch swallows exceptions without logging, so the
                    // outer handler sees only exceptions raised outside those blocks.
                    try
                    {
                        switch (myOperation.MyOperationType)
                        {
                            case OperationTypes.ADD:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant + myYData[i];
                                break;

                            case OperationTypes.DIVIDE:
                                // For x = [2, 4] and a constant of 8 this gives [4, 2]; a zero
                                // element yields infinity rather than an exception.
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant / myYData[i];
                                break;

                            case OperationTypes.MULTIPLY:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant * myYData[i];
                                break;

                            case OperationTypes.POWER:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = Math.Pow(myConstant, myYData[i]);
                                break;

                            case OperationTypes.SUBTRACT:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant - myYData[i];
                                break;

                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    try
                    {
                        switch (myOperation.MyOperationType)
                        {
                            case OperationTypes.ADD:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant + myYData[i];
                                break;

                            case OperationTypes.DIVIDE:
                                // For x = [2, 4] and a constant of 8 this gives [0.25, 0.5].
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myYData[i] / myConstant;
                                break;

                            case OperationTypes.MULTIPLY:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant * myYData[i];
                                break;

                            case OperationTypes.POWER:
                                // The constant is the exponent here: x = [3] with a constant of 2
                                // gives [9].
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = Math.Pow(myYData[i], myConstant);
                                break;

                            case OperationTypes.SUBTRACT:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myYData[i] - myConstant;
                                break;

                            default:
                                break;
                        }
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        private static void PerformOperation(Operator myOperation, double[] myYData, double[] myYDataOut)
        {
            // The unary kernels read only myYData, and the loop length follows it, so an empty
            // input leaves the output untouched. Out-of-domain values follow Math semantics
            // instead of throwing. Log10, Log and Sqrt of a negative value give NaN, and Log10 or
            // Log of 0 gives negative infinity.
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ABSOLUTE:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Abs(myYData[i]);
                        break;

                    // COS, SIN and TAN take their arguments in radians.
                    case OperationTypes.COS:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Cos(myYData[i]);
                        break;

                    case OperationTypes.CUBE:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = (myYData[i] * myYData[i] * myYData[i]);
                        break;

                    case OperationTypes.NEGATIVE:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = (-myYData[i]);
                        break;

                    case OperationTypes.LOG10:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Log10(myYData[i]);
                        break;

                    case OperationTypes.LN:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Log(myYData[i]);
                        break;

                    case OperationTypes.SIN:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Sin(myYData[i]);
                        break;

                    case OperationTypes.SQUARED:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = myYData[i] * myYData[i];
                        break;

                    case OperationTypes.SQRT:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Sqrt(myYData[i]);
                        break;

                    case OperationTypes.TAN:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Tan(myYData[i]);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, e);
            }
        }

        void PerformOperation(Operator myOperation, double input1, double input2, out double result)
        {
            result = 0;
        }

        /// <summary>
        /// Releases the back instance.
        /// </summary>
        public override void BulkReleaseRunInBack()
        {
            base.BulkReleaseRunInBack();
        }

        public override void BulkReleaseRunOnUI()
        {
            base.BulkReleaseRunOnUI();
        }

        /// <summary>
        /// Des the serialize.
        /// </summary>
        /// <param name="source">The source.</param>
        public override void DeSerialize(Channel source)
        {
            // A failure in the base copy is logged, and the object keeps whatever state the copy
            // had reached.
            try
            {
                base.DeSerialize(source);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public void RefreshInputMapper()
        {
            // Binds each history slot, in order, to the connectable input with an equal
            // identifier, and rebuilds AllInputs, both index maps and the single-variant flag. The
            // search stops at the first slot with no match. The maps are then cleared, AllInputs
            // keeps the inputs matched so far, and limits, OperationInfo and the variant are not
            // refreshed. With no history inputs AllFound stays false, so the maps are cleared as
            // well.
            bool AllFound = false;
            HorizontalAxisBasedInputVariant CurrentHABIV = null;
            bool isSingleInputVariant = false;
            List<int> localToGlobalIndex = new List<int>();
            List<int> globalToLocalIndex = new List<int>();
            // AllInputs is cleared before the loop, and the loop stops at the first miss, so the
            // input matched for slot i is always AllInputs[i].
            AllInputs.Clear();
            for (int i = 0; i < HistoryIdentifier.Inputs.Count; i++)
            {
                AllFound = false;
                InputIdentifier theIdentifier = HistoryIdentifier.Inputs[i].DesignatedInputIdentifier;
                for (int j = 0; j < AppResources.MyMainViewModel.AllConnectableInputs.Count; j++)
                {
                    InputIdentifier localIdentifier = AppResources.MyMainViewModel.AllConnectableInputs[j].MyIdentifier;
                    // Only the first equal identifier counts, because the inner loop breaks right
                    // after a match.
                    if (localIdentifier == theIdentifier)
                    {
                        AllFound = true;
                        localToGlobalIndex.Add(j);
                        AllInputs.Add(AppResources.MyMainViewModel.AllConnectableInputs[j]);
                        // The first non-null MyHABIV becomes the reference and sets the flag. Any
                        // later input whose MyHABIV differs from that reference clears the flag,
                        // and nothing sets it again.
                        if (CurrentHABIV != AllInputs[i].MyHABIV)
                        {
                            if (CurrentHABIV == null)
                            {
                                CurrentHABIV = AllInputs[i].MyHABIV;
                                isSingleInputVariant = true;
                            }
                            else
                                isSingleInputVariant = false;
                        }
                        // Each handler is removed before it is added, so repeated refreshes leave
                        // one subscription per input.
                        AllInputs[i].NameChanged -= new EventHandler<EventArgs>(Input_NameChanged);
                        AllInputs[i].NameChanged += new EventHandler<EventArgs>(Input_NameChanged);
                        AllInputs[i].MinMaxLimitChanged -= new EventHandler<EventArgs>(Operation_MinMaxLimitChanged);
                        AllInputs[i].MinMaxLimitChanged += new EventHandler<EventArgs>(Operation_MinMaxLimitChanged);
                        // Entry j is overwritten when the list already reaches it; otherwise i is
                        // appended at the end.
                        if (globalToLocalIndex.Count > j)
                            globalToLocalIndex[j] = i;
                        else
                            globalToLocalIndex.Add(i);
                        HistoryIdentifier.Inputs[i].InputName = AppResources.MyMainViewModel.AllConnectableInputs[j].MyName;
                        break;
                    }
                }
                if (!AllFound)
                {
                    break;
                }
            }
            // The maps are published only after the whole history has matched, so a failed pass
            // never replaces them with partial lists.
            if (AllFound)
            {
                GlobalToLocalIndex = globalToLocalIndex;
                LocalToGlobalIndex = localToGlobalIndex;
                UpdateMinandMax();

                // OperationInfo is built from the limits that UpdateMinandMax computes from the
                // inputs; the smallest limit is also the trigger tolerance.
                myDevResources.MyInfo = new OperationInfo(MyUsedMaxLimit, MyUsedMinLimit, MyUsedMinLimit);
                // Setting the flag reassigns the spectral scope before the variant is fetched.
                // GetVariant then receives this operation with its new inputs and flag.
                IsSingleInputVariant = isSingleInputVariant;
                MyInputVariant = AppResources.MyMainViewModel.MyInputVariantsManager.GetVariant(this);
            }
            else
            {
                GlobalToLocalIndex.Clear();
                LocalToGlobalIndex.Clear();
            }
            // Runs on both paths. After a failed mapping LocalToGlobalIndex is empty, so
            // ReValidateNames returns before it touches the expression.
            ReValidateNames();
        }

        public List<Input> AllInputs
        {
            get
            {
                // Returns the live list, not a copy; RefreshInputMapper clears and refills this
                // same instance.
                return _AllInputs;
            }
        }

        public OperationInputVariant MyInputVariant
        {
            get
            {
                return _MyInputVariant;
            }
            set
            {
                _MyInputVariant = value;
            }
        }
        #region Spatial/Multiple Input Variants

        /// <summary>
        /// Gets or sets a value indicating whether this instance is single input variant.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is single input variant; otherwise, <c>false</c>.
        /// </value>
        public bool IsSingleInputVariant
        {
            get
            {
                return _IsSingleInputVariant;
            }
            set
            {
                // Every assignment, even of an unchanged value, runs ReAssignSpectralScope before
                // the change notification.
                _IsSingleInputVariant = value;
                ReAssignSpectralScope();
                OnPropertyChanged("IsSingleInputVariant");
            }
        }
        #endregion

        private void RefreshNoOfStates()
        {
            // Sets both state counts to the highest ResultIndex of any step and allocates that
            // many slots, each null until it is sized. With no steps, or only steps writing to 0,
            // both arrays have length 0.
            myNoOfStates = 0;
            for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
            {
                if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex > myNoOfStates)
                    myNoOfStates = HistoryIdentifier.MyOperationsCollection[i].ResultIndex;
            }
            myNoOfIntermediateStates = myNoOfStates;
            myIntermediateSpatialStates = new double[myNoOfIntermediateStates][];
            myIntermediateSpectrumStates = new double[myNoOfIntermediateStates][];
        }

        void Input_NameChanged(object sender, EventArgs e)
        {
            // Any bound input can raise this, so renaming one input refreshes every slot name and
            // the expression.
            ReValidateNames();
        }

        private void ReValidateNames()
        {
            // Copies the current names of the mapped connectable inputs into the history slots.
            // The history then rebuilds its expression text, which is published as
            // IdentifierCodeName. The method returns without rebuilding when any slot has no
            // mapping or maps past the end of AllConnectableInputs, and IdentifierCodeName then
            // keeps its previous text.
            try
            {
                for (int i = 0; i < HistoryIdentifier.Inputs.Count; i++)
                {
                    if (LocalToGlobalIndex.Count < i + 1 || LocalToGlobalIndex[i] >= AppResources.MyMainViewModel.AllConnectableInputs.Count)
                        return;
                    HistoryIdentifier.Inputs[i].InputName = AppResources.MyMainViewModel.AllConnectableInputs[LocalToGlobalIndex[i]].MyName;
                }

                HistoryIdentifier.ReplaceInputsWithTextInResolvedEquation();
                IdentifierCodeName = HistoryIdentifier.InputsResolvedExpression;
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        #region Handling Array Initialization and Release
        public override void ReAllocateDataSpaceForSpatialData()
        {
            // Follows the spatial buffering selection: allocate when it is selected, release
            // otherwise.
            if (IsSelectedSpatialBuffered)
                AllocateSpatialResources();
            else
                ReleaseSpatialResources();
        }

        public override void AllocateSpatialResources()
        {
            try
            {
                // Only the base buffers are allocated here. The intermediate spatial slots are
                // sized on each pass by EvaluateSpatial and AutoSetOscilloscope.
                base.AllocateSpatialResources();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public override void ReleaseSpatialResources()
        {
            try
            {
                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                {
                    // Null slots and non-empty slots both become zero-length arrays, so later
                    // Length checks in EvaluateSpatial do not meet null.
                    if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != 0)
                        myIntermediateSpatialStates[i] = new double[0];
                }
                base.ReleaseSpatialResources();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public override void ReAllocateDataSpaceForSpectralData()
        {
            if (IsSelectedSpectralBuffered)
            {
                AllocateSpectrumResources();
            }
            else
            {
                ReleaseSpectrumResources();
            }
        }

        public override void AllocateSpectrumResources()
        {
            try
            {
                base.AllocateSpectrumResources();
                // Every slot is sized to the first bound input's SpectrumSize, so the slots follow
                // that input's size alone. With no bound inputs, AllInputs[0] throws and the error
                // is logged after the base buffers have already been allocated.
                for (int i = 0; i < myIntermediateSpectrumStates.Length; i++)
                {
                    myIntermediateSpectrumStates[i] = new double[AllInputs[0].MyHABIV.SpectrumSize];
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public override void ReleaseSpectrumResources()
        {
            try
            {
                // Base buffers are released first, and then every slot becomes zero length; the
                // slot array keeps its length.
                base.ReleaseSpectrumResources();
                for (int i = 0; i < myIntermediateSpectrumStates.Length; i++)
                {
                    myIntermediateSpectrumStates[i] = new double[0];
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }
        #endregion
        public override void EvaluateSpatial()
        {
            // Recomputes the variant's markers and sizes SpatialDataY and each slot to the marker
            // count. It then runs every step and empties the slots again, so they hold memory only
            // during the pass. For 1000 markers and two slots, each call allocates two
            // 1000-element arrays and drops them at the end. With no markers the outputs are
            // emptied and the method returns before base.EvaluateSpatial runs.
            try
            {
                MyInputVariant.ComputeSpatialEvaluation();
                SpatialDataX = MyInputVariant.SpatialHorizontalMarkers;
                if (SpatialDataX == null || SpatialDataX.Length == 0)
                {
                    if (SpatialDataY.Length != 0)
                        SpatialDataY = new double[0];
                    for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                    {
                        if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != 0)
                            myIntermediateSpatialStates[i] = new double[0];
                    }
                    return;
                }
                else
                {
                    // SpatialDataY is reused when its length already matches, so only a change in
                    // marker count allocates.
                    if (SpatialDataY.Length != SpatialDataX.Length)
                        SpatialDataY = new double[SpatialDataX.Length];

                    for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                    {
                        if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != SpatialDataX.Length)
                            myIntermediateSpatialStates[i] = new double[SpatialDataX.Length];
                    }

                    for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                    {
                        double[] input1;
                        double[] input2;
                        double constant;
                        SetOperatorsSpatial(HistoryIdentifier.MyOperationsCollection[i], out input1, out input2, out constant);
                        double[] result;
                        if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                            result = SpatialDataY;
                        else
                            result = myIntermediateSpatialStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                        PerformOperation(HistoryIdentifier.MyOperationsCollection[i], input1, input2, constant, result);
                    }
                    for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                        myIntermediateSpatialStates[i] = new double[0];
                }
                base.EvaluateSpatial();
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        void SetOperatorsSpatial(Operator myOperation, out double[] myYData1, out double[] myYData2, out double myConstant)
        {
            // Resolves a step's operands for the spatial pass. INPUT operands come from the
            // variant's spatial buffer for that input; COMPUTED 0 is SpatialDataY, and COMPUTED k
            // is spatial slot k-1. Unset operands stay zero-length and the constant stays 0, so a
            // kernel whose loop runs over an unset operand does no work. An exception is logged,
            // and the operands resolved before it are kept.
            myYData1 = new double[0];
            myYData2 = new double[0];
            myConstant = 0;
            try
            {
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.CONSTANT:
                        myConstant = myOperation.MyOperand1.MyValue;
                        break;

                    case OperandType.INPUT:
                        myYData1 = MyInputVariant.GetSpatialBuffer(AllInputs[(int)myOperation.MyOperand1.MyValue]);
                        break;

                    case OperandType.COMPUTED:
                        if (myOperation.MyOperand1.MyValue == 0)
                            myYData1 = SpatialDataY;
                        else
                            myYData1 = myIntermediateSpatialStates[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                }
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        switch (myOperation.MyOperand2.MyType)
                        {
                            case OperandType.CONSTANT:
                                myConstant = myOperation.MyOperand2.MyValue;
                                break;

                            case OperandType.INPUT:
                                myYData2 = MyInputVariant.GetSpatialBuffer(AllInputs[(int)myOperation.MyOperand2.MyValue]);
                                break;

                            case OperandType.COMPUTED:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    myYData2 = SpatialDataY;
                                else
                                    myYData2 = myIntermediateSpatialStates[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public override void EvaluateSpectral()
        {
            try
            {
                // Runs only while spectral buffering is selected; otherwise nothing happens, not
                // even the base evaluation. Unlike the spatial pass, it neither resizes nor
                // empties buffers and relies on them being sized already. A length mismatch
                // surfaces as an exception that PerformOperation logs.
                if (IsSelectedSpectralBuffered)
                {
                    for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                    {
                        double[] input1;
                        double[] input2;
                        double constant;
                        SetOperatorsSpectrum(HistoryIdentifier.MyOperationsCollection[i], out input1, out input2, out constant);
                        double[] result;
                        if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                            result = SpectrumData;
                        else
                            result = myIntermediateSpectrumStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                        PerformOperation(HistoryIdentifier.MyOperationsCollection[i], input1, input2, constant, result);
                    }
                    base.EvaluateSpectral();
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        void SetOperatorsSpectrum(Operator myOperation, out double[] myYData1, out double[] myYData2, out double myConstant)
        {
            // Resolves operands the same way as the spatial form, except that INPUT operands read
            // each input's SpectrumData directly. COMPUTED operands read SpectrumData or the
            // spectrum slots.
            myYData1 = new double[0];
            myYData2 = new double[0];
            myConstant = 0;
            try
            {
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.CONSTANT:
                        myConstant = myOperation.MyOperand1.MyValue;
                        break;

                    case OperandType.INPUT:
                        myYData1 = AllInputs[(int)myOperation.MyOperand1.MyValue].SpectrumData;
                        break;

                    case OperandType.COMPUTED:
                        if (myOperation.MyOperand1.MyValue == 0)
                            myYData1 = SpectrumData;
                        else
                            myYData1 = myIntermediateSpectrumStates[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                }
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        switch (myOperation.MyOperand2.MyType)
                        {
                            case OperandType.CONSTANT:
                                myConstant = myOperation.MyOperand2.MyValue;
                                break;

                            case OperandType.INPUT:
                                myYData2 = AllInputs[(int)myOperation.MyOperand2.MyValue].SpectrumData;
                                break;

                            case OperandType.COMPUTED:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    myYData2 = SpectrumData;
                                else
                                    myYData2 = myIntermediateSpectrumStates[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }
        }

        public override bool AutoSetSpectrum(out double min, out double max)
        {
            // Delegates to the base. On an exception it logs the error and returns false with a
            // range of 0 to 1.
            try
            {
                return base.AutoSetSpectrum(out min, out max);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                min = 0;
                max = 1;
            }
            return false;
        }

        /// <summary>
        /// Recomputes the spatial result at the input variant's marker length before the base class
        /// derives the plot range. On failure it falls back to a range of 0 to 1 and returns false.
        /// </summary>
        public override bool AutoSetOscilloscope(out double min, out double max)
        {
            try
            {
                // Unlike EvaluateSpatial, this reallocates every buffer on each call and has no
                // early return for zero markers. With no markers, the steps run over empty arrays
                // and the base still computes its range.
                MyInputVariant.ComputeSpatialEvaluation();
                int ArraySize = MyInputVariant.SpatialHorizontalMarkers.Length;
                SpatialDataY = new double[ArraySize];
                for (int i = 0; i < (myNoOfIntermediateStates); i++)
                    myIntermediateSpatialStates[i] = new double[ArraySize];
                for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                {
                    double[] input1; double[] input2; double constant;
                    SetOperatorsSpatial(HistoryIdentifier.MyOperationsCollection[i], out input1, out input2, out constant);
                    double[] result;
                    if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                        result = SpatialDataY;
                    else
                        result = myIntermediateSpatialStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];
                    PerformOperation(HistoryIdentifier.MyOperationsCollection[i], input1, input2, constant, result);
                }
                // The slots are emptied before the base call, so they hold memory only for this
                // computation.
                for (int i = 0; i < (myNoOfIntermediateStates); i++)
                    myIntermediateSpatialStates[i] = new double[0];
                return base.AutoSetOscilloscope(out min, out max);
            }
            catch (Exception e)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
                min = 0;
                max = 1;
            }
            return false;
        }

        public void UpdateRequirementAsync()
        {
            // Does nothing unless connected. Otherwise it queues the color update on the thread
            // pool and returns at once. MyQueuedChangesCounter rises when the task starts and
            // falls in finally, so it balances even when the update throws or is cancelled. A task
            // that is queued but not yet started is not counted.
            if (SharedFlags.Instance.IsConnected)
            {
                Task.Run(() =>
                {
                    lock (BasicFlagsAndLocks.LockWorkerCounter)
                    {
                        BasicFlagsAndLocks.MyQueuedChangesCounter++;
                    }
                    try
                    {
                        UpdateRequirementRunOnAsync();
                    }
                    catch (TaskCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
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

        void UpdateRequirementRunOnAsync()
        {
            // LockChanges serializes this update with every other holder of that lock, and
            // DisableBoth and EnableBoth bracket it under the same label.
            lock (BasicFlagsAndLocks.LockChanges)
            {
                AppResources.DisableBoth("UpdateRequirementRunOnAsync");
                UpdateRequirementRunInBack();
                AppResources.EnableBoth("UpdateRequirementRunOnAsync");
            }
        }

        void UpdateRequirementRunInBack()
        {
            // Takes a free color from the theme manager and stores it in three forms: a WPF brush,
            // a System.Drawing color and its index.
            SolidColorBrush newBrush; System.Drawing.Color newColor; int newIndex;
            ThemeManager.Instance.GetFreeColor(out newBrush, out newColor, out newIndex);
            AssignedBrush = newBrush;
            MyColorForWF = newColor;
            ColorIndex = newIndex;
        }

        public string IdentifierCodeName
        {
            get
            {
                return _IdentifierCodeName;
            }
            set
            {
                // ReValidateNames writes this value from the history's resolved expression, and
                // every set raises a change notification.
                _IdentifierCodeName = value;
                OnPropertyChanged("IdentifierCodeName");
            }
        }

        void Operation_MinMaxLimitChanged(object sender, EventArgs e)
        {
            // Any bound input can raise this, so the combined limits are recomputed from all of
            // them.
            UpdateMinandMax();
        }

        protected override void UpdateMinandMax()
        {
            // Combines the bound inputs' limits: the max becomes the square of the largest input
            // max, and the min is the smallest input min. Input maxima of 3 and 5 with minima of
            // -1 and 2 give 25 and -1. With no bound inputs the starting values remain, so the min
            // is double.MaxValue and the max is double.MinValue squared, which is positive
            // infinity.
            double largestMax = double.MinValue;
            double smallestMin = double.MaxValue;
            for (int i = 0; i < AllInputs.Count; i++)
            {
                if (AllInputs[i].MyUsedMaxLimit > largestMax)
                    largestMax = AllInputs[i].MyUsedMaxLimit;
                if (AllInputs[i].MyUsedMinLimit < smallestMin)
                    smallestMin = AllInputs[i].MyUsedMinLimit;
            }
            MyUsedMaxLimit = largestMax * largestMax;
            MyUsedMinLimit = smallestMin;
            // Listeners are notified before the base update runs.
            OnMinMaxLimitChanged();
            base.UpdateMinandMax();
        }

        #endregion

        #region "Properties"
        public HistoryOperationViewModel HistoryIdentifier
        {
            get
            {
                return _HistoryIdentifer;
            }
            set
            {
                // Setting this only raises the change notification. Step counts and input bindings
                // are recomputed by RefreshNoOfStates and RefreshInputMapper, which the
                // constructor calls right after assigning it.
                _HistoryIdentifer = value;
                OnPropertyChanged("HistoryIdentifier");
            }
        }

        #endregion "Properties"
    }
}
