/*
 * Turns the resume and stop button clicks into bubbling ResumeTraining and StopTraining routed
 * events, so a containing view can handle them without a reference to this panel. Click handlers
 * go through protected virtual On methods, which a subclass may override to change or suppress
 * raising. AutoResume is a dependency property that can be set by binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	public partial class TrainingPausedPanel : UserControl
	{
		/// <summary>
		/// With no metadata given, AutoResume starts as false until it is set or bound.
		/// </summary>
		public static readonly DependencyProperty AutoResumeProperty = DependencyProperty.Register ("AutoResume", typeof(bool), typeof(TrainingPausedPanel));

		/// <summary>
		/// Bubble routing lets handlers on any ancestor element receive the event.
		/// </summary>
		public static readonly RoutedEvent ResumeTrainingEvent = EventManager.RegisterRoutedEvent ("ResumeTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrainingPausedPanel));
		public static readonly RoutedEvent StopTrainingEvent = EventManager.RegisterRoutedEvent ("StopTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TrainingPausedPanel));

		public event RoutedEventHandler ResumeTraining
		{
			add { AddHandler (ResumeTrainingEvent, value); }
			remove { RemoveHandler (ResumeTrainingEvent, value); }
		}

		public event RoutedEventHandler StopTraining
		{
			add { AddHandler (StopTrainingEvent, value); }
			remove { RemoveHandler (StopTrainingEvent, value); }
		}

		public bool AutoResume
		{
			get { return (bool)GetValue (AutoResumeProperty); }
			set { SetValue (AutoResumeProperty, value); }
		}

		public TrainingPausedPanel ()
		{
			InitializeComponent();
		}

		private void ResumeTraining_Click (object sender, RoutedEventArgs e)
		{
			OnResumeTraining();
		}

		private void StopTraining_Click (object sender, RoutedEventArgs e)
		{
			OnStopTraining();
		}

		protected virtual void OnResumeTraining ()
		{
			RaiseEvent (new RoutedEventArgs (ResumeTrainingEvent));
		}

		protected virtual void OnStopTraining ()
		{
			RaiseEvent (new RoutedEventArgs (StopTrainingEvent));
		}
	}
}
