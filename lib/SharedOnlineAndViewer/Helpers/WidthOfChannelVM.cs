using System;
using System.Collections.Generic;
using GeneralItems.Classes;
using Ixvotix.PlotLab;

namespace SharedOnlineAndViewer.Helpers
{
    /// <summary>
    /// The line width of every trace. The plotting controls register here once; a new width, and
    /// every new trace, is given to all channels of all of them.
    /// </summary>
    [Serializable]
    public class WidthOfChannelVM : BindableBase
    {
        private int _MyWidth = 1;

        [NonSerialized]
        private List<Scope> myScopes = new List<Scope>();

        public int MyWidth
        {
            get { return _MyWidth; }
            set
            {
                _MyWidth = value < 1 ? 1 : value;
                OnPropertyChanged("MyWidth");
                ChangeWidthRunInBack();
            }
        }

        public void RegisterScope(Scope scope)
        {
            lock (myScopes)
            {
                if (!myScopes.Contains(scope))
                    myScopes.Add(scope);
            }
        }

        /// <summary>
        /// Gives the width to the channels of every registered control.
        /// </summary>
        public void ChangeWidthRunInBack()
        {
            lock (myScopes)
            {
                for (int i = 0; i < myScopes.Count; i++)
                    for (int j = 0; j < myScopes[i].Channels.Count; j++)
                        myScopes[i].Channels[j].Width = _MyWidth;
            }
        }

        public void DeSerialize(WidthOfChannelVM source)
        {
            MyWidth = source == null ? 1 : source.MyWidth;
        }
    }
}
