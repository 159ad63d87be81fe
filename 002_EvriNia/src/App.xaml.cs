/*
 * Application entry point. It passes startup, with the command-line arguments, and shutdown to the
 * bootstrapper.
 */
using System.Windows;
using EvriNia.Container;

namespace EvriNia
{
    /// <summary>
    /// The program's start.
    /// </summary>
    public partial class App : Application
    {
        private readonly AppBootstrapper _bootstrapper = new AppBootstrapper();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The base startup runs first, then the bootstrapper gets the application and its
            // arguments.
            _bootstrapper.Start(this, e.Args);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The bootstrapper stops before the base exit handling runs.
            _bootstrapper.Stop();
            base.OnExit(e);
        }
    }
}
