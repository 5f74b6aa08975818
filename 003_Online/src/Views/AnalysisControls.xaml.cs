namespace Online.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using CustomExceptionMessageBox;

    using FontAwesome.WPF;

    using GeneralItems.Classes;
    using GeneralItems.Resources.Languages;
    using GeneralItems.Enums;

    using Online.Helpers;
    using Resources;
    using Resources.Anims;
    using Resources.Strings;
    using Online.ApplicationWide;

    /// <summary>
    /// Interaction logic for AnalysisControls.xaml
    /// </summary>
    public partial class AnalysisControls : UserControl
    {
        /// <summary>
        /// Only builds the markup, which holds the settings portion and a pin toggle; no logic is
        /// attached here.
        /// </summary>
        public AnalysisControls()
        {
            InitializeComponent();
        }
    }
}
