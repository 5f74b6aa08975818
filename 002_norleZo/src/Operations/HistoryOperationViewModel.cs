/*
 * Records an applied expression so it can be shown and reused later. The raw expression holds <On>
 * placeholders for functions and <In> placeholders for inputs, and two text passes turn it first
 * into InputsUnresolvedExpression and then into InputsResolvedExpression with the input names
 * filled in. Inputs maps each <In> slot to an input identifier, and ComputeUsability marks the
 * record usable only while all of those inputs are available. DeSerialize rebuilds a record from
 * another one and checks it with ComputeValidity, which hands the resolved text to the equation
 * solver with the operators, functions and input names the record allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;

using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.EventArguments;

using SharedOnlineAndViewer.Helpers;

using norleZo.ApplicationWide;
using norleZo.Inputs;


namespace norleZo.Operations
{
    [Serializable]
    public class HistoryOperationViewModel : BindableBase
    {
        #region Constants
        /// <summary>
        /// Operator and function tokens that ComputeValidity gives the equation solver as the
        /// allowed vocabulary.
        /// </summary>
        public const string AddSymbol = "+";
        public const string SubtractSymbol = "-";
        public const string MulSymbol = "*";
        public const string DivSymbol = "/";
        public const string PowerSymbol = "^";
        public const string OpenBracket = "(";
        public const string CloseBracket = ")";

        public const string AbsFunc = "ABS";
        public const string CosFunc = "COS";
        public const string CubeFunc = "CUBE";
        public const string InvertFunc = "INVERT";
        public const string Log10Func = "LOG10";
        public const string LogEFunc = "LOGE";
        public const string SinFunc = "SIN";
        public const string SqrFunc = "SQR";
        public const string SqrtFunc = "SQRT";
        public const string TanFunc = "TAN"; 
        #endregion
        
        /// <summary>
        /// Position k in this list is the slot that &lt;Ik&gt; in the expression refers to.
        /// </summary>
        private ObservableCollection<HistoryOperationInputMapping> _Inputs = new ObservableCollection<HistoryOperationInputMapping>();
        public ObservableCollection<HistoryOperationInputMapping> Inputs
        {
            get { return _Inputs; }
            set { if (_Inputs != value) { _Inputs = value; OnPropertyChanged("Inputs"); } }
        }

        private ObservableCollection<Operator> _MyOperationsCollection = new ObservableCollection<Operator>();
        public ObservableCollection<Operator> MyOperationsCollection
        {
            get { return _MyOperationsCollection; }
            set { _MyOperationsCollection = value; OnPropertyChanged("MyOperationsCollection"); }
        }

        /// <summary>
        /// Raw expression with placeholders; unlike the display strings it is serialized, so the
        /// text passes can be rerun after loading.
        /// </summary>
        private string resolvedExpression; 

        /// <summary>
        /// Set by the constructor that takes Input objects; AllAppliedOperations.Deserialize skips
        /// operations whose record is internal.
        /// </summary>
        private bool _IsInternal;
        public bool IsInternal
        {
            get { return _IsInternal; }
            set { _IsInternal = value; }
        }

        /// <summary>
        /// Not serialized, and assigning it raises OperationModified with a null value rather than
        /// the new operation.
        /// </summary>
        [NonSerialized]
        private Operation _SerializedForm;
        public Operation SerializedForm
        {
            get{return _SerializedForm;}
            set { _SerializedForm = value; OnOperationModified(null); }
        }

        #region DisplayProperties
        [NonSerialized]
        private string _InputsUnresolvedExpression;
        public string InputsUnresolvedExpression
        {
            get { return _InputsUnresolvedExpression; }
            set { if (_InputsUnresolvedExpression != value) { _InputsUnresolvedExpression = value; OnPropertyChanged("InputsUnresolvedExpression"); } }
        }

        [NonSerialized]
        private string _InputsResolvedExpression;
        public string InputsResolvedExpression
        {
            get { return _InputsResolvedExpression; }
            set { if (_InputsResolvedExpression != value) { _InputsResolvedExpression = value; OnPropertyChanged("InputsResolvedExpression"); } }
        }


        /// <summary>
        /// Not serialized and false by default, so a loaded record stays unusable until
        /// ComputeUsability runs.
        /// </summary>
        [NonSerialized]
        private bool _CanBeUsed = false;
        public bool CanBeUsed
        {
            get { return _CanBeUsed; }
            set { if (_CanBeUsed != value) { _CanBeUsed = value; OnPropertyChanged("CanBeUsed"); } }
        } 
        #endregion

        #region Constructors
        public HistoryOperationViewModel()
        {
        }

        /// <summary>
        /// dependencies needs at least one entry per input in the input manager; each true entry
        /// adds the matching input as the next slot. Example: with [false, true, true], inputs 1
        /// and 2 become slots 0 and 1, so &lt;I0&gt; names input 1. These slots are marked
        /// connected at once.
        /// </summary>
        public HistoryOperationViewModel(string expression, List<Operator> operators, bool[] dependencies)
        {
            resolvedExpression = expression;
            for (int i = 0; i < operators.Count; i++)
                this.MyOperationsCollection.Add(operators[i]);
            for (int i = 0; i < AppResources.MyMainViewModel.MyInputManager.MyInputs.Count; i++)
            {
                if (dependencies[i])
                {
                    int index = this.Inputs.Count;
                    this.Inputs.Add(new HistoryOperationInputMapping());
                    this.Inputs[index].DesignatedInputIdentifier = AppResources.MyMainViewModel.MyInputs[i].MyIdentifier;
                    this.Inputs[index].InputName = AppResources.MyMainViewModel.MyInputs[i].MyName;
                    this.Inputs[index].IsConnected = true;
                }
            }
            // Operations are replaced first because the input pass reads the text that the
            // operation pass leaves in InputsUnresolvedExpression.
            ReplaceOperationsWithTextInResolvedEquation();
            ReplaceInputsWithTextInResolvedEquation();

            CanBeUsed = true;
        }

        /// <summary>
        /// Every given input becomes a slot, in order, and the record is marked internal as soon as
        /// one input is added; with an empty list IsInternal stays false. Slots made here are not
        /// marked connected.
        /// </summary>
        public HistoryOperationViewModel(string expression, List<Operator> operators, List<Input> inputs)
        {
            resolvedExpression = expression;
            for (int i = 0; i < operators.Count; i++)
                this.MyOperationsCollection.Add(operators[i]);
            for (int i = 0; i < inputs.Count; i++)
            {
                int index = this.Inputs.Count;
                this.Inputs.Add(new HistoryOperationInputMapping());
                this.Inputs[index].DesignatedInputIdentifier = inputs[i].MyIdentifier;
                this.Inputs[index].InputName = inputs[i].MyName;
                IsInternal = true;
            }
            ReplaceOperationsWithTextInResolvedEquation();
            ReplaceInputsWithTextInResolvedEquation();

            CanBeUsed = true;
        } 
        #endregion

        /// <summary>
        /// Stops at the first missing input, so later slots keep their previous IsConnected value;
        /// a record with no inputs is always usable.
        /// </summary>
        public bool ComputeUsability(List<InputIdentifier> availableIdentifiers)
        {
            for (int i = 0; i < Inputs.Count; i++)
            {
                if (!Inputs[i].ObserveConnectivity(availableIdentifiers))
                {
                    CanBeUsed = false;
                    return false;
                }
            }
            CanBeUsed = true;
            return true;
        }

        public bool DeSerialize(HistoryOperationViewModel source)
        {
            try
            {
                if (source == null)
                    return false;
                // Entries are appended but read back by the same index, so this expects a fresh
                // instance with empty collections. A failing entry returns false at once and
                // leaves the entries copied so far.
                for (int i = 0; i < source.Inputs.Count; i++)
                {
                    this.Inputs.Add(new HistoryOperationInputMapping());
                    if (!this.Inputs[i].DeSerialize(source.Inputs[i]))
                        return false;
                }

                for (int i = 0; i < source.MyOperationsCollection.Count; i++)
                {
                    this.MyOperationsCollection.Add(new Operator());
                    if (!this.MyOperationsCollection[i].DeSerialize(source.MyOperationsCollection[i]))
                        return false;
                }
                // The text passes rebuild the display strings, which are not serialized, before
                // validation reads them.
                this.resolvedExpression = source.resolvedExpression;
                ReplaceOperationsWithTextInResolvedEquation();
                ReplaceInputsWithTextInResolvedEquation();
                return ComputeValidity();
            }
            catch { return false; }
        }

        /// <summary>
        /// Computes whether the deserialized expression is valid or not.
        /// </summary>
        /// <returns>True if the expression is valid, False otherwise.</returns>
        private bool ComputeValidity()
        {
            List<string> funcList = new List<string>();
            List<string> opList = new List<string>();
            List<string> inputList = new List<string>();

            // Brackets and minus are always allowed, and the operation pass writes INVERT as
            // minus.
            AddIfNotPresent(opList, OpenBracket);
            AddIfNotPresent(opList, CloseBracket);
            AddIfNotPresent(opList, SubtractSymbol);

            for (int i = 0; i < MyOperationsCollection.Count; i++)
            {
                switch (this.MyOperationsCollection[i].MyOperationType)
                {
                    case OperationTypes.Add:
                        AddIfNotPresent(opList, AddSymbol);
                        break;
                    case OperationTypes.Multiply:
                        AddIfNotPresent(opList, MulSymbol);
                        break;
                    case OperationTypes.Divide:
                        AddIfNotPresent(opList, DivSymbol);
                        break;
                    case OperationTypes.Power:
                        AddIfNotPresent(opList, PowerSymbol);
                        break;
                    case OperationTypes.Subtract:
                        AddIfNotPresent(opList, SubtractSymbol);
                        break;
                    case OperationTypes.Abs:
                        AddIfNotPresent(funcList, AbsFunc);
                        break;
                    case OperationTypes.Cos:
                        AddIfNotPresent(funcList, CosFunc);
                        break;
                    case OperationTypes.Cube:
                        AddIfNotPresent(funcList, CubeFunc);
                        break;
                    case OperationTypes.Invert:
                        AddIfNotPresent(funcList, InvertFunc);
                        break;
                    case OperationTypes.Log10:
                        AddIfNotPresent(funcList, Log10Func);
                        break;
                    case OperationTypes.LogE:
                        AddIfNotPresent(funcList, LogEFunc);
                        break;
                    case OperationTypes.Sin:
                        AddIfNotPresent(funcList, SinFunc);
                        break;
                    case OperationTypes.Sqr:
                        AddIfNotPresent(funcList, SqrFunc);
                        break;
                    case OperationTypes.Sqrt:
                        AddIfNotPresent(funcList, SqrtFunc);
                        break;
                    case OperationTypes.Tan:
                        AddIfNotPresent(funcList, TanFunc);
                        break;
                    // Any other operation type makes the record invalid.
                    default:
                        return false;
                }
            }

            // Input names are compared with spaces and tabs removed and in upper case; for example
            // "Input a" becomes "INPUTA".
            for (int i = 0; i < Inputs.Count; i++)
                inputList.Add(Inputs[i].InputName.Replace(" ", string.Empty).Replace("\t", string.Empty).ToUpper());

            // A local copy is passed by ref, so changes the solver makes to the text do not reach
            // InputsResolvedExpression.
            string expr = this.InputsResolvedExpression;
            string answer;
            if (!EquationSolver.EquationSolver.IsValid(ref expr, funcList, opList, inputList, out answer))
                return false;
            // Every input operand must point at an existing slot: with two inputs, an operand
            // value of 2 fails. Operand 2 is checked only when it is present.
            for (int i = 0; i < this.MyOperationsCollection.Count; i++)
            {
                Operator op = this.MyOperationsCollection[i];
                if (op.MyOperand1.MyType == OperandType.Input && op.MyOperand1.MyValue >= this.Inputs.Count)
                    return false;
                if (op.MyOperand2 == null)
                    continue;
                if (op.MyOperand2.MyType == OperandType.Input && op.MyOperand2.MyValue >= this.Inputs.Count)
                    return false;
            }

            return true;
        }

        private void AddIfNotPresent(List<string> collection, string item)
        {
            if (!collection.Contains(item))
                collection.Add(item);
        }

        #region Text Resolution
        public void ReplaceOperationsWithTextInResolvedEquation()
        {
            string searchString;
            string replacementString = resolvedExpression;
            // Placeholder index i selects the i-th permitted function; the closing bracket in the
            // search text keeps <O1> from matching inside <O10>.
            for (int i = 0; i < AppConstants.MyPermittedFuncs.Count; i++)
            {
                searchString = "<O"  + i + ">";
                if (AppConstants.MyPermittedFuncs[i] == InvertFunc)
                    replacementString = replacementString.Replace(searchString, "-");
                else
                    replacementString = replacementString.Replace(searchString, AppConstants.MyPermittedFuncs[i]);
            }
            this.InputsUnresolvedExpression = replacementString;
        }
        public void ReplaceInputsWithTextInResolvedEquation()
        {
            string searchString;
            string replacementString = InputsUnresolvedExpression;
            // Reads InputsUnresolvedExpression, so ReplaceOperationsWithTextInResolvedEquation
            // must run first. Each <Ik> becomes the k-th slot's name as written, without the
            // normalising that ComputeValidity applies.
            for (int i = 0; i < this.Inputs.Count; i++)
            {
                searchString = "<I" + i + ">";
                replacementString = replacementString.Replace(searchString, this.Inputs[i].InputName);
            }
            InputsResolvedExpression = replacementString;
        }
        #endregion

        #region Requesting Changes in Operations
        /// <summary>
        /// The field: target puts NonSerialized on the backing delegate, so subscribers are not
        /// carried into serialized copies.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<SingleObjectEventArgs> OperationModified;
        public void OnOperationModified(Operation operation)
        {
            // Copying the delegate first means a subscriber that leaves between the check and the
            // call cannot cause a call on null.
            EventHandler<SingleObjectEventArgs> handler = OperationModified;
            if (handler != null)
                handler(this, new SingleObjectEventArgs() { Value = operation });
        } 
        #endregion
    }
}
