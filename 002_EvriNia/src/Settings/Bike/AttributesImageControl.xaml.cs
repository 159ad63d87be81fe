/*
 * Shows a fixed row of four attribute icons and hides those the bound attribute set does not
 * contain. The constructor builds the icons once. Each data context change moves the add and
 * remove subscriptions from the old collection notificator to the new one and recomputes
 * visibility. Later add or remove events recompute it again. A data context that is an attribute
 * sequence but not a notificator is applied once, with no further updates.
 */
using Caliburn.Micro;
using alroVel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using EvriNia.Controls.Converters;

namespace EvriNia.Settings.Bike
{
    /// <summary>
    /// Interaction logic for AttributesImageControl.xaml
    /// </summary>
    public partial class AttributesImageControl : UserControl
    {
        /// <summary>
        /// Keyed by attribute so ReinitImages can reach each icon; it holds just the four icons
        /// created in the constructor.
        /// </summary>
        private Dictionary<dravivioAttribute, Path> _icons = new Dictionary<dravivioAttribute, Path>(4);

        public AttributesImageControl()
        {
            InitializeComponent();

            // The array order fixes the left-to-right order of the icons in the panel.
            foreach (dravivioAttribute attr in new dravivioAttribute[]{
				dravivioAttribute.HeartRate,
				dravivioAttribute.Speed,
				dravivioAttribute.Cadence,
				dravivioAttribute.Power}
				)
            {
                Path p = CreateIcon(attr);
                _icons.Add(attr, p);
                panel.Children.Add(p);
            }

            this.DataContextChanged += AttributesImageControl_DataContextChanged;
        }

        private Path CreateIcon(dravivioAttribute attr)
        {
            Path p = new Path();
            EvriNia.Controls.Converters.dravivioAttributeConverter.PresetPath(p, attr);
            p.VerticalAlignment = VerticalAlignment.Center;
            p.Margin = new Thickness(3, 0, 3, 0);

            return p;
        }

        private void AttributesImageControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old context first keeps a replaced collection from still driving
            // this control's icons.
            dravivioCollectionNotificator<dravivioAttribute> notificator = e.OldValue as dravivioCollectionNotificator<dravivioAttribute>;
            if (notificator != null)
            {
                notificator.ItemAdded -= AttributeNotificator_ItemsChanged;
                notificator.ItemRemoved -= AttributeNotificator_ItemsChanged;
            }

            notificator = e.NewValue as dravivioCollectionNotificator<dravivioAttribute>;
            if (notificator != null)
            {
                notificator.ItemAdded += AttributeNotificator_ItemsChanged;
                notificator.ItemRemoved += AttributeNotificator_ItemsChanged;
            }

            ReinitImages();
        }

        private void ReinitImages()
        {
            IEnumerable<dravivioAttribute> attrs = DataContext as IEnumerable<dravivioAttribute>;
            if (attrs == null) return;

            List<dravivioAttribute> supported = new List<dravivioAttribute>(attrs);
            foreach (var pair in _icons)
            {
                bool visible = supported.Contains(pair.Key);
                // Hidden rather than Collapsed keeps the layout slot, so the remaining icons stay
                // in place when one disappears.
                pair.Value.Visibility = visible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private void AttributeNotificator_ItemsChanged(object sender, EventArgs e)
        {
            ReinitImages();
        }

    }
}
