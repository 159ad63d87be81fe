/*
 * Backs the trainer-type picker. It splits the global list of trainer types into popular, other
 * and mock groups, each sorted by name, and then handles the user's choice. SetData must supply
 * the device manager before Select, because Select passes the manager on to the next step.
 * InfoWindow must also be set before Select, since Select either closes the window with a new
 * Cyclus2 device or replaces its content with a SelectTrainerView.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using System.Windows.Controls;
using EvriNia.Controls;
using alroVel.Device.Trainer;
using alroVel.Device.IP.Cyclus2;
using alroVel.Device;

namespace EvriNia.Settings.Bike
{
    public class SelectTrainerTypeViewModel
    {
        private IEnumerable<dravivioDeviceTrainerTypeInfo> _popular;
        private IEnumerable<dravivioDeviceTrainerTypeInfo> _other;
        private IEnumerable<dravivioDeviceTrainerTypeInfo> _mock;
        private dravivioDeviceMainManager _manager;
        public SelectTrainerTypeViewModel()
        {
            var allTypes = dravivioDeviceTrainerTypeInfo.TrainerTypes;
            _popular = FilterTrainerTypes(allTypes, dravivioDeviceTrainerTypeCategory.Popular);
            _other = FilterTrainerTypes(allTypes, dravivioDeviceTrainerTypeCategory.Other);
            _mock = FilterTrainerTypes(allTypes, dravivioDeviceTrainerTypeCategory.Mock);
        }

        public IInfoWindow InfoWindow { private get; set; }

        public IEnumerable<dravivioDeviceTrainerTypeInfo> Popular
        {
            get
            {
                return _popular;
            }
        }

        public IEnumerable<dravivioDeviceTrainerTypeInfo> Other 
        {
            get 
            { 
                return _other;
            }
        }

        public IEnumerable<dravivioDeviceTrainerTypeInfo> Mock
        {
            get
            { 
                return _mock;
            }
        }

        public void SetData(dravivioDeviceMainManager manager)
        {
            _manager = manager;
        }

        public void Select(dravivioDeviceTrainerTypeInfo trainerTypeInfo)
        {
            if (trainerTypeInfo.TrainerType == dravivioDeviceTrainerType.Cyclus2)
            {
                //no configuration for Cyclus2 - so show just this as a result
                InfoWindow.CloseWithResult(dravivioDeviceInfoCyclus2.CreateNewDevice());
                return;
            }

            // Every type except Cyclus2 needs a second step, so the window stays open. Its content
            // becomes a SelectTrainerView set up with the manager and the chosen type.
            var sv = new SelectTrainerView();

            (sv.GetBindModel() as SelectTrainerViewModel).SetData(_manager, trainerTypeInfo);

            InfoWindow.MainContent = sv;
        }

        private IEnumerable<dravivioDeviceTrainerTypeInfo> FilterTrainerTypes(IEnumerable<dravivioDeviceTrainerTypeInfo> allTypes, dravivioDeviceTrainerTypeCategory category)
        {
            // ToList builds each group once, in the constructor, so the getters return fixed lists
            // and do not rerun the query. A type whose category is none of these three appears in
            // no group.
            return allTypes.Where(tt => tt.Category == category).OrderBy(tt => tt.Name).ToList();
        }
    }
}
