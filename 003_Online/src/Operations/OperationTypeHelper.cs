/*
 * Pairs an operation type with a display name and a representation string, for lists the UI binds
 * to. Only MyName raises a change notification; setting Type or Representation raises none.
 */
#region Using Directives

using System;
using GeneralItems.Classes;
using GeneralItems.Enums;
#endregion

namespace Online.Operations
{
    public class OperationTypeHelper : BindableBase
    {
        #region Variables

        private OperationTypes _Type;
        private string _MyName;
        private string _Representation;

        #endregion

        #region Public Parameters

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
            set
            {
                _Representation = value;
            }
        }
        #endregion
        #region Constructor
        public OperationTypeHelper(OperationTypes type, string name, string representation)
        {
            MyName = name;
            Representation = representation;
            Type = type;
        }
        /// <summary>
        /// Leaves Type at the enum's default value and Representation null, so only the name is
        /// set.
        /// </summary>
        public OperationTypeHelper(string name)
        {
            MyName = name;
        }
        #endregion
    }
}
