using System.Windows;
using System.Windows.Controls;
using EvriNia.Activities.Messages;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Summary tab of an activity, with the FTP test result when the ride was a test.
    /// </summary>
    public partial class SummaryView : UserControl
    {
        public SummaryView()
        {
            InitializeComponent();
            VTBind.BindModel(this, new ActivityTabViewModel<SetSummaryMessage>("summary"));
        }

        private void SaveFtp_Click(object sender, RoutedEventArgs e)
        {
            ((FtpTestResultViewModel)((FrameworkElement)sender).DataContext).SaveFtp();
        }
    }
}
