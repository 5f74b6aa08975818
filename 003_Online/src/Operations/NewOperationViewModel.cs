/*
 * Backs a form for defining a new operation by name and arithmetic expression. Setting MyName or
 * MyExpression runs its validator, which returns an error message or an empty string. The
 * constructor seeds default values and fills Operations with the permitted symbols followed by the
 * permitted functions. InsertCmd appends the chosen string to the expression and closes both
 * pickers. Only MyName and MyExpression are serialized, and DeSerialize copies them from a saved
 * instance.
 */
using GeneralItems.Classes;
using Online.ApplicationWide;
using Online.Inputs;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Online.Operations
{
    [Serializable]
    public class NewOperationViewModel : BindableBase
    {
        /// <summary>
        /// Characters other than letters and digits that an expression may contain; spaces and tabs
        /// are removed before this check.
        /// </summary>
        [NonSerialized] static char[] allowedExpressionSymbols = new char[] { '+', '-', '*', '/', '(', ')', '^', '.' };

        string _MyName;
        public string MyName
        {
            set
            {
                // Stored before validating because the validator reads the field, not the incoming
                // value.
                _MyName = value;
                ValidateName();
                OnPropertyChanged("MyName");
            }
            get { return _MyName; }
        }

        string _MyExpression;
        public string MyExpression
        {
            set
            {
                _MyExpression = value;
                ValidateExpression();
                OnPropertyChanged("MyExpression");
            }
            get { return _MyExpression; }
        }
        [NonSerialized] ObservableCollection<Input> _Inputs;
        public ObservableCollection<Input> Inputs
        {
            // Reads the main view model's collection on each access, so inputs added there appear
            // here without copying.
            get { return AppResources.MyMainViewModel.MyInputs; }
        }
        [NonSerialized] ObservableCollection<string> _Operations;
        public ObservableCollection<string> Operations
        {
            set
            {
                _Operations = value;
                OnPropertyChanged("Operations");
            }
            get { return _Operations; }
        }

        [NonSerialized] bool _IsOpenOperation;
        public bool IsOpenOperation
        {
            get { return _IsOpenOperation; }
            set 
            { 
                _IsOpenOperation = value;
                OnPropertyChanged("IsOpenOperation");
            }
        }

        [NonSerialized] bool _IsOpenInput;
        public bool IsOpenInput
        {
            get { return _IsOpenInput; }
            set 
            { 
                _IsOpenInput = value;
                OnPropertyChanged("IsOpenInput");
            }
        }

        public NewOperationViewModel()
        {
            // Defaults go through the setters, so validation, and through it
            // AppResources.MyMainViewModel, runs during construction.
            MyName = "Operation";
            MyExpression = "Channel1 + Channel 2";

            Operations = new ObservableCollection<string>();
            // Symbols are added before functions, which fixes their order in the list.
            for (int i = 0; i < AppConstants.MyPermittedSymbols.Count; i++)
                Operations.Add(AppConstants.MyPermittedSymbols[i]);
            for (int i = 0; i < AppConstants.MyPermittedFuncs.Count; i++)
                Operations.Add(AppConstants.MyPermittedFuncs[i]);

            InsertCmd = new DelegateCommandManual<object>(InsertCmd_Execute, InsertCmd_CanExecute);        
        }

        public string ValidateName()
        {
            try
            {
                // Trimming and upper-casing make the checks case-insensitive; a null name throws
                // here and the method returns "Illegal Name".
                string str = _MyName.Trim().ToUpper();

                // When ConnectedChannels is null none of the checks run and any name passes with
                // an empty string.
                if (AppResources.MyMainViewModel.MyChannelManager.ConnectedChannels != null)
                {

                    if (str == string.Empty || str == "" || str == null) return "Name can't be empty";

                    if (!SharedOnlineAndViewer.Helpers.ChannelNameVerifier.IsRegisterationPossible(str, null))
                        return "Matching channel names are not allowed";

                    char[] chars = str.ToCharArray();

                    // For example "OP_1" stops at '_' and returns "Use of Illegal Character _".
                    for (int i = 0; i < chars.Length; i++)
                    {
                        if (!char.IsLetterOrDigit(chars[i]))
                            return "Use of Illegal Character " + chars[i];
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            return "Illegal Name";
        }

        public string ValidateExpression()
        {
            try
            {
                // Whitespace is removed first, so the default "Channel1 + Channel 2" becomes
                // "CHANNEL1+CHANNEL2" and passes.
                string str = _MyExpression.Replace(" ", string.Empty).Replace("\t", string.Empty).ToUpper();

                if (str == string.Empty || str == "" || str == null) return "Expression can't be empty";

                char[] chars = str.ToCharArray();

                for (int i = 0; i < chars.Length; i++)
                {
                    // Letters and digits are accepted without looking at the symbol list;
                    // char.IsLetterOrDigit also accepts non-ASCII letters.
                    if (!char.IsLetterOrDigit(chars[i]))
                    {
                        // For example "A%B" returns "Use of Illegal Character %".
                        if (!allowedExpressionSymbols.Contains(chars[i]))
                            return "Use of Illegal Character " + chars[i];
                    }
                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
            // Reached only after an exception, such as a null expression.
            return "Illegal Expression";
        }

        public void DeSerialize(NewOperationViewModel source)
        {
            try
            {
                if (source != null)
                {
                    // Null or empty saved values leave the current values, such as the constructor
                    // defaults, in place.
                    if (!string.IsNullOrEmpty(source.MyName)) MyName = source.MyName;
                    if (!string.IsNullOrEmpty(source.MyExpression)) MyExpression = source.MyExpression;
                }
            }
            catch (Exception ex)
            {
                GeneralItems.Classes.ErrorFileStream.Write(GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, ex);
            }
        }
        [NonSerialized]
        DelegateCommandManual<object> _InsertCmd;
        public DelegateCommandManual<object> InsertCmd
        {
            get { return _InsertCmd; }
            set { _InsertCmd = value; }
        }

        void InsertCmd_Execute(object obj)
        {
            // Non-string parameters are ignored and leave the pickers open.
            if (obj is string)
            {
                // Appended with no separator, so spacing is left to the inserted text.
                MyExpression += (string)obj;
                IsOpenInput = false;
                IsOpenOperation = false;
            }
        }

        /// <summary>
        /// Always true, so the command is never disabled.
        /// </summary>
        bool InsertCmd_CanExecute(object obj)
        {
            return true;
        }
    }
}
