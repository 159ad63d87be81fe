/*
 * Code-behind for a settings control whose second constructor opens it on a named tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvriNia.Helper;
using EvriNia.Main;

namespace EvriNia.Settings
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {

        public SettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() builds the XAML first, so tabControl exists before the lookup.
        /// </summary>
        public SettingsView(string tabName)
            : this()
        {

            var tabItem = UIHelper.FindTabItemByName(this.tabControl, tabName);

            // An unknown name throws instead of falling back to the default tab.
            if (tabItem == null)
            {
                throw new ArgumentException("TabItem not found, name=" + tabName);
            }

            this.tabControl.SelectedItem = tabItem;
        }
    }
}
