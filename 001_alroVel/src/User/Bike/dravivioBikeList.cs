using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel;
using alroVel.User;
using alroVel.Cache;
using System.ComponentModel;
using alroVel.Synchronization;

namespace alroVel.User.Bike
{
	// <summary>
	// Collection od bikes for one user
	// </summary>
	public class dravivioBikeList : dravivioSynchronizableCollection<dravivioBike>
	{
		/// <summary>
		/// list of ID bike intended to delete
		/// </summary>
		private List<int> idsToDelete = new List<int>();

        /// <summary>
        /// Sync period for bikes.
        /// </summary>
		public const double SYNC_PERIOD_BIKES = 3600 * 2;// two hours

		/// <summary>
		/// The bike reported as selected by the last SelectedBikeChanged event; compared in
		/// CheckBikeSelection to raise the event only on a real change.
		/// </summary>
		private dravivioBike lastSelectedBike = null;

		// protection while change selected bike
		private bool recursiveLock = false;

		/// <summary> Event is called when selected bike is changed </summary>
		private dravivioWeakEvent<GenericValueChangedAction<dravivioBike>> _SelectedBikeChanged;

		/// <summary>
		/// Gets or sets the selected bike.
		/// </summary>
		/// <value>
		/// The selected bike.
		/// </value>
		[XmlIgnore]
		public dravivioBike SelectedBike
		{
			get
			{
				// Returns null when the list is empty or no bike is selected.
				return this.FirstOrDefault(obj => obj.Selected);
			}
			set
			{
				//setting only one bike to selected. if contained
				if (Contains(value) == false) return;
				// Other bikes are not cleared here; setting Selected raises a property change that
				// reaches CheckBikeSelection, which deselects the rest.
				value.Selected = true;
			}
		}

		/// <summary>
		/// Creates the synchronizer. "virtual" function called in base threadSafe constructor
		/// </summary>
		protected override void CreateSynchronizer()
		{
            // Called from the base constructor, so fields of this class initialised later may not
            // be ready yet.
            _synchronizer = new dravivioBikeListSynchronizer(this);
            ((dravivioBikeListSynchronizer)_synchronizer).BikeDeleteConfirmed += this.Synchronizer_BikeDeleteConfirmed;
        }

        /// <summary>
        /// Once the server confirms a delete, the ID is dropped so it is not sent again.
        /// </summary>
        private void Synchronizer_BikeDeleteConfirmed(int bikeID)
        {
            if (idsToDelete.Contains(bikeID)) idsToDelete.Remove(bikeID);
        }

		/// <summary>
		/// Deleteds the bikes.
		/// </summary>
		[XmlIgnore]
		public string DeletedBikes
		{
            set
			{
                // Accepts a comma-separated list such as "3,17"; entries that are not integers are
                // skipped, and a null value throws.
                string[] splits = value.Split(',');

                foreach (string item in splits)
                {
                    int splitsInt = 0;
                    if (int.TryParse(item, out splitsInt) == true)
                        idsToDelete.Add(splitsInt);
                }
            }
			get
			{
				// Produces the same format the setter reads, e.g. IDs 3 and 17 give "3,17"; an
				// empty list gives "".
				string data = "";
				foreach (int bikeid in idsToDelete)
				{
					data += string.Format("{0},", bikeid);
				}
				//Remove last comma
				if (idsToDelete.Count > 0)
					data = data.Substring(0, data.Length - 1);
				return data;
			}
		}

		/// <summary>
		/// Creates a new instance of the <see cref="dravivioBikeList" /> class.
		/// </summary>
		/// <param name="owner">The owner - logged user.</param>
		public dravivioBikeList(dravivioUser owner)
			: base(owner)
		{
		}

		/// <summary>
		/// Called when [property changed].
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		override protected void propChanger_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Selection is fixed before observers of the base class see the change, so they never
			// see two selected bikes.
			CheckBikeSelection((dravivioBike)sender);
			base.propChanger_PropertyChanged(sender, e);
		}

		/// <summary>
		/// Inserts the item to list
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="item">The item.</param>
		override public void Insert(int index, dravivioBike item)
		{
			// Duplicates are ignored, so a bike appears in the list at most once.
			if (Contains(item) == true) return;
			base.Insert(index, item);
			//force checking selecting
			CheckBikeSelection(item);
		}

		/// <summary>
		/// Adds an item to the <see cref="IList" />.
		/// </summary>
		/// <param name="item">The object to add to the <see cref="IList" />.</param>
		override public void Add(dravivioBike item)
		{
			if (Contains(item) == true) return;
			base.Add(item);
			//force checking selecting
			CheckBikeSelection(item);
		}


		/// <summary>
		/// Removes the specified item from collection
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns>true on success</returns>
		public override bool Remove(dravivioBike item)
		{																	
			// Selection is rechecked after removal so another bike becomes selected if the removed
			// one was.
			if (base.Remove(item) == false) return false;
			//force checking selecting
			CheckBikeSelection(item);
			// store for delete later if off-line created
			if (item.CreatedLocaly == false)
				idsToDelete.Add(item.Id);
			//remove cache if exist
			if (ListOwner != null && string.IsNullOrEmpty(item.AvatarURL) == false)
				dravivioURLCache.LastInstance.DeleteURL(item.AvatarURL);
			// Bikes created locally were never on the server, so only the others are queued for a
			// server delete.
			return true;
		}



		/// <summary>
		/// Observer is notified when selected bike is changed.
		/// </summary>
		public event GenericValueChangedAction<dravivioBike> SelectedBikeChanged
		{
			add
			{
				_SelectedBikeChanged += value;
			}
			remove
			{
				_SelectedBikeChanged -= value;
			}
		}


		/// <summary>
		/// Impoertant method to check selected bikes
		/// </summary>
		/// <param name="bike">bike intedted to change checked state</param>
		private void CheckBikeSelection(dravivioBike bike)
		{
			//must be recursive
			if (recursiveLock == true) return;
			// Setting Selected below re-enters this method through propChanger_PropertyChanged;
			// the flag stops that nested call.
			recursiveLock = true;
			// how many bikes selected?
			int count = this.Count(s => s.Selected == true);
			//no selection
			if (count == 0)
			{
				// The bike is not in the list, e.g. it was just removed, so the first remaining
				// bike takes the selection.
				if (Contains(bike) == false)
				{
					if (Count > 0)
					{
						this[0].Selected = true;
					}
				}
				else
				{
					bike.Selected = true;
				}
			}
			//more then 1 selected
			else if (count > 1)
			{
				// The bike that just became selected wins and all others are cleared.
				if (bike.Selected == true)
				{
					foreach (dravivioBike b in this)
					{
						b.Selected = (b == bike);
					}
				}
				else
				{
					// The changed bike was not the selected one, so the earliest selected bike in
					// list order keeps the selection.
					dravivioBike firstSel = this.First(s => s.Selected);
					foreach (dravivioBike b in this)
					{
						b.Selected = (b == firstSel);
					}

				}
			}
			// Fires once per actual change, with the old bike, which may be null, and the new one.
			if (lastSelectedBike != SelectedBike)
			{
				dravivioBike oldBike = lastSelectedBike;
				lastSelectedBike = SelectedBike;
				CallEvent(_SelectedBikeChanged, oldBike, lastSelectedBike);
			}
			recursiveLock = false;
		}

		/// <summary>
		/// Gets the bike by ID.
		/// </summary>
		/// <param name="bikeID">The bike ID.</param>
		/// <returns></returns>
		public dravivioBike GetBikeByID(int bikeID)
		{
			// Returns null when no bike has the ID; with duplicate IDs the first in list order is
			// returned.
			if (this.Count(bike => bike.Id == bikeID) == 0) return null;
			return this.First(bike => bike.Id == bikeID);
		}


        /// <summary>
        /// ListOwner must not be null here or this throws.
        /// </summary>
        override protected bool ShouldSynchroizedSelf()
		{
			// when not logged yet, do not synchronize
			if (ListOwner.CreatedLocaly) return false;

			// have something to delete
			if (idsToDelete.Count > 0) return true;

			//has localy created object
			if (this.Count(obj => obj.CreatedLocaly) > 0) return true;

			// base ask
			return base.ShouldSynchroizedSelf();
		}

		/// <summary>
		/// Gets the synchronization period. "virtual" function called in base threadSafe constructor
		/// </summary>
		/// <value>
		/// The synchronization period.
		/// </value>
		public override TimeSpan SynchronizationPeriod
		{
			get
			{
				return TimeSpan.FromSeconds(SYNC_PERIOD_BIKES);
			}
		}


		/// <summary>
		/// Synchronize self.
		/// </summary>
		/// <returns>true on success</returns>
		override public bool SynchronizeSelf()
		{
            // The pending delete IDs are handed over as a copy just before each sync run.
            if(_synchronizer != null) ((dravivioBikeListSynchronizer)_synchronizer).SetUpIDsToDelete(idsToDelete.ToArray<int>());
			return base.SynchronizeSelf();
		}

	}
}
