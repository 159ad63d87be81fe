/*
 * Shows one icon per device connection interface found in the DataContext, rebuilding the icons
 * whenever the DataContext changes to a collection of interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using EvriNia.Controls.Converters;
using alroVel.Device;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for DeviceConnectionInterfacesImageControl.xaml
    /// </summary>
    public partial class DeviceConnectionInterfacesImageControl : UserControl
    {
        public DeviceConnectionInterfacesImageControl()
        {
            InitializeComponent();
            this.DataContextChanged += DeviceConnectionInterfacesControl_DataContextChanged;
            
        }

        void DeviceConnectionInterfacesControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A DataContext of any other type returns early without clearing, so the previous
            // icons stay.
            if (!(this.DataContext is IEnumerable<dravivioDeviceConnectionInterface>)) return;

            ReinitIcons();
        }

        void ReinitIcons()
        {
            var children = stackPanel.Children;
            children.Clear();

            var data = this.DataContext as IEnumerable<dravivioDeviceConnectionInterface>;

            if (data == null) return;

            var interfaces = new List<dravivioDeviceConnectionInterface>(data);

            // Looping over the enum rather than the data gives a fixed icon order and at most one
            // icon per interface, even if the data repeats a value.
            foreach (dravivioDeviceConnectionInterface iface in Enum.GetValues(typeof(dravivioDeviceConnectionInterface)))
            {
                if (interfaces.Contains(iface))
                {
                    var icon = CreateIcon(iface);
                    if (icon != null) children.Add(icon);
                }
            }
        }

        System.Windows.Shapes.Path CreateIcon(dravivioDeviceConnectionInterface iface)
        {
            var path = new System.Windows.Shapes.Path();
            // The converter sets up the path for the interface; only alignment and horizontal
            // spacing are added here.
            dravivioDeviceConnectionInterfaceConverter.PresetPath(path, iface);
            path.VerticalAlignment = VerticalAlignment.Center;
            path.Margin = new Thickness(3, 0, 3, 0);

            return path;
        }
    }
}
