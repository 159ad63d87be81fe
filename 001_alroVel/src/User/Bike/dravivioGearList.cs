using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel;
using System.ComponentModel;

namespace alroVel.User.Bike
{
    /// <summary>
    /// List of all gears
    /// </summary>
	public class dravivioGearList : dravivioCollectionNotificator<dravivioGear>
	{
        /// <summary>
		/// What is gear nowadays
		/// </summary>
		private dravivioGear selectedGear = null;

		//observers
		private dravivioWeakEvent<GenericValueAction<dravivioGear>> _SelectedGearChanged;

        /// <summary>
        /// Event is called when selected gear is changed.
        /// </summary>
		public event GenericValueAction<dravivioGear> SelectedGearChanged
		{
            add
            {
                _SelectedGearChanged += value;
            }
            remove
            {
                _SelectedGearChanged -= value;
            }
		}

        /// <summary>
        /// Adds an item to the gear list.
        /// </summary>
        /// <param name="item">The object to add to the list.</param>
        public override void Add(dravivioGear item)
		{
			// The list is kept sorted by ascending gear ratio, so GearUp moves to a higher ratio;
			// duplicates are ignored.
			if (Contains(item) == true) return;
			base.Add(item);
			//sort by gear ratio
			rwLockList.EnterWriteLock();
			internalList.Sort(delegate(dravivioGear s1, dravivioGear s2)
			{
				return s1.GearRatio.CompareTo(s2.GearRatio);
			});
			rwLockList.ExitWriteLock();
		}
        /// <summary>
        /// Removes the specified item from gear list.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>true on success</returns>
        public override bool Remove(dravivioGear item)
		{
			// Clearing the selection lets SelectedGear fall back to the first gear on its next
			// read.
			if (selectedGear == item) selectedGear = null;
			return base.Remove(item);
		}

		/// <summary>
		/// Gets or sets the selected gear.
		/// </summary>
		/// <value>
		/// The selected gear.
		/// </value>
		public dravivioGear SelectedGear
		{
			get
			{
				// With no selection the lowest-ratio gear is used; on an empty list a 39-23 gear
				// is made that is not in the list.
				if (selectedGear == null && Count > 0) selectedGear = this[0];
				if (selectedGear == null) selectedGear = new dravivioGear(39, 23);
				return selectedGear;
			}
			set
			{
				if (Contains(value) == false) return;
				selectedGear = value;
				// Values not in the list are ignored and raise no event.
				CallEvent(_SelectedGearChanged, selectedGear);
			}
		}

		/// <summary>
		/// Gears up - next bike gear.
		/// </summary>
		/// <returns>True if gear is changed</returns>
		public bool GearUp()
		{
			if (Count == 0) return false;
			if (SelectedGear == null) return false;
			// Reading SelectedGear can set the first gear as selected, so the index is at least 0
			// when the list is not empty.
			int sel = IndexOf(SelectedGear);
			// Already at the highest ratio; nothing changes and no event is raised.
			if (sel == Count - 1) return false;
			selectedGear = this[sel + 1];
			CallEvent(_SelectedGearChanged, selectedGear);
			return true;
		}

		/// <summary>
		/// Gear down.
		/// </summary>
		/// <returns>True if gear is changed</returns>
		public bool GearDown()
		{
			if (Count == 0) return false;
			if (SelectedGear == null) return false;
			int sel = IndexOf(SelectedGear);
			// Already at the lowest ratio, or the selected gear is not in the list.
			if (sel <= 0) return false;
			selectedGear = this[sel - 1];
			CallEvent(_SelectedGearChanged, selectedGear);
			return true;
		}

        /// <summary>
        /// Inserts an item to the <see cref="IList" /> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="IList" />.</param>
        public override void Insert(int index, dravivioGear item)
		{
			// The index is ignored because the list keeps its own ratio order.
			Add(item);
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		override protected void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			//sort by gear ratio
			rwLockList.EnterWriteLock();
			// A changed count can move a gear, so the list is sorted again before observers are
			// told.
			internalList.Sort(delegate(dravivioGear s1, dravivioGear s2)
			{
				return s1.GearRatio.CompareTo(s2.GearRatio);
			});
			rwLockList.ExitWriteLock();
			base.propChanger_PropertyChanged(sender, e);
		}

	}
}
