/*
 * Computes a derived channel by running a user-defined list of arithmetic operators over one or
 * more named inputs, separately for spatial, spectrum and analysis data. RefreshInputMapper looks
 * up the history record's input names in the application's global input list, merges the inputs'
 * source info, and obtains an input variant. Each evaluation then runs HistoryIdentifier's
 * operator list in order. Each step reads inputs, a constant or earlier results, and writes either
 * the final buffer (result index 0) or an intermediate slot (index k goes to slot k-1). The
 * SetOperators methods pick operand buffers for each domain, and the static PerformOperation
 * overloads do the elementwise math in place. RefreshNoOfStates sizes the intermediate slot
 * arrays, and it must run before any allocation or evaluation touches them.
 */
using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.FlagsAndLocks;
using norleZo.ApplicationWide;
using norleZo.Channels;
using norleZo.Inputs;
using SharedOnlineAndViewer.DeviceWide.Operations;
using SharedOnlineAndViewer.SingleInstance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using Color = System.Drawing.Color;

namespace norleZo.Operations
{
    /// <summary>
    /// A channel whose values come from other inputs through the operator list in
    /// HistoryIdentifier. Of the instance fields declared here, only _IsSingleInputVariant lacks
    /// NonSerialized, so buffers, index maps and input references are not part of the serialized
    /// form.
    /// </summary>
    [Serializable]
    public class Operation : Channel
    {
        /// <summary>
        /// Maps a position in this operation's input list to the index of the same input in the
        /// application's global input list. RefreshInputMapper fills it and ReValidateNames reads
        /// it to copy current names back.
        /// </summary>
        [NonSerialized]
        private List<int> LocalToGlobalIndex = new List<int>();
        /// <summary>
        /// Reverse map from global input index to local position; RefreshInputMapper writes it and
        /// clears it when an input cannot be resolved.
        /// </summary>
        [NonSerialized]
        private List<int> GlobalToLocalIndex = new List<int>();

        /// <summary>
        /// Holds the operator list and the named inputs that every mapping and evaluation step
        /// reads. It must be set before RefreshNoOfStates or RefreshInputMapper runs.
        /// </summary>
        public HistoryOperationViewModel HistoryIdentifier { get { return _HistoryIdentifer; } set { _HistoryIdentifer = value; OnPropertyChanged("HistoryIdentifier"); } }
        [NonSerialized]
        private HistoryOperationViewModel _HistoryIdentifer;

        /// <summary>
        /// Scratch buffers for intermediate results, one per result index above zero: slot k-1
        /// holds what the operator with ResultIndex k wrote. Each domain has its own set, so
        /// spatial, spectrum and analysis passes do not overwrite each other.
        /// </summary>
        [NonSerialized]
        private double[][] myIntermediateSpectrumStates;
        [NonSerialized]
        private double[][] myIntermediateSpatialStates;
        /// <summary>
        /// Highest ResultIndex in the operator list, which is also the number of intermediate
        /// slots.
        /// </summary>
        [NonSerialized]
        private int myNoOfStates;
        [NonSerialized]
        private int myNoOfIntermediateStates;

        #region Union Properties

        /// <summary>
        /// Forces the next EvaluateSpectral pass to recompute even when no input reports a fresh
        /// spectrum. AllocateSpectrumResources sets it to true, and nothing in this file resets it.
        /// </summary>
        [NonSerialized]
        private bool _IsFreshSpectrumNecessary = true;
        /// <summary>
        /// Set when some input has a fresh spectrum and cleared only after a complete spectral
        /// pass, so an aborted pass is retried on the next call.
        /// </summary>
        [NonSerialized]
        private bool IsSpectrumEvaluationPending = false;

        /// <summary>
        /// The resolved Input objects, in the same order as HistoryIdentifier.Inputs; operand
        /// values of type INPUT_WAVEFORM index into this list.
        /// </summary>
        [NonSerialized]
        private List<Input> _AllInputs;
        public List<Input> AllInputs { get { return _AllInputs; } }

        /// <summary>
        /// Obtained from the input variants manager at the end of a successful RefreshInputMapper.
        /// It supplies the horizontal markers and the per-input spatial buffers used by the spatial
        /// passes.
        /// </summary>
        [NonSerialized]
        private OperationInputVariant _MyInputVariant;
        public OperationInputVariant MyInputVariant { get { return _MyInputVariant; } set { _MyInputVariant = value; } }

        /// <summary>
        /// Serialized, unlike the rest of this class's state. RefreshInputMapper sets it from
        /// whether the resolved inputs share one MyHABIV.
        /// </summary>
        private bool _IsSingleInputVariant;
        /// <summary>
        /// If any one of the channels is multiple from another device, then the Operation is a non-SingleInput variant. Always
        /// Derived from any update of channel
        /// </summary>
        public bool IsSingleInputVariant
        {
            get { return _IsSingleInputVariant; }
            set
            {
                // ReAssignSpectralScope runs on every assignment, even when the value is
                // unchanged, and always before the change notification is raised.
                _IsSingleInputVariant = value;
                ReAssignSpectralScope();
                OnPropertyChanged("IsSingleInputVariant");
            }
        }

        #endregion

        #region Analysis Information
        /// <summary>
        /// Final analysis result buffer. It is sized from the first input's DetailedSize just
        /// before a CollectDataForAnalysis pass and replaced by an empty array right after it.
        /// </summary>
        [NonSerialized]
        private double[] analysisData;
        /// <summary>
        /// Intermediate analysis slots, indexed like the spatial and spectrum sets: ResultIndex k
        /// lives in slot k-1.
        /// </summary>
        [NonSerialized]
        private double[][] myIntermediateAnalysisStates;
        #endregion

        [NonSerialized]
        private bool _IsSpectrumAndDetailedAnalysisValid;
        /// <summary>
        /// This flag must remain same for all channels irrespective of the source of data
        /// </summary>
        public bool IsSpectrumAndDetailedAnalysisValid
        {
            get { return _IsSpectrumAndDetailedAnalysisValid; }
            set
            {
                _IsSpectrumAndDetailedAnalysisValid = value;
                OnPropertyChanged("IsSpectrumAndDetailedAnalysisValid");
            }
        }

        [NonSerialized]
        private string _IdentifierCodeName;
        public string IdentifierCodeName { get { return _IdentifierCodeName; } set { _IdentifierCodeName = value; OnPropertyChanged("IdentifierCodeName"); } }

        /// <summary>
        /// Order matters here. HistoryIdentifier comes first because RefreshNoOfStates and
        /// RefreshInputMapper read its operator and input lists. The slot arrays must exist before
        /// anything allocates or evaluates. ReValidateNames needs the index map that
        /// RefreshInputMapper builds.
        /// </summary>
        public Operation(HistoryOperationViewModel operation, string name, AppResources myAppResources)
        {
            this.myAppResources = myAppResources;

            HistoryIdentifier = operation;
            RefreshNoOfStates();
            RefreshInputMapper();
            Initialize();
            MyName = name;
            ReValidateNames();

            IsUsed = true;

            inLockMode = false;
        }

        /// <summary>
        /// Runs the base validation, then copies the current global input names into the history
        /// record through the index map.
        /// </summary>
        public override void BulkValidateRunInBack()
        {
            base.BulkValidateRunInBack();
            ReValidateNames();
        }

        /// <summary>
        /// Adds measurements before the base UI-side validation step runs.
        /// </summary>
        public override void BulkValidateRunOnUI()
        {
            AddMeasurementsRunInBack();
            base.BulkValidateRunOnUI();
        }

        #region Setting Buffers

        /// <summary>
        /// Picks the analysis operands for one operator: operand 1 always, operand 2 only for the
        /// five binary types. INPUT_WAVEFORM indexes AllInputs and reads that input's AnalysisData,
        /// which GetAnalysisDataForOperation fills. INTERMEDIATE_RESULT 0 means the final
        /// analysisData buffer, k means slot k-1, and CONSTANT copies the value. For example,
        /// operand 2 as INTERMEDIATE_RESULT 2 reads myIntermediateAnalysisStates[1].
        /// </summary>
        private void SetOperatorsAnalysis(Operator myOperation, out double[] myYData1, out double[] myYData2, out double myConstant)
        {
            // These defaults make an unset or failed operand an empty array, which the
            // PerformOperation dispatcher rejects for that step.
            myYData1 = new double[0];
            myYData2 = new double[0];
            myConstant = 0;

            try
            {
                // MyValue is a double used both as a constant and as an index; the int cast
                // truncates, so a value of 1.9 selects index 1.
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.INPUT_WAVEFORM:
                        myYData1 = AllInputs[(int)myOperation.MyOperand1.MyValue].AnalysisData;
                        break;
                    case OperandType.CONSTANT:
                        myConstant = myOperation.MyOperand1.MyValue;
                        break;
                    case OperandType.INTERMEDIATE_RESULT:
                        if (myOperation.MyOperand1.MyValue == 0)
                            myYData1 = analysisData;
                        else
                            myYData1 = myIntermediateAnalysisStates[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                    default:
                        break;
                }

                // Unary types leave operand 2 as an empty array and the constant at zero, unless
                // operand 1 was itself a constant.
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        switch (myOperation.MyOperand2.MyType)
                        {
                            case OperandType.INPUT_WAVEFORM:
                                myYData2 = AllInputs[(int)myOperation.MyOperand2.MyValue].AnalysisData;
                                break;
                            case OperandType.CONSTANT:
                                // When both operands are constants, the second value overwrites
                                // the first and both arrays stay empty, so the dispatcher returns
                                // false for that step.
                                myConstant = myOperation.MyOperand2.MyValue;
                                break;
                            case OperandType.INTERMEDIATE_RESULT:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    myYData2 = analysisData;
                                else
                                    myYData2 = myIntermediateAnalysisStates[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // An exception, such as an index past the end of AllInputs or of the slot array,
                // is logged. The outputs keep whatever was assigned before it, usually the empty
                // defaults.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Same operand selection as the analysis version, but it reads each input's SpectrumData.
        /// Result 0 is the channel's own SpectrumData and k above zero is
        /// myIntermediateSpectrumStates[k-1].
        /// </summary>
        private void SetOperatorsSpectrum(Operator myOperation, out double[] myYData1, out double[] myYData2, out double myConstant)
        {
            myYData1 = new double[0];
            myYData2 = new double[0];
            myConstant = 0;

            try
            {
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.INPUT_WAVEFORM:
                        myYData1 = AllInputs[(int)myOperation.MyOperand1.MyValue].SpectrumData;
                        break;
                    case OperandType.CONSTANT:
                        myConstant = myOperation.MyOperand1.MyValue;
                        break;
                    case OperandType.INTERMEDIATE_RESULT:
                        if (myOperation.MyOperand1.MyValue == 0)
                            myYData1 = SpectrumData;
                        else
                            myYData1 = myIntermediateSpectrumStates[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                    default:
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
                            case OperandType.INPUT_WAVEFORM:
                                myYData2 = AllInputs[(int)myOperation.MyOperand2.MyValue].SpectrumData;
                                break;
                            case OperandType.CONSTANT:
                                myConstant = myOperation.MyOperand2.MyValue;
                                break;
                            case OperandType.INTERMEDIATE_RESULT:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    myYData2 = SpectrumData;
                                else
                                    myYData2 = myIntermediateSpectrumStates[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Spatial counterpart. Input operands come from MyInputVariant.GetSpatialBuffer for that
        /// input rather than from the input itself, result 0 is SpatialDataY, and k above zero is
        /// myIntermediateSpatialStates[k-1]. The spatial passes size all of these to the marker
        /// count before calling this.
        /// </summary>
        private void SetOperatorsSpatial(Operator myOperation, out double[] myYData1, out double[] myYData2, out double myConstant)
        {
            myYData1 = new double[0];
            myYData2 = new double[0];
            myConstant = 0;

            try
            {
                switch (myOperation.MyOperand1.MyType)
                {
                    case OperandType.INPUT_WAVEFORM:
                        myYData1 = MyInputVariant.GetSpatialBuffer(AllInputs[(int)myOperation.MyOperand1.MyValue]);
                        break;
                    case OperandType.CONSTANT:
                        myConstant = myOperation.MyOperand1.MyValue;
                        break;
                    case OperandType.INTERMEDIATE_RESULT:
                        if (myOperation.MyOperand1.MyValue == 0)
                            myYData1 = SpatialDataY;
                        else
                            myYData1 = myIntermediateSpatialStates[(int)myOperation.MyOperand1.MyValue - 1];
                        break;
                    default:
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
                            case OperandType.INPUT_WAVEFORM:
                                myYData2 = MyInputVariant.GetSpatialBuffer(AllInputs[(int)myOperation.MyOperand2.MyValue]);
                                break;
                            case OperandType.CONSTANT:
                                myConstant = myOperation.MyOperand2.MyValue;
                                break;
                            case OperandType.INTERMEDIATE_RESULT:
                                if (myOperation.MyOperand2.MyValue == 0)
                                    myYData2 = SpatialDataY;
                                else
                                    myYData2 = myIntermediateSpatialStates[(int)myOperation.MyOperand2.MyValue - 1];
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region In Place Operations

        /// <summary>
        /// Checks the operand arrays for one operator and hands off to the matching in-place
        /// overload, which writes into myYDataOut. It returns false only when a needed array is
        /// null or empty, or when an exception reaches this level. The overloads it calls catch
        /// their own exceptions, so true means the step ran, not that every element was written.
        /// </summary>
        private static bool PerformOperation(Operator myOperation, double[] myYData1, double[] myYData2, double myConstant, double[] myYDataOut)
        {
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                    case OperationTypes.SUBTRACT:
                    case OperationTypes.DIVIDE:
                    case OperationTypes.MULTIPLY:
                    case OperationTypes.POWER:
                        // A constant first operand means the data comes from operand 2, as in 10 -
                        // x; index 0 tells the overload the constant sits on the left.
                        if (myOperation.MyOperand1.MyType == OperandType.CONSTANT)
                        {
                            if (myYData2 == null || myYData2.Length == 0)
                                return false;

                            PerformOperation(myOperation, myYData2, myConstant, myYDataOut, 0);
                        }
                        else if (myOperation.MyOperand2.MyType == OperandType.CONSTANT)
                        {
                            if (myYData1 == null || myYData1.Length == 0)
                                return false;

                            PerformOperation(myOperation, myYData1, myConstant, myYDataOut, 1);
                        }
                        else
                        {
                            // Both operands are arrays. Lengths are not compared here; the loop in
                            // the overload runs over operand 1's length.
                            if (myYData1 == null || myYData2 == null || myYData1.Length == 0 || myYData2.Length == 0)
                                return false;

                            PerformOperation(myOperation, myYData1, myYData2, myYDataOut);
                        }
                        break;
                    case OperationTypes.ABS:
                    case OperationTypes.COS:
                    case OperationTypes.CUBE:
                    case OperationTypes.INVERT:
                    case OperationTypes.LOG10:
                    case OperationTypes.LN:
                    case OperationTypes.SIN:
                    case OperationTypes.SQUARE:
                    case OperationTypes.SQUAREROOT:
                    case OperationTypes.TAN:
                        // Unary types use only operand 1; operand 2 is ignored even if it holds
                        // data.
                        if (myYData1 == null || myYData1.Length == 0)
                            return false;
                        PerformOperation(myOperation, myYData1, myYDataOut);
                        break;
                    // Types not listed write nothing but still return true.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Elementwise binary operation over two arrays, looping over myYData1.Length. If myYData2
        /// or myYDataOut is shorter, the index exception is caught and logged after the earlier
        /// elements were already written. Double division by zero gives infinity or NaN, not an
        /// exception: 1/0 is positive infinity and 0/0 is NaN.
        /// </summary>
        private static void PerformOperation(Operator myOperation, double[] myYData1, double[] myYData2, double[] myYDataOut)
        {
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ADD:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] + myYData2[i];
                        break;
                    case OperationTypes.DIVIDE:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] / myYData2[i];
                        break;
                    case OperationTypes.MULTIPLY:
                        for (int i = 0; i < myYData1.Length; i++)
                            myYDataOut[i] = myYData1[i] * myYData2[i];
                        break;
                    case OperationTypes.POWER:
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Elementwise operation between an array and a constant; index 0 puts the constant on the
        /// left and any other value puts it on the right. Order matters only for DIVIDE, POWER and
        /// SUBTRACT. With constant 2 and element 8, index 0 gives 0.25, 256 and -6, while index 1
        /// gives 4, 64 and 6.
        /// </summary>
        private static void PerformOperation(Operator myOperation, double[] myYData, double myConstant, double[] myYDataOut, int index)
        {
            try
            {
                if (index == 0)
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
                    catch (Exception) // myConstant may be zero, suppress
                    {
                    }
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
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myYData[i] / myConstant;
                                break;
                            case OperationTypes.MULTIPLY:
                                for (int i = 0; i < myYData.Length; i++)
                                    myYDataOut[i] = myConstant * myYData[i];
                                break;
                            case OperationTypes.POWER:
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
                    catch (Exception) // myConstant may be zero, suppress
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// Elementwise unary functions, with the trigonometric cases taking radians. Math returns
        /// NaN rather than throwing for a negative element under LOG10, LN or SQUAREROOT, and
        /// negative infinity for the log of zero. INVERT negates, so 4 becomes -4.
        /// </summary>
        private static void PerformOperation(Operator myOperation, double[] myYData, double[] myYDataOut)
        {
            try
            {
                switch (myOperation.MyOperationType)
                {
                    case OperationTypes.ABS:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Abs(myYData[i]);
                        break;

                    case OperationTypes.COS:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = Math.Cos(myYData[i]);
                        break;

                    case OperationTypes.CUBE:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = myYData[i] * myYData[i] * myYData[i];
                        break;

                    case OperationTypes.INVERT:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = -myYData[i];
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

                    case OperationTypes.SQUARE:
                        for (int i = 0; i < myYData.Length; i++)
                            myYDataOut[i] = myYData[i] * myYData[i];
                        break;

                    case OperationTypes.SQUAREROOT:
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
            catch (Exception ex)
            {
                ErrorFileStream.Write(MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        private void PerformOperation(Operator myOperation, double input1, double input2, out double result)
        {
            // In case some equation is clear for single variable, else just ignore
            result = 0;
        }

        #endregion

        public override void BulkReleaseRunInBack()
        {
            base.BulkReleaseRunInBack();
        }

        public override void BulkReleaseRunOnUI()
        {
            base.BulkReleaseRunOnUI();
        }

        #region Serialization and De-Serialization

        /// <summary>
        /// A failing base deserialization is logged here instead of reaching the caller.
        /// </summary>
        public override void DeSerialize(Channel source)
        {
            try
            {
                base.DeSerialize(source);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Input Mapping

        /// <summary>
        /// The synchronization of Input Names should be made with intelliSENS graph viewer, generate a set of input that are found and red those that are not found
        /// </summary>

        public void RefreshInputMapper()
        {
            // Resolves each history input by exact name, taking the first matching entry in the
            // global input list. If any name has no match, the loop stops and only the index maps
            // are cleared; Info, the limits and the variant keep their previous values. With no
            // history inputs at all, isFound stays false and the same clearing happens.
            bool isFound = false;
            List<int> localToGlobal = new List<int>();
            List<int> globalToLocal = new List<int>();

            // habiv holds the first non-null MyHABIV met, and meeting it sets isSingleVariant to
            // true. Any later input whose MyHABIV differs from it, null included, sets the flag to
            // false. Inputs A, A end true; A, B end false; all-null inputs leave it false.
            HorizontalAxisBasedInputVariant habiv = null;
            bool isSingleVariant = false;

            _AllInputs = new List<Input>();
            for (int i = 0; i < HistoryIdentifier.Inputs.Count; i++)
            {
                isFound = false;
                string name = HistoryIdentifier.Inputs[i].InputName;
                for (int j = 0; j < AppResources.MyMainViewModel.MyInputManager.MyInputs.Count; j++)
                {
                    Input temp = AppResources.MyMainViewModel.MyInputManager.MyInputs[j];
                    if (temp.MyName == name)
                    {
                        isFound = true;
                        localToGlobal.Add(j);
                        AllInputs.Add(temp);

                        // AllInputs[i] is the input just added, because every earlier history
                        // input was found or the loop would have stopped.
                        if (habiv != AllInputs[i].MyHABIV)
                        {
                            if (habiv == null)
                            {
                                habiv = AllInputs[i].MyHABIV;
                                isSingleVariant = true;
                            }
                            else
                                isSingleVariant = false;
                        }

                        // Removing the handler before adding it stops a repeated mapper run from
                        // attaching Input_NameChanged twice to the same input.
                        temp.NameChanged -= Input_NameChanged;
                        temp.NameChanged += Input_NameChanged;

                        if (globalToLocal.Count > j)
                            globalToLocal[j] = i;
                        else
                            globalToLocal.Add(i);

                        break;
                    }
                }

                if (!isFound)
                {
                    // Some input/inputs are missing, rest of action would screw up things, so let' left this channel idle
                    break;
                }
            }

            if (isFound)
            {
                GlobalToLocalIndex = globalToLocal;
                LocalToGlobalIndex = localToGlobal;

                // The merged source info is the most restrictive over all inputs. Analysis and
                // spectrum are possible only if every input allows them, the offset is the
                // largest, and the sample rate is the lowest. Bin sizes, detailed sizes and
                // messages are copied from the lowest-rate input, the first one on ties; inputs at
                // 48000 and 24000 give 24000 and the second input's HzPerBin.
                SourceInfo sourceInfo = new SourceInfo();
                sourceInfo.IsAnalysisPossible = true;
                sourceInfo.IsSpectrumPossible = true;
                sourceInfo.Offset = 0;
                sourceInfo.SampleRateDecimal = Decimal.MaxValue;
                for (int i = 0; i < AllInputs.Count; i++)
                {
                    if (AllInputs[i].Info.IsAnalysisPossible == false) sourceInfo.IsAnalysisPossible = false;
                    if (AllInputs[i].Info.IsSpectrumPossible == false) sourceInfo.IsSpectrumPossible = false;
                    if (sourceInfo.Offset < AllInputs[i].Info.Offset) sourceInfo.Offset = AllInputs[i].Info.Offset;
                    if (sourceInfo.SampleRateDecimal > AllInputs[i].Info.SampleRateDecimal)
                    {
                        sourceInfo.SampleRateDecimal = AllInputs[i].Info.SampleRateDecimal;
                        sourceInfo.HzPerBin = AllInputs[i].Info.HzPerBin;
                        sourceInfo.BinPerHz = AllInputs[i].Info.BinPerHz;
                        sourceInfo.DetailedSize = AllInputs[i].Info.DetailedSize;
                        sourceInfo.DetailedHalfSize = AllInputs[i].Info.DetailedHalfSize;
                        sourceInfo.DetailedOrder = AllInputs[i].Info.DetailedOrder;

                        sourceInfo.SpectrumImpossibleMessage = AllInputs[i].Info.SpectrumImpossibleMessage;
                        sourceInfo.AnalysisImpossibleMessage = AllInputs[i].Info.AnalysisImpossibleMessage;
                    }
                }
                // Keeps a double copy of the chosen rate beside the decimal one.
                sourceInfo.SampleRateDouble = (double)sourceInfo.SampleRateDecimal;

                Info = sourceInfo;
                // The limits are recomputed from the resolved inputs before OperationInfo is built
                // from them.
                UpdateMinandMax();
                MyInfo = new OperationInfo(MyUsedMaxLimit, MyUsedMinLimit, MyUsedMinLimit);

                // The flag is assigned before the variant is requested, so GetVariant, which
                // receives this channel, can read the updated value.
                IsSingleInputVariant = isSingleVariant;
                MyInputVariant = AppResources.MyMainViewModel.MyInputVariantsManager.GetVariant(this);
            }
            else
            {
                GlobalToLocalIndex.Clear();
                LocalToGlobalIndex.Clear();
            }
        }

        /// <summary>
        /// Counts intermediate slots as the highest ResultIndex in the operator list, since result
        /// 0 goes to the final buffer. ResultIndex values 0, 2, 1 give two slots per domain, and no
        /// operators give zero. Each new slot starts as null until an allocation or evaluation
        /// fills it.
        /// </summary>
        private void RefreshNoOfStates()
        {
            myNoOfStates = 0;
            for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
            {
                if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex > myNoOfStates)
                    myNoOfStates = HistoryIdentifier.MyOperationsCollection[i].ResultIndex;
            }
            myNoOfIntermediateStates = myNoOfStates;

            ///only intermediate states STORE ONE STATE LESS
            myIntermediateSpatialStates = new double[myNoOfIntermediateStates][];
            myIntermediateSpectrumStates = new double[myNoOfIntermediateStates][];
            myIntermediateAnalysisStates = new double[myNoOfIntermediateStates][];
        }

        /// <summary>
        /// Channel Invariant: Input of operation must not be bad i.e null instead we can rest them to single variant state
        /// Invariant NOT PRESERVED with this function: Spectral and StreamBased buffer sizes must match
        /// </summary>
        void Input_NameChanged(object sender, EventArgs e)
        {
            // A rename of any mapped input is copied into the history record and its equation
            // text.
            ReValidateNames();
        }

        /// <summary>
        /// Operation name affection is individual and other name affection is absolute
        /// </summary>
        void ReValidateNames()
        {
            // Overwrites each history InputName with the current name of its mapped global input,
            // in order. It returns early, skipping the equation update, when the map is shorter
            // than the input list (as after a failed RefreshInputMapper) or when a mapped index no
            // longer fits the global list. Once every name is copied,
            // ReplaceInputsWithTextInResolvedEquation rewrites the equation with them.
            try
            {
                for (int i = 0; i < HistoryIdentifier.Inputs.Count; i++)
                {
                    if (LocalToGlobalIndex.Count < i + 1) return;
                    if (LocalToGlobalIndex[i] >= AppResources.MyMainViewModel.MyInputManager.MyInputs.Count) return;

                    HistoryIdentifier.Inputs[i].InputName = AppResources.MyMainViewModel.MyInputManager.MyInputs[LocalToGlobalIndex[i]].MyName;
                }
                HistoryIdentifier.ReplaceInputsWithTextInResolvedEquation();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        #endregion

        #region Data Space Allocation

        public override void ReAllocateDataSpaceForSpatialData()
        {
            // Spatial buffers depend on IsSelectedSpatialBuffered alone, unlike spectrum buffers,
            // which also need a single input variant.
            if (IsSelectedSpatialBuffered)
                AllocateSpatialResources();
            else
                ReleaseSpatialResources();
        }

        public override void AllocateSpatialResources()
        {
            try
            {
                base.AllocateSpatialResources();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public override void ReleaseSpatialResources()
        {
            try
            {
                // Replaces null or non-empty intermediate spatial slots with empty arrays and
                // leaves already-empty ones alone. The base then releases the channel's own
                // spatial buffers. A null slot array throws here, and the exception is logged.
                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                {
                    if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != 0)
                        myIntermediateSpatialStates[i] = new double[0];
                }
                base.ReleaseSpatialResources();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public override void ReAllocateDataSpaceForSpectralData()
        {
            // Spectrum buffers are kept only when spectral buffering is selected and the inputs
            // share one variant; EvaluateSpectral checks the same two conditions.
            if (IsSelectedSpectralBuffered && IsSingleInputVariant)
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
                for (int i = 0; i < myIntermediateSpectrumStates.Length; i++)
                {
                    if (myIntermediateSpectrumStates.Length != AppConstants.CoarseSize)
                        myIntermediateSpectrumStates[i] = new double[AppConstants.CoarseSize];
                }
                // New buffers hold zeros, so the next spectral pass must recompute even if no
                // input has new data.
                IsFreshSpectrumNecessary = true;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public override void ReleaseSpectrumResources()
        {
            try
            {
                // The base releases the channel spectrum first, then each intermediate spectrum
                // slot becomes an empty array.
                base.ReleaseSpectrumResources();
                for (int i = 0; i < myIntermediateSpectrumStates.Length; i++)
                {
                    if (myIntermediateSpectrumStates.Length != 0)
                        myIntermediateSpectrumStates[i] = new double[0];
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        #endregion

        #region Evaluation
        public override void EvaluateSpatial()
        {
            try
            {
                // Asks the input variant for the current horizontal markers, sizes the output and
                // every intermediate slot to their count, runs the operators, then calls the base
                // step. With no markers, the buffers are emptied and the base step is skipped.
                MyInputVariant.ComputeSpatialEvaluation();
                SpatialDataX = MyInputVariant.SpatialHorizontalMarkers;
                if (SpatialDataX == null || SpatialDataX.Length == 0)
                {
                    // Reassigning only when the length differs avoids a new allocation on calls
                    // with an unchanged marker count.
                    if (SpatialDataY.Length != 0)
                        SpatialDataY = new double[0];
                    for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                    {
                        if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != 0)
                            myIntermediateSpatialStates[i] = new double[0];
                    }

                    return;
                }

                if (SpatialDataY.Length != SpatialDataX.Length)
                    SpatialDataY = new double[SpatialDataX.Length];

                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                {
                    if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != SpatialDataX.Length)
                        myIntermediateSpatialStates[i] = new double[SpatialDataX.Length];
                }

                // Operators run in list order, so a step that reads INTERMEDIATE_RESULT k must
                // come after the step that writes ResultIndex k; run earlier, it would read the
                // zeros of a fresh slot. The dispatcher's result is not checked here, so a
                // rejected step leaves its output untouched and later steps still run.
                for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                {
                    double[] myYData1;
                    double[] myYData2;
                    double myConstant;

                    SetOperatorsSpatial(HistoryIdentifier.MyOperationsCollection[i], out myYData1, out myYData2, out myConstant);

                    double[] myYDataOut;
                    if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                        myYDataOut = SpatialDataY;
                    else
                        myYDataOut = myIntermediateSpatialStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                    PerformOperation(HistoryIdentifier.MyOperationsCollection[i], myYData1, myYData2, myConstant, myYDataOut);
                }

                //// Cleanup
                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                    myIntermediateSpatialStates[i] = new double[0];

                // The intermediate slots were just replaced by empty arrays, so only SpatialDataX
                // and SpatialDataY carry into the base step. The next call allocates the slots
                // again.
                base.EvaluateSpatial();
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        /// <summary>
        /// Public flag, also raised by AllocateSpectrumResources; changing it raises no property
        /// notification.
        /// </summary>
        public bool IsFreshSpectrumNecessary
        {
            get { return _IsFreshSpectrumNecessary; }
            set
            {
                _IsFreshSpectrumNecessary = value;
            }
        }

        public override void EvaluateSpectral()
        {
            try
            {
                // Recomputes only when the merged source allows spectrum and the inputs share one
                // variant. At least one input must have a fresh spectrum or a fresh pass must be
                // forced, and spectral buffering must be selected.
                if (Info.IsSpectrumPossible && IsSingleInputVariant)
                {
                    for (int i = 0; i < AllInputs.Count; i++)
                    {
                        // One fresh input is enough to mark the pass pending. The flag lives in a
                        // field, so it survives an early return below.
                        if (AllInputs[i].IsFreshSpectrumAvailable)
                        {
                            IsSpectrumEvaluationPending = true;
                            break;
                        }
                    }

                    if (IsSpectrumEvaluationPending || IsFreshSpectrumNecessary)
                    {
                        if (IsSelectedSpectralBuffered)
                        {
                            for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                            {
                                double[] myYData1;
                                double[] myYData2;
                                double myConstant;

                                SetOperatorsSpectrum(HistoryIdentifier.MyOperationsCollection[i], out myYData1, out myYData2, out myConstant);

                                double[] myYDataOut;
                                if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                                    myYDataOut = SpectrumData;
                                else
                                    myYDataOut = myIntermediateSpectrumStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                                // A step with a missing operand aborts the whole pass before
                                // base.EvaluateSpectral, and outputs already written by earlier
                                // steps stay as they are. IsSpectrumEvaluationPending stays set,
                                // so the next call tries again.
                                if (!PerformOperation(HistoryIdentifier.MyOperationsCollection[i], myYData1, myYData2, myConstant, myYDataOut))
                                    return;
                            }

                            base.EvaluateSpectral();
                            // Cleared only after the base step completes. IsFreshSpectrumNecessary
                            // is not cleared here, so while it stays true every call recomputes.
                            IsSpectrumEvaluationPending = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        public override bool AutoSetSpectrum(out double min, out double max)
        {
            try
            {
                return base.AutoSetSpectrum(out min, out max);
            }
            catch (Exception ex)
            {
                // On failure the range falls back to 0 through 1 and false is returned, so callers
                // always get usable bounds.
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                min = 0;
                max = 1;
                return false;
            }
        }

        public override bool AutoSetOscilloscope(out double min, out double max)
        {
            try
            {
                // Repeats the spatial evaluation of EvaluateSpatial so the base can scale against
                // current data, then returns the base's range. With no markers, or after an
                // exception, it reports 0 through 1 and false.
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
                    min = 0;
                    max = 1;
                    return false;
                }


                if (SpatialDataY.Length != SpatialDataX.Length)
                    SpatialDataY = new double[SpatialDataX.Length];

                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                {
                    if (myIntermediateSpatialStates[i] == null || myIntermediateSpatialStates[i].Length != SpatialDataX.Length)
                        myIntermediateSpatialStates[i] = new double[SpatialDataX.Length];
                }

                for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                {
                    double[] myYData1;
                    double[] myYData2;
                    double myConstant;

                    SetOperatorsSpatial(HistoryIdentifier.MyOperationsCollection[i], out myYData1, out myYData2, out myConstant);

                    double[] myYDataOut;
                    if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                        myYDataOut = SpatialDataY;
                    else
                        myYDataOut = myIntermediateSpatialStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                    PerformOperation(HistoryIdentifier.MyOperationsCollection[i], myYData1, myYData2, myConstant, myYDataOut);
                }

                //// Cleanup
                for (int i = 0; i < myIntermediateSpatialStates.Length; i++)
                    myIntermediateSpatialStates[i] = new double[0];

                return base.AutoSetOscilloscope(out min, out max);
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                min = 0;
                max = 1;
                return false;
            }
        }

        public void UpdateRequirementAsync()
        {
            // Does nothing unless SharedFlags reports a connection. Otherwise it queues work on
            // the thread pool and counts it in MyQueuedChangesCounter under LockWorkerCounter. The
            // finally block decrements the counter whether the work finishes, throws or is
            // cancelled. The method returns without waiting for the task.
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
                    catch (TaskCanceledException) { /* Supress */ }
                    catch (Exception ex)
                    {
                        ErrorFileStream.Write(GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
                    }
                    finally
                    {
                        lock (BasicFlagsAndLocks.LockWorkerCounter)
                        {
                            BasicFlagsAndLocks.MyQueuedChangesCounter--; // we are no longer doing anything
                        }
                    }
                });
            }
        }

        private void UpdateRequirementRunOnAsync()
        {
            // Acquiring LockChanges makes this call wait until any current holder of that lock
            // releases it.
            lock (BasicFlagsAndLocks.LockChanges)
            {
            }
        }

        private void UpdateRequirementRunInBack()
        {
            System.Windows.Media.SolidColorBrush myBrush;
            Color myColor;
            int myColorIndex;
            // Takes a free colour from the theme manager and assigns its brush, colour and index
            // from that single call.
            Themes.Managers.ThemeManager.Instance.GetFreeColor(out myBrush, out myColor, out myColorIndex);
            AssignedBrush = myBrush;
            MyColorForWF = myColor;
            ColorIndex = myColorIndex;
        }

        private void InitializeAnalysisBuffers()
        {
            // Sizes the final analysis buffer to the first input's DetailedSize and every
            // intermediate slot to match, so AllInputs must not be empty.
            analysisData = new double[AllInputs[0].Info.DetailedSize];
            for (int i = 0; i < myIntermediateAnalysisStates.Length; i++)
                myIntermediateAnalysisStates[i] = new double[analysisData.Length];
        }

        private void ClearAnalysisBuffers()
        {
            // Replaces each buffer with a new empty array instead of clearing its contents, so an
            // array already handed to a caller keeps its values. The inputs' AnalysisData arrays
            // are emptied as well.
            analysisData = new double[0];
            for (int i = 0; i < myIntermediateAnalysisStates.Length; i++)
                myIntermediateAnalysisStates[i] = new double[0];

            for (int i = 0; i < AllInputs.Count; i++)
            {
                AllInputs[i].AnalysisData = new double[0];
            }
        }

        /// <summary>
        /// returns optional analysis data if complete    
        /// </summary>
        public override double[] CollectDataForAnalysis(double currentTime)
        {
            // Loads analysis data from every input at one start sample, runs the operators and
            // returns the final buffer. The finally block empties all buffers, but res still
            // points at the filled array, so the caller receives the computed values.
            double[] res = null;
            try
            {
                // The start sample comes from the first input for currentTime, and every input
                // reads from it, so their samples line up index by index.
                long start = AllInputs[0].GetAnalysisStartSample((decimal)currentTime);

                for (int i = 0; i < AllInputs.Count; i++)
                {
                    AllInputs[i].GetAnalysisDataForOperation(start);
                }

                InitializeAnalysisBuffers();

                for (int i = 0; i < HistoryIdentifier.MyOperationsCollection.Count; i++)
                {
                    double[] myYData1;
                    double[] myYData2;
                    double myConstant;

                    SetOperatorsAnalysis(HistoryIdentifier.MyOperationsCollection[i], out myYData1, out myYData2, out myConstant);

                    double[] myYDataOut;
                    if (HistoryIdentifier.MyOperationsCollection[i].ResultIndex == 0)
                        myYDataOut = analysisData;
                    else
                        myYDataOut = myIntermediateAnalysisStates[HistoryIdentifier.MyOperationsCollection[i].ResultIndex - 1];

                    // The dispatcher's result is ignored here; a rejected step leaves its freshly
                    // allocated output as zeros.
                    PerformOperation(HistoryIdentifier.MyOperationsCollection[i], myYData1, myYData2, myConstant, myYDataOut);
                }

                res = analysisData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Cleanup runs on every path, including when an empty AllInputs makes the indexing
                // above throw before any buffer was built.
                ClearAnalysisBuffers();
            }
            return res;
        }
        #endregion

        #region Union Methods

        private void Operation_MinMaxLimitChanged(object sender, EventArgs e)
        {
            // Recomputes the limits whenever a limit change is reported.
            UpdateMinandMax();
        }

        protected override void UpdateMinandMax()
        {
            // The minimum is the smallest input minimum and the maximum is the square of the
            // largest input maximum. Maxima 3 and 5 with minima -2 and 1 give a maximum of 25 and
            // a minimum of -2. With no inputs, the minimum stays double.MaxValue and the square of
            // double.MinValue overflows to positive infinity.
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
            // Listeners of the limit change are notified before the base update runs.
            OnMinMaxLimitChanged();
            base.UpdateMinandMax();
        }

        #endregion
    }
}
