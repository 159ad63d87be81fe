/*
 * Mirrors a bike gear list into bindable values for the gear display: the number of gears, the
 * selected gear as a 1-based number, and that gear's front and rear counts. Update is the only
 * method that fills these values, and it never touches Visible. Each setter notifies only when its
 * value changes, so calling Update repeatedly with the same list raises no events.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using System;
    using alroVel;
    using alroVel.User.Bike;
    using Caliburn.Micro;

    public class CurrentGearsViewModel : PropertyChangedBase
    {
        private bool _visible;
        private int _number;
        private int _count;
        private int _front;
        private int _rear;

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    NotifyOfPropertyChange("Visible");
                }
            }
        }

        public int Number
        {
            get { return _number; }
            set
            {
                if (_number != value)
                {
                    _number = value;
                    NotifyOfPropertyChange("Number");
                }
            }
        }

        public int Count
        {
            get { return _count; }
            set
            {
                if (_count != value)
                {
                    _count = value;
                    NotifyOfPropertyChange("Count");
                }
            }
        }

        public int Front
        {
            get { return _front; }
            set
            {
                if (_front != value)
                {
                    _front = value;
                    NotifyOfPropertyChange("Front");
                }
            }
        }

        public int Rear
        {
            get { return _rear; }
            set
            {
                if (_rear != value)
                {
                    _rear = value;
                    NotifyOfPropertyChange("Rear");
                }
            }
        }

        public void Update(dravivioGearList gears)
        {
            // A null list is rejected before any property changes, so the previous display stays
            // intact.
            if (gears == null)
                throw new ArgumentNullException("gears");

            Count = gears.Count;

            dravivioGear currentGear = gears.SelectedGear;
            // With no selected gear, Number, Front and Rear all reset to 0, while Count still
            // shows the size of the list.
            if (currentGear == null)
            {
                Number = 0;
                Front = 0;
                Rear = 0;
                return;
            }

            // IndexOf is zero-based, so one is added for display. For example, the gear at index 4
            // of a 10-gear list shows as number 5 with Count 10.
            Number = gears.IndexOf(currentGear) + 1;
            Front = currentGear.FrontCount;
            Rear = currentGear.RearCount;
        }
    }
}
