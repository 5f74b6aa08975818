/*
 * Bindable pairing of an operation type, a display name and a representation string. Only MyName
 * raises a change notification, so bound views refresh when the name changes but not when Type or
 * Representation is set after binding.
 */
using GeneralItems.Classes;
using GeneralItems.Enums;

namespace norleZo.Operations
{
    public class OperationTypeHelper : BindableBase
    {
        #region Fields

        private OperationTypes _Type;
        private string _MyName;
        private string _Representation;

        #endregion

        #region Properties

        public OperationTypes Type
        {
            get { return _Type; }
            set
            {
                _Type = value;

            }
        }
        public string MyName
        {
            get { return _MyName; }
            set
            {
                _MyName = value;
                OnPropertyChanged("MyName");
            }
        }
        public string Representation
        {
            get { return _Representation; }
            set { _Representation = value; }
        }

        #endregion
        #region Methods
        /// <summary>
        /// Sets MyName first, so the one change notification fires before Representation and Type
        /// are filled in.
        /// </summary>
        public OperationTypeHelper(OperationTypes type, string name, string representation)
        {
            MyName = name;
            Representation = representation;
            Type = type;
        }

        /// <summary>
        /// Leaves Type at the enum's default value and Representation null, so it suits entries
        /// identified only by their name.
        /// </summary>
        public OperationTypeHelper(string name)
        {
            MyName = name;
        }

        #endregion


    }
}
