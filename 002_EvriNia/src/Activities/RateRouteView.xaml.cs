using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Rating tab of an activity ridden on a virtual route: stars and a comment.
    /// </summary>
    public partial class RateRouteView : UserControl
    {
        public RateRouteView()
        {
            InitializeComponent();
        }

        private void RatingPanel_RatingChanged(object sender, RoutedEventArgs e)
        {
            ((RateRouteViewModel)VTBind.GetBindModel(this)).RatingSet(ratingPanel);
        }
    }
}
