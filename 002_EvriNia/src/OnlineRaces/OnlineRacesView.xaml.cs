/*
 * Tabbed online races view that gives its host a right-bar panel through IHasRightBar. The string
 * constructor preselects a tab by its element name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Main;

namespace EvriNia.OnlineRaces {
	public partial class OnlineRacesView : UserControl, IHasRightBar {
		private readonly FrameworkElement _rightBar;
		public FrameworkElement RightBar => _rightBar;

		public OnlineRacesView() {
			InitializeComponent();
			_rightBar = new OnlineRacesRightBarView();
		}

		public OnlineRacesView(string tabName) : this() {
			var tabItem = tabControl.Items.Cast<TabItem>()
				.FirstOrDefault(i => i.Name == tabName);
			// An unknown name throws instead of leaving the default tab selected.
			if (tabItem == null) throw new ArgumentException("TabItem not found, name=" + tabName);
			tabControl.SelectedItem = tabItem;
		}
	}
}
