/*
 * Pairs a zone kind with its zone list. Any addition, change or removal in that list is reported
 * as a change of Zones, so one binding covers the whole set.
 */
using System;
using System.ComponentModel;

namespace alroVel.User
{
    /// <summary>
    /// Vypocet zon
    /// </summary>
    public class dravivioUserZonesSettings : dravivioPropertyChangeNotificator
    {
        public dravivioUserZonesSettings()
        {
            // The zones field is initialized before the constructor body runs, so the handlers can
            // be attached here. Zones has no setter, so the list these handlers watch stays the
            // one in use.
            zones.ItemAdded += new EventHandler(zones_ItemAction);
            zones.ItemChanged += new PropertyChangedEventHandler(zones_ItemAction);
            zones.ItemRemoved += new EventHandler(zones_ItemAction);
        }

        void zones_ItemAction(object sender, EventArgs e)
        {
            // One handler serves all three events, because ItemChanged's arguments are also
            // EventArgs.
            OnPropertyChanged("Zones");
        }

        dravivioUserZonesSettingsType _type;

        public dravivioUserZonesSettingsType Type
        {
            get { return _type; }
            set{ _type = value; OnPropertyChanged("Type");}
        }

        dravivioUserZonesList zones = new dravivioUserZonesList();        

        public dravivioUserZonesList Zones
        {
            get{ return zones;}
        }

        public enum dravivioUserZonesSettingsType
        {
            HeartRate,
            Power,
            Custom,
        };

        public override string ToString()
        {
            return $"zones - {_type.ToString()}";
        }
    }
}
