/*
 * Code-behind for the finished races view; it only loads its XAML components.
 */
using System.Windows.Controls;

namespace EvriNia.OnlineRaces {
	public partial class FinishedView : UserControl {
		public FinishedView() {
			InitializeComponent();
		}
	}
}
