/*
 * Code-behind for an activities list control that reports window settings with the horizontal
 * scroll bar turned off and passes detail clicks to its bound view model.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.Activity;
using EvriNia.Main;

namespace EvriNia.Activities
{
    public partial class ActivitiesView : UserControl, IHasMainWindowConfig
    {
        private readonly MainWindowConfig _mainConfig;

        public MainWindowConfig MainWindowConfig
        {
            get { return _mainConfig; }
        }

        public ActivitiesView()
        {
            _mainConfig = new MainWindowConfig();
            _mainConfig.ScrollBarConfig.HorizontalScrollBar = false;

            InitializeComponent();
        }

        /// <summary>
        /// Both casts throw InvalidCastException unless the bound model is an ActivitiesViewModel
        /// and the clicked element's DataContext is a list item.
        /// </summary>
        private void ShowDetail_Click(object sender, RoutedEventArgs e)
        {
            ((ActivitiesViewModel)Controls.VTBind.GetBindModel(this)).ShowDetail((dravivioActivityListItem)((FrameworkElement)sender).DataContext);
        }
    }
}
