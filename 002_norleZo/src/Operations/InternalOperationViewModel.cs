/*
 * Two view models for operations. InternalOperationViewModel keeps a HistoryOperationViewModel
 * built from a list of inputs and listens to its OperationModified event so that MyOperation
 * follows it. Its IsRequired flag asks the app-wide operation manager to add or remove that
 * operation. MakeHistoryIdentifierThirdPhase has to run before Deserialize, because Deserialize
 * writes through HistoryIdentifier. NewOperationViewModel holds a name and an expression that are
 * validated on every set, a palette of permitted symbols and functions, and an insert command that
 * appends palette entries to the expression.
 */
using GeneralItems.Classes;
using GeneralItems.Classes.Operations;
using GeneralItems.Enums;
using GeneralItems.EventArguments;
using norleZo.ApplicationWide;
using norleZo.Inputs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace norleZo.Operations
{
    [Serializable()]
    public class InternalOperationViewModel : BindableBase
    {
        [NonSerialized()]
        private HistoryOperationViewModel _HistoryIdentifier;
        /// <summary>
        /// The setter moves the OperationModified subscription from the old instance to the new
        /// one, so only the current identifier drives MyOperation. MakeThirdPhaseName replaces the
        /// instance on every rebuild, and without the unsubscribe a replaced one would keep
        /// updating this object.
        /// </summary>
        public HistoryOperationViewModel HistoryIdentifier
        {
            get { return _HistoryIdentifier; }
            set
            {
                if (_HistoryIdentifier != value)
                {
                    if (HistoryIdentifier != null)
                        HistoryIdentifier.OperationModified -= new EventHandler<SingleObjectEventArgs>(HistoryIdentifier_OperationModified);
                    _HistoryIdentifier = value;
                    if (HistoryIdentifier != null)
                        HistoryIdentifier.OperationModified += new EventHandler<SingleObjectEventArgs>(HistoryIdentifier_OperationModified);
                    OnPropertyChanged("HistoryIdentifier");
                }
            }
        }
        
        [NonSerialized()]
        private List<Input>  _MyInputs;
        /// <summary>
        /// The plain setter raises no change notification; MakeHistoryIdentifierThirdPhase is what
        /// assigns it.
        /// </summary>
        public List<Input> MyInputs
        {
            get { return _MyInputs; }
            set {
                _MyInputs = value;
            }
        }

        
        private Operation _MyOperation;
        public Operation MyOperation
        {
            get { return _MyOperation; }
            set { if (_MyOperation != value)
            {
                _MyOperation = value;
                OnPropertyChanged("MyOperation");
            }
            }
        }

        /// <summary>
        /// The constructor sets this to true, and it stays true until the first non-null operation
        /// arrives through OperationModified, which is then renamed. Deserialize clears it early
        /// when the restored operation already has a name.
        /// </summary>
        [field:NonSerialized()]
        private bool wasPreviouslyNull=false; 
        public InternalOperationViewModel()
        {
            wasPreviouslyNull = true;
        }
        private bool _IsRequired;
        /// <summary>
        /// The setter acts only on a real change. Setting it to true asks the manager to add the
        /// operation for HistoryIdentifier. Setting it to false removes MyOperation from the
        /// current set, but only when there is one.
        /// </summary>
        public bool IsRequired
        {
            get { return _IsRequired; }
            set { if(_IsRequired!=value)
            {
                _IsRequired = value;
                if (_IsRequired)
                    AppResources.MyMainViewModel.MyOperationManager.AddInternalOperationAsync(HistoryIdentifier);
                else if(MyOperation!=null)
                AppResources.MyMainViewModel.MyOperationManager.RemoveOperationFromCurrentAsync(MyOperation);
                OnPropertyChanged("IsRequired");
            }
            }
        }

        /// <summary>
        /// A null value clears MyOperation and then IsRequired. Since MyOperation is already null
        /// at that point, no remove call is made. The first non-null value is stored and given the
        /// "3rd Phase" name while the flag is still set.
        /// </summary>
        void HistoryIdentifier_OperationModified(object sender, SingleObjectEventArgs e)
        {
            if (e.Value == null)
                this.MyOperation = null;
            else
            {
                this.MyOperation = (Operation)e.Value;
                if (wasPreviouslyNull)
                {

                    // first change using HOVM.OperationModified property of this class
                    MyOperation.MyName = "3rd Phase";
                    wasPreviouslyNull = false;
                }
            }
            if (MyOperation == null)
                IsRequired = false;
            
        }
      /// <summary>
      /// HistoryIdentifier must already exist; if it is null, the access throws and the catch below
      /// only logs it. IsRequired is copied last, so any add request happens after the restored
      /// operation is in place.
      /// </summary>
      public void Deserialize(InternalOperationViewModel source)
        {
            try
            {
                if (source != null)
                {
                    HistoryIdentifier.SerializedForm = source.MyOperation;
                    if (HistoryIdentifier.SerializedForm != null)
                    {
                        // A restored operation that has a name keeps it, because clearing the flag
                        // stops the first OperationModified from renaming it.
                        if (HistoryIdentifier.SerializedForm.MyName != string.Empty && HistoryIdentifier.SerializedForm.MyName != null)
                            wasPreviouslyNull = false;
                    }
                    IsRequired = source.IsRequired;
                }
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

        /// <summary>
        /// IsRequired is reset first, which removes a previously required operation. Every input's
        /// NameChanged event is hooked so that a rename rebuilds the identifier. Device model and
        /// ID come from the first input, so the list must not be empty.
        /// </summary>
        public void MakeHistoryIdentifierThirdPhase(List<Input> inputs)
        {
            MyInputs = inputs;
            IsRequired = false;
            for (int i = 0; i < MyInputs.Count; i++)
            {
                MyInputs[i].NameChanged += new EventHandler<EventArgs>(InternalOperationViewModel_NameChanged);
            }
            ModelAndName = MyInputs[0].Info.DeviceName;
            DeviceID = MyInputs[0].Info.DeviceID;
            MakeThirdPhaseName();
        }

        void InternalOperationViewModel_NameChanged(object sender, EventArgs e)
        {
            MakeThirdPhaseName();
        }
        /// <summary>
        /// Two operators are built: op1 uses IOperation operand 0 with the String type, and op2
        /// adds Input 0 to IOperation 1. Both write to result index 0. A new
        /// HistoryOperationViewModel is then created and assigned through the setter, so the event
        /// subscription moves to it.
        /// </summary>
        void MakeThirdPhaseName()
        {
            List<Operator> ops = new List<Operator>();

            Operator op1 = new Operator()
            {
                MyOperand1 = new Operand() { MyType = OperandType.IOperation, MyValue = 0 },
                MyOperationType = OperationTypes.String,
                ResultIndex = 0

            };
                Operator op2 = new Operator()
                {
                    MyOperand1 = new Operand() { MyType = OperandType.Input, MyValue = 0 },
                    MyOperand2 = new Operand() { MyType = OperandType.IOperation, MyValue = 1 },
                    MyOperationType = OperationTypes.Addition,
                    ResultIndex = 0
                };
                
                ops.Add(op1);
                ops.Add(op2);
                HistoryIdentifier = new HistoryOperationViewModel("<O3>(<I0>)-<I1>", ops, MyInputs);

        }

        /// <summary>
        /// The value is taken from the first input's DeviceName, and the setter raises a
        /// notification even when the value is unchanged.
        /// </summary>
        [NonSerialized()]
        string _ModelAndName;
        public string ModelAndName
        {
            get { return this._ModelAndName; }
            set
            {
                _ModelAndName = value;
                OnPropertyChanged("ModelAndName");
            }
        }

        /// <summary>
        /// The value is taken from the first input's DeviceID, and the setter notifies on every
        /// set.
        /// </summary>
        [NonSerialized()]
        string _DeviceID;
        public string DeviceID
        {
            get { return this._DeviceID; }
            set
            {
                _DeviceID = value;
                OnPropertyChanged("DeviceID");
            }
        }

    }

    

    [Serializable()]
    public class NewOperationViewModel : BindableBase
    {
        private string _MyName;
        /// <summary>
        /// Each set runs ValidateName, but the returned message is not stored; callers must call it
        /// again to read the result.
        /// </summary>
        public string MyName { get { return _MyName; } set { _MyName = value; ValidateName(); OnPropertyChanged("MyName"); } }

        private string _MyExpression;
        public string MyExpression { get { return _MyExpression; } set { _MyExpression = value; ValidateExpression(); OnPropertyChanged("MyExpression"); } }

        /// <summary>
        /// These are the only non-alphanumeric characters ValidateExpression accepts.
        /// </summary>
        [NonSerialized()]
        private static char[] allowedExpressionSymbols = {'+', '-', '*', '/', '(', ')', '^'   };

        [NonSerialized()]
        private bool _IsOpenOperation;
        [NonSerialized()]
        private bool _IsOpenInput;



        /// <summary>
        /// The defaults go through the setters, so both validators run at construction. Operations
        /// lists the permitted symbols first and the functions after them.
        /// </summary>
        public NewOperationViewModel()
        {
            MyName = "Operation";
            MyExpression = "Channel1 + Channel 2";
            this.Operations = new System.Collections.ObjectModel.ObservableCollection<string>();
            for (int i = 0; i < AppConstants.MyPermittedSymbols.Count; i++)
                this.Operations.Add(AppConstants.MyPermittedSymbols[i]);
            for (int i = 0; i < AppConstants.MyPermittedFuncs.Count; i++)
                this.Operations.Add(AppConstants.MyPermittedFuncs[i]);
            InsertCmd = new DelegateCommandManual<object>(InsertCmd_Execute, InsertCmd_CanExecute);
        }
        /// <summary>
        /// The name is trimmed, uppercased and stripped of spaces and tabs, so " ch 1 " becomes
        /// "CH1". The checks run only while ConnectedChannels is non-null, in this order:
        /// emptiness, uniqueness, then characters. An empty return means valid; an exception is
        /// logged and gives "Illegal Name".
        /// </summary>
        public string ValidateName()
        {
            string n;
            try
            {
                n = this._MyName.Trim().ToUpper().Replace(" ", string.Empty).Replace("\t", string.Empty);

                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels != null)
                {

                    if (n == string.Empty || n == "" || n == null)
                        return "Name can't be empty";

                    if (!SharedOnlineAndViewer.Helpers.ChannelNameVerifier.IsRegisterationPossible(n, null))
                        return "Matching channel names are not allowed";

                    // The first character that is not a letter or digit is reported, so "CH_1"
                    // gives "Use of Illegal Character _".
                    char[] s = n.ToCharArray();
                    for (int i = 0; i < s.Length; i++)
                        if (!System.Char.IsLetterOrDigit(s[i]))
                            return "Use of Illegal Character " + s[i];
                }

                return string.Empty;
            }
            catch (Exception ex)
            {

                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            return "Illegal Name";
        }

        
        /// <summary>
        /// Whitespace is removed and the text uppercased, so the default "Channel1 + Channel 2"
        /// becomes "CHANNEL1+CHANNEL2" and passes. "A%B" returns "Use of Illegal Character %". An
        /// empty return means valid.
        /// </summary>
        public string ValidateExpression()
        {
            string e;
            try
            {
                e = this._MyExpression.Replace(" ", string.Empty).Replace("\t", string.Empty).ToUpper();
                if (e == string.Empty || e == "" || e == null)
                    return "Expression can't be empty";
                char[] s = e.ToCharArray();
                for (int i = 0; i < s.Length; i++)
                {
                    if (!System.Char.IsLetterOrDigit(s[i]))
                    {
                        if (!allowedExpressionSymbols.Contains(s[i]))
                            return "Use of Illegal Character " + s[i];
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {

                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }

            return "Illegal Expression";
        }

        
        #region Properties
        [NonSerialized()]
        private System.Collections.ObjectModel.ObservableCollection<norleZo.Inputs.Input> _Inputs;
        /// <summary>
        /// The getter returns the main view model's collection directly, not the _Inputs field.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<norleZo.Inputs.Input> Inputs
        {
            get { return AppResources.MyMainViewModel.MyInputs; }
        }

        [NonSerialized()]
        private System.Collections.ObjectModel.ObservableCollection<string> _Operations;

        public System.Collections.ObjectModel.ObservableCollection<string> Operations
        {
            get { return _Operations; }
            set { _Operations = value; OnPropertyChanged("Operations"); }
        }

        /// <summary>
        /// Both flags notify on every set, and InsertCmd_Execute resets them to false after an
        /// insert.
        /// </summary>
        public bool IsOpenOperation { get { return _IsOpenOperation; } set { _IsOpenOperation = value; OnPropertyChanged("IsOpenOperation"); } }
        public bool IsOpenInput { get { return _IsOpenInput; } set { _IsOpenInput = value; OnPropertyChanged("IsOpenInput"); } }

        #region Commands

        [NonSerialized()]
        private DelegateCommandManual<object> _InsertCmd;

        public DelegateCommandManual<object> InsertCmd
        {
            get { return _InsertCmd; }
            set { _InsertCmd = value; }
        }
        /// <summary>
        /// The text is appended with no separator, so "A+" followed by "B" gives "A+B". It goes
        /// through the setter, so validation and notification run. Parameters that are not strings
        /// are ignored.
        /// </summary>
        void InsertCmd_Execute(object obj)
        {
            if (obj is string)
            {

                MyExpression += (string)obj;
                IsOpenInput = false;
                IsOpenOperation = false;
            }
        }
        /// <summary>
        /// The command is always executable.
        /// </summary>
        bool InsertCmd_CanExecute(object obj)
        {
            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Only non-null, non-empty values are copied, so empty saved fields keep the constructor
        /// defaults. Assigning through the setters re-runs validation.
        /// </summary>
        public void DeSerialize(NewOperationViewModel source)
        {
            try
            {
                if (source != null)
                {
                    if (!string.IsNullOrEmpty(source.MyName))
                        this.MyName = source.MyName;
                    if (!string.IsNullOrEmpty(source.MyExpression))
                        this.MyExpression = source.MyExpression;
                }



            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(this.GetType().Name, MethodBase.GetCurrentMethod().Name, ex);
            }
        }

    }
}
