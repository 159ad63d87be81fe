/*
 * Hides the mouse cursor after it has rested over the control for twenty seconds, and shows it
 * again on any movement.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace EvriNia.Training
{
	public class TrainingBase : UserControl
	{
		private const double CURSOR_IDLE_TIME = 20.0;
		protected readonly DispatcherTimer mouseTimer;

		public TrainingBase()
		{
			MouseMove += TrainingBase_MouseMove;
			Unloaded += TrainingBase_Unloaded;

			mouseTimer = new DispatcherTimer();
			mouseTimer.Interval = TimeSpan.FromSeconds(CURSOR_IDLE_TIME);
			mouseTimer.Tick += mouseTimer_Tick;
		}

		/// <summary>
		/// Mouse.OverrideCursor applies to the whole application, so it is cleared here and the
		/// handlers are detached, leaving no hidden cursor after the control unloads.
		/// </summary>
		private void TrainingBase_Unloaded(object sender, RoutedEventArgs e)
		{
			mouseTimer.Stop();
			MouseMove -= TrainingBase_MouseMove;
			mouseTimer.Tick -= mouseTimer_Tick;
			Unloaded -= TrainingBase_Unloaded;
			Mouse.OverrideCursor = null;
		}

		private void mouseTimer_Tick(object sender, EventArgs e)
		{
			if (IsMouseOver)
			{
				Mouse.OverrideCursor = Cursors.None;
				// The timer stops once the cursor is hidden, and the next mouse move restarts it.
				mouseTimer.Stop();
			}
		}

		private void TrainingBase_MouseMove(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = null;
			mouseTimer.Interval = TimeSpan.FromSeconds(CURSOR_IDLE_TIME);
			mouseTimer.Start();
		}
	}
}
