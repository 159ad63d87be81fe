/*
 * Opens training windows, keeps them in a list and closes them all together when an
 * EndTrainingMessage arrives. A direct close of a window is cancelled and reported as finished
 * cool-down unless Close has set the closing flag. Full-screen toggles arrive as messages and are
 * matched to a window through its view's data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriNia.Routes.Messages;
using EvriNia.Routes.Training;

namespace EvriNia.Training
{
	public class TrainingStarter : SubscribedViewModelBase, IHandle<ToggleFullScreenMessage>, IHandle<EndTrainingMessage>
	{
		protected System.Windows.WindowState lastWindowState;
		protected List<TrainingWindow> windows = new List<TrainingWindow>();
		/// <summary>
		/// Close sets this so that window_Closing lets its closes through; creating a window resets
		/// it.
		/// </summary>
		private bool closing;

		public void CreateTrainingWindow(string windowTitle, System.Windows.Controls.UserControl view, System.Windows.Controls.UserControl menu, System.Windows.Forms.Screen screen = null, bool primary = true)
		{
			closing = false;
			TrainingWindow window = TrainingWindow.ShowTraining(windowTitle, view, menu, screen);
			window.ShowCloseButton = primary;
			window.ContentRendered += new EventHandler(window_ContentRendered);
			window.Closing += new System.ComponentModel.CancelEventHandler(window_Closing);
			window.Closed += new EventHandler(window_Closed);
			windows.Add(window);
		}

		/// <summary>
		/// Main window closing, need to close training correctly.
		/// For unknown reason, MainWindow was closing instead of TrainingWindow
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public virtual void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (closing)
				return;
			// A user close is vetoed here; only closes issued by Close, after it sets closing, go
			// through.
			e.Cancel = true;
			_messenger.PublishOnUIThread(new CoolDownFinishedMessage(true));
		}

		/// <summary>
		/// Unsubscribe the window events once it is closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void window_Closed(object sender, EventArgs e)
		{
			System.Windows.Window window = (TrainingWindow)sender;
			window.ContentRendered -= new EventHandler(window_ContentRendered);
			window.Closing -= new System.ComponentModel.CancelEventHandler(window_Closing);
			window.Closed -= new EventHandler(window_Closed);
		}

		public virtual void window_ContentRendered(object sender, EventArgs e)
		{
			// With the full-screen setting on, each window asks for full screen once its content
			// has rendered; the content must be a ProfileTrainingView.
			if (Properties.RideSettings.Default.Fullscreen)
				_messenger.PublishOnUIThread(new ToggleFullScreenMessage(((sender as TrainingWindow).Content as ProfileTrainingView).DataContext as ProfileTrainingViewModel));
		}

		private void ToggleFullScreen(TrainingWindow window, bool primaryWindow)
		{
			// A visible title bar means the window is windowed, so its state is saved and it is
			// maximized; leaving full screen restores the saved state, which all windows share.
			if (window.ShowTitleBar) {
				lastWindowState = window.WindowState;
				window.WindowState = System.Windows.WindowState.Maximized;
			}
			else {
				window.WindowState = lastWindowState;
			}

			window.IsWindowDraggable = !window.IsWindowDraggable;
			window.IgnoreTaskbarOnMaximize = !window.IgnoreTaskbarOnMaximize;

			window.ShowTitleBar = !window.ShowTitleBar;
			// Secondary windows never get a close button, in either mode.
			window.ShowCloseButton = primaryWindow ? !window.ShowCloseButton : false;
			window.ShowMaxRestoreButton = !window.ShowMaxRestoreButton;
			window.ShowMinButton = !window.ShowMinButton;
		}

		#region Message
		public void Handle(ToggleFullScreenMessage message)
		{
			// SingleOrDefault throws if two windows share the sender's data context.
			TrainingWindow window = windows.SingleOrDefault(w => (w.Content as ProfileTrainingView).DataContext == message.Sender);
			if (window == null)
				return;
			ToggleFullScreen(window, message.Sender.PrimaryWindow);
		}

		public void Handle(EndTrainingMessage message)
		{
			// Ignored when no windows are open or a close is already running, so repeated end
			// messages close the windows once.
			if (windows.Count == 0 || closing)
				return;
			Close(message.Sender);
		}
		#endregion

		private async void Close(object sender)
		{
			// Set before any window.Close call so window_Closing does not cancel these closes.
			closing = true;
			_messenger.PublishOnUIThread(TrainingMessage.WindowClosing);
			ProfileTrainingViewModel vm = sender as ProfileTrainingViewModel;

			if (vm.HasGps) {
				try {
					// Exceptions from saving the zoom level are swallowed so that the windows
					// still close.
					await vm.SaveZoomLevel();
				}
				catch (Exception) {
				}
			}
			else {
				await Task.Delay(50);
			}

			foreach (TrainingWindow window in windows) {
				window.Close();
			}
			windows.Clear();
		}
	}
}
