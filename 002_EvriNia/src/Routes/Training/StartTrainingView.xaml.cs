using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Part of the route training window; the training view sets its view model as data context.
    /// </summary>
    public partial class StartTrainingView : UserControl
    {
        public StartTrainingView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) =>
            {
                if (e.NewValue != null)
                    this.BindModel(e.NewValue);
            };
        }
    }
}
