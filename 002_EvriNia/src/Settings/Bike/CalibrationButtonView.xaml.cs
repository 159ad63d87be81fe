using System.Windows;
using System.Windows.Controls;
using alroVel.Device;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for CalibrationButtonView.xaml
    /// </summary>
    public partial class CalibrationButtonView : UserControl
    {
        public CalibrationButtonView()
        {
            InitializeComponent();
            // the model comes as DataContext (a binding of the hosting view): bound by name here
            DataContextChanged += (s, e) => { if (e.NewValue is CalibrationButtonViewModel) this.BindModel(e.NewValue); };
            Loaded += (s, e) => this.GetBindModel<CalibrationButtonViewModel>()?.OnLoaded();
        }

        public void OpenCalibrationDialog( dravivioDeviceTrainer trainer )
        {
            // The trainer is handed to the bound view model before ShowDialog, so the dialog opens
            // with it already set.
            var calibrationView = new CalibrationDialogView(null);
            ((CalibrationDialogViewModel)VTBind.GetBindModel( calibrationView )).WithTrainer(trainer);
            calibrationView.ShowDialog();
        }
    }
}
