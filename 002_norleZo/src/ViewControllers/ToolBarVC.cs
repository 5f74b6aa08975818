/*
 * Sizes eleven toolbar buttons to the width of a host element, shrinking the lower-priority
 * buttons to a narrow, text-less form first. MakeNewInstance builds the single shared instance,
 * and it sets the static button widths before any button exists. The private constructor then
 * fills a flat priority list and four priority groups. Assigning Container subscribes to that
 * element's SizeChanged event. Each resize runs ReComputeSize, which picks how many groups to
 * compact from the container's ActualWidth and calls Compact or Massive on every button. Each
 * button raises change notifications, so bound views resize and show or hide their text.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;

namespace norleZo.ViewControllers
{
    public class ToolBarVC : GeneralItems.Classes.BindableBase
    {
        private const double extraWidth = 100.0;
        /// <summary>
        /// Full and compact button widths. MakeNewInstance copies them into the static fields that
        /// every ToolBarVCBtn shares.
        /// </summary>
        private const double btnOnWidth = 120.0;
        private const double btnOffWidth = 30.0;
        private const double widthCompensation = 90.0;
        /// <summary>
        /// Equals the number of buttons AddBtns puts in btns, so when FitSize returns it, every
        /// button is compacted.
        /// </summary>
        private const int numberOfControls = 11;

        /// <summary>
        /// Descending thresholds, 90 apart, used by FitSize. The first threshold that the
        /// container's ActualWidth reaches gives how many buttons, counted from the front of btns,
        /// are compacted. A width of 1420 or more compacts none; a width of 1000 first reaches
        /// width5 (970), so five buttons are compacted.
        /// </summary>
        private const double width0 = 1420.0;
        private const double width1 = 1330.0;
        private const double width2 = 1240.0;
        private const double width3 = 1150.0;
        private const double width4 = 1060.0;
        private const double width5 = 970.0;
        private const double width6 = 880.0;
        private const double width7 = 790.0;
        private const double width8 = 700.0;
        private const double width9 = 610.0;
        private const double width10 = 520.0;

        private const double groupBoxOffset = 100;
        /// <summary>
        /// Thresholds for FitSizeGroup, which tests width0 (1420) first and then falls through
        /// these. At a width of 800, 960 is too wide but 620 fits, so the first two groups are
        /// compacted.
        /// </summary>
        private const double group1 = 960;
        private const double group2 = 620;
        private const double group3 = 160;

        /// <summary>
        /// Stays null until MakeNewInstance runs; each call replaces it with a fresh instance.
        /// </summary>
        private static ToolBarVC _Instance;
        private FrameworkElement _Container;

        public static ToolBarVC Instance
        {
            get
            {
                return _Instance;
            }
        }

        /// <summary>
        /// Both static widths are set before new ToolBarVC() because each ToolBarVCBtn copies
        /// onWidth into its Width when it is constructed, and the eleven button fields are
        /// constructed along with the ToolBarVC. Swapping the order would leave the buttons at
        /// width 0 until the first Compact or Massive call.
        /// </summary>
        public static void MakeNewInstance()
        {
            ToolBarVCBtn.onWidth = btnOnWidth;
            ToolBarVCBtn.offWidth = btnOffWidth;
            _Instance = new ToolBarVC();
        }

        public FrameworkElement Container
        {
            get
            {
                return _Container;
            }
            set
            {
                // The old container is unhooked before the new one is hooked, so only the current
                // container drives resizing, and assigning the same element again changes nothing.
                // Assigning a container does not resize the buttons by itself; that waits for the
                // container's next SizeChanged.
                if (_Container != value)
                {
                    if (_Container != null)
                        _Container.SizeChanged -= Container_SizeChanged;
                    _Container = value;
                    if (_Container != null)
                        Container.SizeChanged += Container_SizeChanged;
                }
            }
        }

        /// <summary>
        /// Height used for binding. This setter and the ImageHeight setter notify on every
        /// assignment, even when the value is unchanged.
        /// </summary>
        private double _BtnHeight = 30.0;
        public double BtnHeight
        {
            get
            {
                return _BtnHeight;
            }
            set
            {
                _BtnHeight = value;
                OnPropertyChanged("BtnHeight");
            }
        }

        private double _ImageHeight = 15.0;
        public double ImageHeight
        {
            get
            {
                return _ImageHeight;
            }
            set
            {
                _ImageHeight = value;
                OnPropertyChanged("ImageHeight");
            }
        }
        
        
        /// <summary>
        /// for example, image will be the lowest button in priority, it will be first to shrink and the last to expand.
        /// </summary>
        List<ToolBarVCBtn> btns = new List<ToolBarVCBtn>();

        /// <summary>
        /// Four priority groups built by AddBtnsGroup. FitSizeGroup compacts whole groups from
        /// index 0 upward, and each of the eleven buttons belongs to exactly one group.
        /// </summary>
        List<List<ToolBarVCBtn>> btnGroups = new List<List<ToolBarVCBtn>>();

        /// <summary>
        /// AddBtns and AddBtnsGroup must run before ReComputeSize, which reads the groups. At this
        /// point Container is still null, so ReComputeSize does nothing and every button keeps its
        /// full width.
        /// </summary>
        private ToolBarVC()
        {
            AddBtns();
            AddBtnsGroup();
            ReComputeSize();
            
            
        }

        /// <summary>
        /// This order is the shrink order for FitSize: ConfigureBtns compacts entries starting at
        /// index 0, so CopyBtn goes first and RemoveOffsetBtn last. The list keeps the instances
        /// present now; assigning a new button through a property later does not update it.
        /// </summary>
        private void AddBtns()
        {
            btns.Add(CopyBtn);
            btns.Add(SaveBtn);
            btns.Add(PrintBtn);
            btns.Add(LogBtn);
            btns.Add(PlayBtn);
            btns.Add(Phase3Btn);
            btns.Add(ViewerBtn);
            btns.Add(MeasurementsBtn);
            btns.Add(OperationsBtn);
            btns.Add(AutosetBtn);
            btns.Add(RemoveOffsetBtn);
        }

        private void FitSize()
        {
            // The nested comparison returns the index of the first threshold the width reaches, or
            // numberOfControls when the width is below width10 (520).
            int addIndex = width0 <= Container.ActualWidth
                              ? 0
                              : width1 <= Container.ActualWidth
                                  ? 1
                                  : width2 <= Container.ActualWidth
                                      ? 2
                                      : width3 <= Container.ActualWidth
                                          ? 3
                                          : width4 <= Container.ActualWidth
                                              ? 4
                                              : width5 <= Container.ActualWidth
                                                  ? 5
                                                  : width6 <= Container.ActualWidth
                                                      ? 6
                                                      : width7 <= Container.ActualWidth
                                                          ? 7
                                                          : width8 <= Container.ActualWidth
                                                              ? 8
                                                              : width9 <= Container.ActualWidth
                                                                  ? 9
                                                                  : width10 <= Container.ActualWidth ? 10 : numberOfControls;
            ConfigureBtns(addIndex);
        }

        /// <summary>
        /// Buttons before offIndex are compacted and the rest are expanded, so every call sets all
        /// buttons. An offIndex of 0 expands all of them, and btns.Count compacts all of them.
        /// </summary>
        private void ConfigureBtns(int offIndex)
        {
            for (int i = 0; i < offIndex; i++)
                btns[i].Compact();
            for (int i = offIndex; i < btns.Count; i++)
                btns[i].Massive();
        }

        /// <summary>
        /// Group order is the shrink order for FitSizeGroup. Order inside a group has no effect,
        /// because a group is always changed as a whole. These lists reference the same button
        /// instances as btns.
        /// </summary>
        private void AddBtnsGroup()
        {
            //first Group.
            btnGroups.Add(new List<ToolBarVCBtn>());
            btnGroups[0].Add(CopyBtn);
            btnGroups[0].Add(SaveBtn);
            btnGroups[0].Add(PrintBtn);


            //second Group.
            btnGroups.Add(new List<ToolBarVCBtn>());
            btnGroups[1].Add(PlayBtn);
            btnGroups[1].Add(LogBtn);

            //third Group.
            btnGroups.Add(new List<ToolBarVCBtn>());
            btnGroups[2].Add(MeasurementsBtn);
            btnGroups[2].Add(OperationsBtn);
            btnGroups[2].Add(Phase3Btn);

            //fourth group.
            btnGroups.Add(new List<ToolBarVCBtn>());
            btnGroups[3].Add(RemoveOffsetBtn);
            btnGroups[3].Add(AutosetBtn);
            btnGroups[3].Add(ViewerBtn);

        }

        private void FitSizeGroup()
        {
            // Yields 0 at 1420 or more, 1 from 960, 2 from 620, 3 from 160, and otherwise 4, which
            // equals btnGroups.Count and compacts all four groups. For example, a width of 300
            // gives 3, so only RemoveOffsetBtn, AutosetBtn and ViewerBtn keep their text.
            int addIndex = width0 <= Container.ActualWidth
                ? 0
                : group1 <= Container.ActualWidth
                    ? 1
                    : group2 <= Container.ActualWidth
                        ? 2
                        : group3 <= Container.ActualWidth
                            ? 3
                            : 4;
            
            ConfigureBtnsGroup(addIndex);
        }

        private void ConfigureBtnsGroup(int offIndex)
        {
            // Groups before offIndex are compacted and the others expanded, so a resize that
            // widens the container restores buttons that were compacted earlier.
            for (int i = 0; i < offIndex; i++)
            {
                for (int j = 0; j < btnGroups[i].Count; j++)
                    btnGroups[i][j].Compact();
            }

            for (int i = offIndex; i < btnGroups.Count; i++)
            {
                for (int j = 0; j < btnGroups[i].Count; j++)
                    btnGroups[i][j].Massive();
            }

        }

        /// <summary>
        /// Raised only by the current Container, because the setter removes this handler from any
        /// previous container.
        /// </summary>
        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReComputeSize();
        }

        private void ReComputeSize()
        {
            // Without a container there is no width to measure, so sizing is skipped.
            if (Container != null)
            {
                FitSizeGroup();
            }

        }

        private void SetNewSize(int index)
        {
            if (index > 0)
            {
                if (index > 1)
                {

                }


            }
        }

        /// <summary>
        /// Each button field is created with the ToolBarVC, after MakeNewInstance has set the
        /// static widths. The setters replace the bound object and notify, but btns and btnGroups
        /// still hold the original instance.
        /// </summary>
        private ToolBarVCBtn _LogBtn = new ToolBarVCBtn();
        public ToolBarVCBtn LogBtn
        {
            get
            {
                return _LogBtn;
            }
            set
            {
                _LogBtn = value;
                OnPropertyChanged("LogBtn");
            }
        }

        private ToolBarVCBtn _PlayBtn = new ToolBarVCBtn();
        public ToolBarVCBtn PlayBtn
        {
            get
            {
                return _PlayBtn;
            }
            set
            {
                _PlayBtn = value;
                OnPropertyChanged("PlayBtn");
            }
        }

        private ToolBarVCBtn _ViewerBtn = new ToolBarVCBtn();
        public ToolBarVCBtn ViewerBtn
        {
            get
            {
                return _ViewerBtn;
            }
            set
            {
                _ViewerBtn = value;
                OnPropertyChanged("ViewerBtn");
            }
        }

        private ToolBarVCBtn _MeasurementsBtn = new ToolBarVCBtn();
        public ToolBarVCBtn MeasurementsBtn
        {
            get
            {
                return _MeasurementsBtn;
            }
            set
            {
                _MeasurementsBtn = value;
                OnPropertyChanged("MeasurementsBtn");
            }
        }

        private ToolBarVCBtn _CopyBtn = new ToolBarVCBtn();
        public ToolBarVCBtn CopyBtn
        {
            get
            {
                return _CopyBtn;
            }
            set
            {
                _CopyBtn = value;
                OnPropertyChanged("CopyBtn");
            }
        }

        private ToolBarVCBtn _SaveBtn = new ToolBarVCBtn();
        public ToolBarVCBtn SaveBtn
        {
            get
            {
                return _SaveBtn;
            }
            set
            {
                _SaveBtn = value;
                OnPropertyChanged("SaveBtn");
            }
        }

        private ToolBarVCBtn _PrintBtn = new ToolBarVCBtn();
        public ToolBarVCBtn PrintBtn
        {
            get
            {
                return _PrintBtn;
            }
            set
            {
                _PrintBtn = value;
                OnPropertyChanged("PrintBtn");
            }
        }

        private ToolBarVCBtn _RemoveOffsetBtn = new ToolBarVCBtn();
        public ToolBarVCBtn RemoveOffsetBtn
        {
            get
            {
                return _RemoveOffsetBtn;
            }
            set
            {
                _RemoveOffsetBtn = value;
                OnPropertyChanged("RemoveOffsetBtn");
            }
        }

        private ToolBarVCBtn _AutosetBtn = new ToolBarVCBtn();
        public ToolBarVCBtn AutosetBtn
        {
            get
            {
                return _AutosetBtn;
            }
            set
            {
                _AutosetBtn = value;
                OnPropertyChanged("AutosetBtn");
            }
        }

        private ToolBarVCBtn _OperationsBtn = new ToolBarVCBtn();
        public ToolBarVCBtn OperationsBtn
        {
            get
            {
                return _OperationsBtn;
            }
            set
            {
                _OperationsBtn = value;
                OnPropertyChanged("OperationsBtn");
            }
        }

        private ToolBarVCBtn _Phase3Btn = new ToolBarVCBtn();
        public ToolBarVCBtn Phase3Btn
        {
            get
            {
                return _Phase3Btn;
            }
            set
            {
                _Phase3Btn = value;
                OnPropertyChanged("Phase3Btn");
            }
        }



    }

    /// <summary>
    /// Bindable width and text visibility for one toolbar button, switched between a full form and
    /// a compact form.
    /// </summary>
    public class ToolBarVCBtn : GeneralItems.Classes.BindableBase
    {
        /// <summary>
        /// Shared by every button; MakeNewInstance sets them to 120 and 30. Changing them later
        /// affects only buttons constructed afterwards and later Compact or Massive calls.
        /// </summary>
        public static double onWidth;

        public static double offWidth;
        /// <summary>
        /// Copied from onWidth when the button is constructed, so it is 0 if the static field has
        /// not been set yet.
        /// </summary>
        private double _Width = ToolBarVCBtn.onWidth;
        public double Width
        {
            get
            {
                return _Width;
            }
            set
            {
                // Notification is raised only on a real change, so the repeated Compact or Massive
                // calls on each resize do not re-notify buttons whose state is unchanged.
                if (_Width != value)
                {
                    _Width = value;
                    OnPropertyChanged("Width");
                }
            }
        }

        private Visibility _TextVisiblity = Visibility.Visible;
        public Visibility TextVisiblity
        {
            get
            {
                return _TextVisiblity;
            }
            set
            {
                if (_TextVisiblity != value)
                {
                    _TextVisiblity = value;
                    OnPropertyChanged("TextVisiblity");
                }
            }
        }

        


        /// <summary>
        /// Narrows the button to offWidth and collapses its text.
        /// </summary>
        public void Compact()
        {
            this.Width = offWidth;
            this.TextVisiblity = Visibility.Collapsed;
        }

        /// <summary>
        /// Restores onWidth and shows the text again.
        /// </summary>
        public void Massive()
        {
            this.Width = onWidth;
            this.TextVisiblity = Visibility.Visible;
        }
        


        
    }
}
