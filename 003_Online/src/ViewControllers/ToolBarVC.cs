/*
 * A singleton view-model that narrows or widens eleven bindable toolbar buttons as a host element
 * resizes. MakeNewInstance first sets the shared button widths on ToolBarVCBtn and then builds the
 * instance, because each button reads those widths when it is created. Assigning Container
 * subscribes to its SizeChanged event. Each resize runs ReComputeSize, which uses the container's
 * ActualWidth to pick an index into four button groups. Groups before that index are compacted and
 * the rest are expanded.
 */
using System.Collections.Generic;
using GeneralItems.Classes;
using System.Windows;

namespace Online.ViewControllers
{
    public class ToolBarVC : BindableBase
    {
        private const double extraWidth = 100;
        private const double btnOnWidth = 120;
        private const double btnOffWidth = 30;
        private const double widthCompensation = 90;
        /// <summary>
        /// FitSize falls back to this value when the container is narrower than every width
        /// threshold; it equals the number of buttons AddBtns adds, so ConfigureBtns then compacts
        /// all of them.
        /// </summary>
        private const int numberOfControls = 11;

        /// <summary>
        /// Stays null until MakeNewInstance runs, so Instance returns null before that call.
        /// </summary>
        private static ToolBarVC _Instance;
        public static ToolBarVC Instance { get { return _Instance; } }
        public static void MakeNewInstance()
        {
            // These widths must be set before the constructor runs, because the button field
            // initializers read onWidth when new ToolBarVC() creates them.
            ToolBarVCBtn.onWidth = btnOnWidth;
            ToolBarVCBtn.offWidth = btnOffWidth;
            _Instance = new ToolBarVC();
        }

        private FrameworkElement _Container;
        public FrameworkElement Container 
        { 
            get{return _Container;}
            // Unsubscribes from the old container before swapping, so a replaced element no longer
            // drives resizing. Reassigning the same element is skipped, so the handler is never
            // attached twice. The assignment itself does not resize anything; buttons change only
            // on the container's next SizeChanged.
            set
            {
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
        /// Raises change notification on every set, even when the value is unchanged.
        /// </summary>
        private double _BtnHeight = 30;
        public double BtnHeight { get { return _BtnHeight; } set { _BtnHeight = value; OnPropertyChanged("BtnHeight"); } }

        private double _ImageHeight = 15;
        public double ImageHeight { get { return _ImageHeight; } set { _ImageHeight = value; OnPropertyChanged("ImageHeight"); } }

        /// <summary>
        /// Top threshold shared by FitSize and FitSizeGroup; at or above it, index 0 leaves every
        /// button or group expanded.
        /// </summary>
        private const double width0 = 1420;

        /// <summary>
        /// Thresholds that fall in steps of 90; FitSize picks the first one the container width
        /// reaches, so the index grows as the width shrinks.
        /// </summary>
        private const double width1 = 1330;
        private const double width2 = 1240;
        private const double width3 = 1150;
        private const double width4 = 1060;
        private const double width5 = 970;
        private const double width6 = 880;
        private const double width7 = 790;
        private const double width8 = 700;
        private const double width9 = 610;
        private const double width10 = 520;

        /// <summary>
        /// Order matters: FitSize compacts buttons by position in this list, starting from the
        /// first.
        /// </summary>
        List<ToolBarVCBtn> btns = new List<ToolBarVCBtn>();

        private const double groupBoxOffset = 100;

        /// <summary>
        /// Group thresholds below width0. For example, an ActualWidth of 700 is under 960 but at
        /// least 620, which gives index 2: groups 0 and 1 are compacted and groups 2 and 3 stay
        /// expanded.
        /// </summary>
        private const double group1 = 960;
        private const double group2 = 620;        
        private const double group3 = 160;

        /// <summary>
        /// Holds four groups built by AddBtnsGroup; each of the eleven buttons sits in exactly one
        /// group.
        /// </summary>
        List<List<ToolBarVCBtn>> btnGroups = new List<List<ToolBarVCBtn>>();
        

        /// <summary>
        /// Field initializers have already created the buttons, so both lists capture those
        /// objects. Replacing a button later through its setter does not update btns or btnGroups.
        /// ReComputeSize does nothing here because Container is still null.
        /// </summary>
        private ToolBarVC()
        {
            AddBtns();
            AddBtnsGroup();

            ReComputeSize();
        }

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

        /// <summary>
        /// The index counts how many leading buttons to compact. For example, an ActualWidth of
        /// 1000 first meets width5 (970), giving index 5.
        /// </summary>
        private void FitSize()
        {
            int index =
                width0 <= Container.ActualWidth ? 0 :
                width1 <= Container.ActualWidth ? 1 :
                width2 <= Container.ActualWidth ? 2 :
                width3 <= Container.ActualWidth ? 3 :
                width4 <= Container.ActualWidth ? 4 :
                width5 <= Container.ActualWidth ? 5 :
                width6 <= Container.ActualWidth ? 6 :
                width7 <= Container.ActualWidth ? 7 :
                width8 <= Container.ActualWidth ? 8 :
                width9 <= Container.ActualWidth ? 9 :
                width10 <= Container.ActualWidth ? 10 :
                numberOfControls;

            ConfigureBtns(index);
        }

        /// <summary>
        /// The button at offIndex itself is skipped by both loops and keeps whatever state it had;
        /// with index 5, buttons 0-4 compact, buttons 6-10 expand and Phase3Btn is left untouched.
        /// </summary>
        private void ConfigureBtns(int offIndex)
        {
            for (int i = 0; i < offIndex; i++)
                btns[i].Compact();

            for (int i = offIndex + 1; i < btns.Count; i++)
                btns[i].Massive();
        }

        /// <summary>
        /// Group order sets the compaction priority: group 0 compacts first as the width shrinks,
        /// and group 3 compacts last.
        /// </summary>
        private void AddBtnsGroup()
        {
            btnGroups.Add(new List<ToolBarVCBtn>());

            btnGroups[0].Add(CopyBtn);
            btnGroups[0].Add(SaveBtn);
            btnGroups[0].Add(PrintBtn);

            btnGroups.Add(new List<ToolBarVCBtn>());

            btnGroups[1].Add(PlayBtn);
            btnGroups[1].Add(LogBtn);

            btnGroups.Add(new List<ToolBarVCBtn>());

            btnGroups[2].Add(MeasurementsBtn);
            btnGroups[2].Add(OperationsBtn);
            btnGroups[2].Add(Phase3Btn);

            btnGroups.Add(new List<ToolBarVCBtn>());

            btnGroups[3].Add(RemoveOffsetBtn);
            btnGroups[3].Add(AutosetBtn);            
            btnGroups[3].Add(ViewerBtn);
        }

        /// <summary>
        /// Index 0 at 1420 or more expands everything; below 160, index 4 compacts all groups. For
        /// example, 1000 is under 1420 but at least 960, so only group 0 compacts.
        /// </summary>
        private void FitSizeGroup()
        {
            int index =
                width0 <= Container.ActualWidth ? 0 :
                group1 <= Container.ActualWidth ? 1 :
                group2 <= Container.ActualWidth ? 2 :
                group3 <= Container.ActualWidth ? 3 :
                4;

            ConfigureBtnsGroup(index);
        }
        
        /// <summary>
        /// Groups before offIndex are compacted, and groups from offIndex on are expanded.
        /// </summary>
        private void ConfigureBtnsGroup(int offIndex)
        {
            for (int i = 0; i < offIndex; i++)
            {
                for (int j = 0; j < btnGroups[i].Count; j++)
                    btnGroups[i][j].Compact();                
            }

            // Unlike ConfigureBtns, this loop starts at offIndex itself, so every group is set;
            // with offIndex 4 it does not run and every group ends compact.
            for (int i = offIndex; i < btnGroups.Count; i++)
            {
                for (int j = 0; j < btnGroups[i].Count; j++)
                    btnGroups[i][j].Massive();                
            }
        }

        /// <summary>
        /// Runs on every size change of the current container while it is subscribed.
        /// </summary>
        private void Container_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ReComputeSize();
        }

        private void ReComputeSize()
        {
            // Guards the constructor call and any time before a container has been assigned.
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
        /// Each button gets its starting width from ToolBarVCBtn.onWidth at the moment this
        /// instance is created.
        /// </summary>
        private ToolBarVCBtn _LogBtn = new ToolBarVCBtn();
        public ToolBarVCBtn LogBtn { get { return _LogBtn; } set { _LogBtn = value; OnPropertyChanged("LogBtn"); } }

        private ToolBarVCBtn _PlayBtn = new ToolBarVCBtn();
        public ToolBarVCBtn PlayBtn { get { return _PlayBtn; } set { _PlayBtn = value; OnPropertyChanged("PlayBtn"); } }

        private ToolBarVCBtn _ViewerBtn = new ToolBarVCBtn();
        public ToolBarVCBtn ViewerBtn { get { return _ViewerBtn; } set { _ViewerBtn = value; OnPropertyChanged("ViewerBtn"); } }

        private ToolBarVCBtn _MeasurementsBtn = new ToolBarVCBtn();
        public ToolBarVCBtn MeasurementsBtn { get { return _MeasurementsBtn; } set { _MeasurementsBtn = value; OnPropertyChanged("MeasurementsBtn"); } }
            
        private ToolBarVCBtn _CopyBtn = new ToolBarVCBtn();
        public ToolBarVCBtn CopyBtn { get { return _CopyBtn; } set { _CopyBtn = value; OnPropertyChanged("CopyBtn"); } }

        private ToolBarVCBtn _SaveBtn = new ToolBarVCBtn();
        public ToolBarVCBtn SaveBtn { get { return _SaveBtn; } set { _SaveBtn = value; OnPropertyChanged("SaveBtn"); } }

        private ToolBarVCBtn _PrintBtn = new ToolBarVCBtn();
        public ToolBarVCBtn PrintBtn { get { return _PrintBtn; } set { _PrintBtn = value; OnPropertyChanged("PrintBtn"); } }

        private ToolBarVCBtn _RemoveOffsetBtn = new ToolBarVCBtn();
        public ToolBarVCBtn RemoveOffsetBtn { get { return _RemoveOffsetBtn; } set { _RemoveOffsetBtn = value; OnPropertyChanged("RemoveOffsetBtn"); } }

        private ToolBarVCBtn _AutosetBtn = new ToolBarVCBtn();
        public ToolBarVCBtn AutosetBtn { get { return _AutosetBtn; } set { _AutosetBtn = value; OnPropertyChanged("AutosetBtn"); } }

        private ToolBarVCBtn _OperationsBtn = new ToolBarVCBtn();
        public ToolBarVCBtn OperationsBtn { get { return _OperationsBtn; } set { _OperationsBtn = value; OnPropertyChanged("OperationsBtn"); } }

        private ToolBarVCBtn _Phase3Btn = new ToolBarVCBtn();        
        public ToolBarVCBtn Phase3Btn { get { return _Phase3Btn; } set { _Phase3Btn = value; OnPropertyChanged("Phase3Btn"); } }
        
    }
}
