/*
 * Full-screen window for a training session that temporarily replaces the application's main
 * window. ShowTraining builds the window on a chosen screen, hides the main window and shows the
 * new one. Closing the training window shows the main window again. SetMode switches between
 * normal and mini view and keeps the saved normal bounds in a field.
 */
namespace EvriNia.Training
{
    using EvriNia.Controls;
    using EvriNia.Helper;
    using System;
    using System.Windows;
    using System.Windows.Forms;
    using Caliburn.Micro;
    using Application = System.Windows.Application;
    using Screen = System.Windows.Forms.Screen;
    using UserControl = System.Windows.Controls.UserControl;

    public class TrainingWindow : VTWindow
    {
        private Rect _normalState;

        /// <summary>
        /// Private, so instances come only from ShowTraining.
        /// </summary>
        private TrainingWindow()
        {
            Loaded += TrainingWindow_Loaded;
        }

        /// <summary>
        /// Maximized on Loaded, which fires after ShowTraining has already set the screen, title
        /// and content.
        /// </summary>
        private void TrainingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
        }

        public static TrainingWindow ShowTraining(string title, object content, UserControl mainMenu = null, Screen screen = null)
        {
            var w = new TrainingWindow();

            // Falls back to the globally selected screen when no screen is passed.
            Screen s = screen ?? ScreenInfo.SelectedScreen;
            w.SetScreen(s);

            if (mainMenu != null)
                w.SetMainMenu(mainMenu);

            w.Title = title;
            w.Content = content;

            // The main window is hidden before Show. If Show throws, the main window is shown
            // again and the exception is rethrown, so a failed Show does not leave it hidden.
            Application.Current.MainWindow.Hide();
            try
            {
                w.Show();
            }
            catch
            {
                Application.Current.MainWindow.Show();
                throw;
            }

            return w;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Guarded against the application having no main window at close time.
            if (Application.Current.MainWindow != null)
                Application.Current.MainWindow.Show();
        }

        public void SetMode(TrainingViewMode mode)
        {
            // Passed by ref so the helper can keep the window's normal bounds across mode
            // switches; only Mini maps to the compact view.
            this.SetViewMode(mode == TrainingViewMode.Mini, ref _normalState);
        }
    }
}
