/*
 * Code-behind for the scheduled races view; it only loads its XAML components.
 */
using System.Windows.Controls;

namespace EvriNia.OnlineRaces {
	public partial class ScheduledView : UserControl {
		public ScheduledView() {
			InitializeComponent();
		}
	}
}
