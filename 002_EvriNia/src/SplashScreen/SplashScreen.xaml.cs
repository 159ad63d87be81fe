/*
 * Splash window whose background thread steps through five captions every half second and marshals
 * each bar and text update onto the UI thread. Dispatcher shutdown sets the shared event, which
 * ends that loop early.
 */
using System;
using System.Threading;
using System.Windows;
using EvriNia.Helper;

namespace EvriNia.SplashScreen {
	public partial class SplashScreen : Window {
		private string[] loadingSteps = {
			EvriNia.SplashScreen.Resources.txtInicialization,
			EvriNia.SplashScreen.Resources.txtCheckingForUpdates,
			EvriNia.SplashScreen.Resources.txtCheckingLogin,
			EvriNia.SplashScreen.Resources.txtLoadingResources,
			EvriNia.SplashScreen.Resources.txtStartingUp
		};

		private readonly AutoResetEvent resetEvent = new AutoResetEvent(false);
		private readonly Thread updateThread;

		public SplashScreen() {
			InitializeComponent();

			updateThread = new Thread(UpdateProgress);
			updateThread.Start();

			Loaded += Control_Loaded;
			Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;
		}

		private void Control_Loaded(object sender, RoutedEventArgs e) {
			var infoVersion = AssemblyInfoHelper.GetAssemblyFileVersion();
			copyrightText.Text = infoVersion.LegalCopyright;
		}

		private void Dispatcher_ShutdownStarted(object sender, EventArgs e) {
			resetEvent.Set();
			// The thread gets 100 ms to see the signal before it is aborted.
			if (!updateThread.Join(100)) updateThread.Abort();
		}

		private void UpdateProgress() {
			// Five steps give 20 each, so the bar reads 20, 40, and so on up to 100.
			var progressIncrement = 100d / loadingSteps.Length;

			for (var i = 0; i < loadingSteps.Length; i++) {
				// This is also the half-second delay; it returns true only once shutdown has set
				// the event.
				if (resetEvent.WaitOne(500)) return;

				// Invoke blocks until the lambda runs, so it reads the current i.
				Dispatcher.Invoke(() => {
					progressBar.Value = Math.Ceiling((i + 1) * progressIncrement);
					progressText.Text = loadingSteps[i];
				});
			}
		}
	}
}
