/*
 * Trainer calibration window. It resolves its view model from IoC, loads it when the window is
 * shown and unloads it when the window closes.
 */
using System.Windows;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// The trainer calibration dialog; its view model runs while the window is open.
    /// </summary>
    public partial class CalibrationDialogView : Window
    {
        public CalibrationDialogView(Window owner)
        {
            InitializeComponent();
            Title = EvriNia.Settings.Bike.Resources.txtCalibrationDialogTitle;
            // When no owner is given, the application's main window is used if an application
            // exists.
            Owner = owner ?? (Application.Current == null ? null : Application.Current.MainWindow);
            var model = IoC.Get<CalibrationDialogViewModel>();
            this.BindModel(model);
            Loaded += (s, e) => model.Load();
            Closed += (s, e) => model.Unload();
        }

        public void CloseWithResult(bool result)
        {
            try
            {
                // Setting DialogResult closes a modal window; on a window not shown modally it
                // throws, so Close is called instead.
                DialogResult = result;
            }
            catch (System.InvalidOperationException)
            {
                // shown without ShowDialog
                Close();
            }
        }
    }
}
