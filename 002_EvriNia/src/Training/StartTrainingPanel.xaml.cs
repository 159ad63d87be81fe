/*
 * Turns button clicks into bubbling StartTraining and StartWarmUp routed events, so an ancestor
 * element can react without holding a reference to this panel. Each click handler calls a
 * protected virtual On method, which raises the matching event. ShowWarmUp is a dependency
 * property that can be bound or styled.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.Training
{
	public partial class StartTrainingPanel : UserControl
	{
		/// <summary>
		/// Registered without metadata, so ShowWarmUp defaults to false until it is set or bound.
		/// </summary>
		public static readonly DependencyProperty ShowWarmUpProperty = DependencyProperty.Register ("ShowWarmUp", typeof(bool), typeof(StartTrainingPanel));

		/// <summary>
		/// Bubble routing means handlers on any ancestor element, not just this panel, receive the
		/// event.
		/// </summary>
		public static readonly RoutedEvent StartTrainingEvent = EventManager.RegisterRoutedEvent ("StartTraining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StartTrainingPanel));
		public static readonly RoutedEvent StartWarmUpEvent = EventManager.RegisterRoutedEvent ("StartWarmUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(StartTrainingPanel));

		public event RoutedEventHandler StartTraining
		{
			add { AddHandler (StartTrainingEvent, value); }
			remove { RemoveHandler (StartTrainingEvent, value); }
		}

		public event RoutedEventHandler StartWarmUp
		{
			add { AddHandler (StartWarmUpEvent, value); }
			remove { RemoveHandler (StartWarmUpEvent, value); }
		}

		public bool ShowWarmUp
		{
			get { return (bool)GetValue (ShowWarmUpProperty); }
			set { SetValue (ShowWarmUpProperty, value); }
		}

		public StartTrainingPanel ()
		{
			InitializeComponent();
		}

		private void StartTraining_Click (object sender, RoutedEventArgs e)
		{
			OnStartTraining();
		}

		private void StartWarmUp_Click (object sender, RoutedEventArgs e)
		{
			OnStartWarmUp();
		}

		protected virtual void OnStartTraining ()
		{
			RaiseEvent (new RoutedEventArgs (StartTrainingEvent));
		}

		protected virtual void OnStartWarmUp ()
		{
			RaiseEvent (new RoutedEventArgs (StartWarmUpEvent));
		}
	}
}
