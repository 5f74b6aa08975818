/*
 * Holds one stored math operation for reuse: an encoded expression in which <On> marks the n-th
 * permitted function and <In> the n-th input mapping, the operator list that computes it, and the
 * inputs it depends on. Construction and DeSerialize turn the encoded expression into display text
 * in two steps, functions first, then input names. DeSerialize also checks that the result parses
 * using only the functions and operators the operator list contains. ComputeUsability later
 * decides, from the inputs currently available, whether the operation can be applied.
 */
#region Using Directives
using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.EventArguments;
using Online.ApplicationWide;
using Online.Inputs;
using SharedOnlineAndViewer.Helpers;
using System;
using System.Collections.Generic;
#endregion

namespace Online.Operations
{
    [Serializable]
    public class HistoryOperationViewModel : BindableBase
    {
        /// <summary>
        /// InvertFunc is compared against the entries of AppConstants.MyPermittedFuncs when
        /// rebuilding text. The others are the tokens handed to the equation validator.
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

        /// <summary>
        /// Encoded expression with &lt;On&gt; and &lt;In&gt; placeholders. Unlike the text forms
        /// below it is not marked NonSerialized, so it is what persists and what DeSerialize copies
        /// to rebuild them.
        /// </summary>
        private string resolvedExpression;

        private System.Collections.ObjectModel.ObservableCollection<HistoryOperationInputMapping> _Inputs = new System.Collections.ObjectModel.ObservableCollection<HistoryOperationInputMapping>();
        public System.Collections.ObjectModel.ObservableCollection<HistoryOperationInputMapping> Inputs
        {
            get { return _Inputs; }
            set
            {
                if (_Inputs != value)
                {
                    _Inputs = value;
                    OnPropertyChanged("Inputs");
                }
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Operator> _MyOperationsCollection = new System.Collections.ObjectModel.ObservableCollection<Operator>();
        public System.Collections.ObjectModel.ObservableCollection<Operator> MyOperationsCollection
        {
            get { return _MyOperationsCollection; }
            set
            {
                _MyOperationsCollection = value;
                OnPropertyChanged("MyOperationsCollection");
            }
        }

        private bool _IsInternal;

        /// <summary>
        /// Set only by the constructor that takes an explicit input collection, and there only when
        /// that collection is non-empty.
        /// </summary>
        public bool IsInternal
        {
            get { return _IsInternal; }
            set { _IsInternal = value; }
        }

        public HistoryOperationViewModel() { }

        /// <summary>
        /// Dependencies is read in parallel with the application's MyInputs and must be at least as
        /// long. Only flagged inputs get a mapping, so &lt;In&gt; in the expression means the n-th
        /// flagged input: with flags false, true, true, input 1 becomes mapping 0 and input 2
        /// becomes mapping 1.
        /// </summary>
        public HistoryOperationViewModel(string expression, List<Operator> operators, bool[] dependencies)
        {
            resolvedExpression = expression;

            for (int i = 0; i < operators.Count; i++) MyOperationsCollection.Add(operators[i]);

            for (int i = 0; i < AppResources.MyMainViewModel.MyInputs.Count; i++)
                if (dependencies[i])
                {
                    int newIndex = Inputs.Count;
                    Inputs.Add(new HistoryOperationInputMapping());
                    Inputs[newIndex].DesignatedInputIdentifier = AppResources.MyMainViewModel.MyInputs[i].MyIdentifier;
                    Inputs[newIndex].InputName = AppResources.MyMainViewModel.MyInputs[i].MyName;
                    Inputs[newIndex].IsConnected = true;
                }

            ReplaceOperationsWithTextInResolvedEquation();
            ReplaceInputsWithTextInResolvedEquation();

            CanBeUsed = true;
        }

        /// <summary>
        /// Takes every given input in order with no dependency filter, so &lt;In&gt; maps to
        /// inputs[n]. Unlike the other constructor, it does not set IsConnected on the mappings.
        /// </summary>
        public HistoryOperationViewModel(string expression, List<Operator> operators, System.Collections.ObjectModel.ObservableCollection<Input> inputs)
        {
            resolvedExpression = expression;

            for (int i = 0; i < operators.Count; i++) MyOperationsCollection.Add(operators[i]);

            for (int i = 0; i < inputs.Count; i++)
            {
                int newIndex = Inputs.Count;
                Inputs.Add(new HistoryOperationInputMapping());
                Inputs[newIndex].DesignatedInputIdentifier = inputs[i].MyIdentifier;
                Inputs[newIndex].InputName = inputs[i].MyName;
                IsInternal = true;
            }

            ReplaceOperationsWithTextInResolvedEquation();
            ReplaceInputsWithTextInResolvedEquation();

            CanBeUsed = true;
        }

        /// <summary>
        /// Fails at the first mapping whose input is not among availableIdentifiers; an operation
        /// with no inputs is always usable. CanBeUsed is updated either way so bindings follow.
        /// </summary>
        public bool ComputeUsability(List<InputIdentifier> availableIdentifiers)
        {
            for (int i = 0; i < Inputs.Count; i++)
                if (!Inputs[i].ObserveConnectivity(availableIdentifiers))
                {
                    CanBeUsed = false; return false;
                }
            CanBeUsed = true;
            return true;
        }

        /// <summary>
        /// Fills this instance from a stored copy, writing Inputs[i] and MyOperationsCollection[i]
        /// by position, which lines up only when both collections start empty, as after the
        /// parameterless constructor. Returns false on a null source, on any item that fails to
        /// copy, on an invalid result or on any exception, and in those cases the collections may
        /// be left partly filled. CanBeUsed is not set here; ComputeUsability does that.
        /// </summary>
        public bool DeSerialize(HistoryOperationViewModel source)
        {
            try
            {
                if (source == null) return false;

                for (int i = 0; i < source.Inputs.Count; i++)
                {
                    Inputs.Add(new HistoryOperationInputMapping());
                    if (!Inputs[i].DeSerialize(source.Inputs[i])) return false;
                }


                for (int i = 0; i < source.MyOperationsCollection.Count; i++)
                {
                    MyOperationsCollection.Add(new Operator());
                    if (!MyOperationsCollection[i].DeSerialize(source.MyOperationsCollection[i])) return false;
                }



                // The text forms are NonSerialized, so they are rebuilt from the encoded
                // expression, functions before inputs because the input step reads the function
                // step's output.
                resolvedExpression = source.resolvedExpression;
                ReplaceOperationsWithTextInResolvedEquation();
                ReplaceInputsWithTextInResolvedEquation();

                return ComputeValidity();

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds the allowed vocabulary from the operators actually present, so text using a
        /// function or operator the list lacks is rejected. Brackets and minus are always allowed,
        /// minus also because INVERT appears as '-' in the text. An operation type outside the
        /// switch fails outright.
        /// </summary>
        private bool ComputeValidity()
        {
            List<string> funcCollection = new List<string>(), operatorCollection = new List<string>(), inputCollection = new List<string>();

            AddIfNotPresent(operatorCollection, OpenBracket);
            AddIfNotPresent(operatorCollection, CloseBracket);
            AddIfNotPresent(operatorCollection, SubtractSymbol);

            for (int i = 0; i < MyOperationsCollection.Count; i++)
            {
                switch (MyOperationsCollection[i].MyOperationType)
                {
                    case OperationTypes.Addition:
                        AddIfNotPresent(operatorCollection, AddSymbol); break;
                    case OperationTypes.Multiplication:
                        AddIfNotPresent(operatorCollection, MulSymbol); break;
                    case OperationTypes.Division:
                        AddIfNotPresent(operatorCollection, DivSymbol); break;
                    case OperationTypes.Exponent:
                        AddIfNotPresent(operatorCollection, PowerSymbol); break;
                    case OperationTypes.Subtraction:
                        AddIfNotPresent(operatorCollection, SubtractSymbol); break;
                    case OperationTypes.ABS:
                        AddIfNotPresent(funcCollection, AbsFunc); break;
                    case OperationTypes.COS:
                        AddIfNotPresent(funcCollection, CosFunc); break;
                    case OperationTypes.Cube:
                        AddIfNotPresent(funcCollection, CubeFunc); break;
                    case OperationTypes.Invert:
                        AddIfNotPresent(funcCollection, InvertFunc); break;
                    case OperationTypes.Log10:
                        AddIfNotPresent(funcCollection, Log10Func); break;
                    case OperationTypes.LogE:
                        AddIfNotPresent(funcCollection, LogEFunc); break;
                    case OperationTypes.SIN:
                        AddIfNotPresent(funcCollection, SinFunc); break;
                    case OperationTypes.Square:
                        AddIfNotPresent(funcCollection, SqrFunc); break;
                    case OperationTypes.SquareRoot:
                        AddIfNotPresent(funcCollection, SqrtFunc); break;
                    case OperationTypes.TAN:
                        AddIfNotPresent(funcCollection, TanFunc); break;
                    default: return false;
                }
            }

            // Input names are compared without spaces or tabs and in upper case, so 'Temp a'
            // becomes 'TEMPA'.
            for (int i = 0; i < Inputs.Count; i++)
                inputCollection.Add(Inputs[i].InputName.Replace(" ", string.Empty).Replace("\t", string.Empty).ToUpper());

            string ErrorMessage = null;
            string InputsResolvedExpression = this.InputsResolvedExpression;
            // The validator gets a local copy by ref, so whatever it does to the string leaves the
            // stored property unchanged.
            if (!EquationSolver.EquationSolver.IsValid(ref InputsResolvedExpression, funcCollection, operatorCollection, inputCollection, out ErrorMessage)) return false;

            // A terminal operand's value indexes Inputs, so it must be below Inputs.Count; a
            // missing second operand is accepted.
            for (int i = 0; i < MyOperationsCollection.Count; i++)
            {
                Operator currentOperator = MyOperationsCollection[i];

                if (currentOperator.MyOperand1.MyType == OperandType.Terminal && currentOperator.MyOperand1.MyValue >= Inputs.Count)
                    return false;

                if (currentOperator.MyOperand2 == null) continue;

                if (currentOperator.MyOperand2.MyType == OperandType.Terminal && currentOperator.MyOperand2.MyValue >= Inputs.Count)
                    return false;
            }
            return true;
        }

        private void AddIfNotPresent(List<string> collection, string item)
        {
            if (!collection.Contains(item)) collection.Add(item);
        }

        /// <summary>
        /// Reads the encoded resolvedExpression and writes InputsUnresolvedExpression with each
        /// &lt;On&gt; replaced by the n-th permitted function name, INVERT shown as '-'. For
        /// example, '&lt;O3&gt;(&lt;I0&gt;)' with entry 3 'SIN' gives 'SIN(&lt;I0&gt;)'. The
        /// closing '&gt;' keeps '&lt;O1&gt;' from matching inside '&lt;O12&gt;'.
        /// </summary>
        public void ReplaceOperationsWithTextInResolvedEquation()
        {
            string TempReplacementHolder;
            string InputsUnresolvedExpression = resolvedExpression;
            for (int i = 0; i < AppConstants.MyPermittedFuncs.Count; i++)
            {
                TempReplacementHolder = "<O" + i + ">";
                if (AppConstants.MyPermittedFuncs[i] == InvertFunc)
                    InputsUnresolvedExpression = InputsUnresolvedExpression.Replace(TempReplacementHolder, "-");
                else
                    InputsUnresolvedExpression = InputsUnresolvedExpression.Replace(TempReplacementHolder, AppConstants.MyPermittedFuncs[i]);
            }

            this.InputsUnresolvedExpression = InputsUnresolvedExpression;
        }

        /// <summary>
        /// Must run after ReplaceOperationsWithTextInResolvedEquation, because it reads that
        /// method's output. Each &lt;In&gt; becomes Inputs[n].InputName as written, so
        /// 'SIN(&lt;I0&gt;)' with the name 'Temp A' gives 'SIN(Temp A)'; a placeholder with no
        /// matching mapping stays in the text.
        /// </summary>
        public void ReplaceInputsWithTextInResolvedEquation()
        {
            string s;
            string InputsResolvedExpression = this.InputsUnresolvedExpression;
            for (int i = 0; i < Inputs.Count; i++)
            {
                s = "<I" + i + ">";
                InputsResolvedExpression = InputsResolvedExpression.Replace(s, Inputs[i].InputName);
            }
            this.InputsResolvedExpression = InputsResolvedExpression;
        }

        [NonSerialized]
        private Operation _SerializedForm;
        /// <summary>
        /// Setting it raises OperationModified with a null Value, so handlers learn only that a
        /// change happened and must read the new form from this property.
        /// </summary>
        public Operation SerializedForm
        {
            get { return _SerializedForm; }
            set
            {
                _SerializedForm = value;
                OnOperationModified(null);
            }
        }

        public event EventHandler<SingleObjectEventArgs> OperationModified;

        /// <summary>
        /// Copies the delegate first, so a handler removed on another thread between the null check
        /// and the call cannot cause a null reference.
        /// </summary>
        public void OnOperationModified(Operation operation)
        {
            EventHandler<SingleObjectEventArgs> handler = OperationModified;
            if (handler != null) handler(this, new SingleObjectEventArgs() { Value = operation });
        }

        [NonSerialized]
        private string _InputsUnresolvedExpression;
        public string InputsUnresolvedExpression
        {
            get { return _InputsUnresolvedExpression; }
            set
            {
                if (_InputsUnresolvedExpression != value)
                {
                    _InputsUnresolvedExpression = value;
                    OnPropertyChanged("InputsUnresolvedExpression");
                }
            }
        }

        [NonSerialized]
        private string _InputsResolvedExpression;
        public string InputsResolvedExpression
        {
            get { return _InputsResolvedExpression; }
            set
            {
                if (_InputsResolvedExpression != value)
                {
                    _InputsResolvedExpression = value;
                    OnPropertyChanged("InputsResolvedExpression");
                }
            }
        }

        /// <summary>
        /// Not persisted, so a deserialized operation starts unusable until ComputeUsability runs.
        /// </summary>
        [NonSerialized]
        private bool _CanBeUsed = false;
        public bool CanBeUsed
        {
            get { return _CanBeUsed; }
            set
            {
                if (_CanBeUsed != value)
                {
                    _CanBeUsed = value;
                    OnPropertyChanged("CanBeUsed");
                }
            }
        }
    }
}
