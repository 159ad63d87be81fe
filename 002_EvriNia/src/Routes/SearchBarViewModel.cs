using Caliburn.Micro;
using alroVel.Route;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
	/// <summary>
	/// Contains search bar view model
	/// </summary>
	/// <seealso cref="Caliburn.Micro.ViewAware" />
	/// <seealso cref="Caliburn.Micro.IHandle{SearchingStartedMessage}" />
	/// <seealso cref="Caliburn.Micro.IHandle{SearchingStoppedMessage}" />
	/// <seealso cref="Caliburn.Micro.IHandle{ForceSearchMessage}" />
	public class SearchBarViewModel : ViewAware
		, IHandle<SearchingStartedMessage>
		, IHandle<SearchingStoppedMessage>
		, IHandle<ForceSearchMessage>
	{
		/// <summary>
		/// Shared event aggregator; search, sort and cancel requests leave this view model only as
		/// published messages.
		/// </summary>
		private readonly IEventAggregator _messenger;
		/// <summary>
		/// One request object backs every filter property, so each setter writes straight into it
		/// and Search sends the whole thing.
		/// </summary>
		private readonly dravivioRouteFindRequest _request;
		private SortedBy _sortedBy;
		private bool _searching;
		private bool _showRouteNameError;
		private bool _showMapButton;


		/// <summary>
		/// Initializes a new instance of the <see cref="SearchBarViewModel"/> class.
		/// </summary>
		/// <param name="showMapButton">if set to <c>true</c> [show map button].</param>
		public SearchBarViewModel(bool showMapButton)
		{
			_messenger = IoC.Get<IEventAggregator>();
			_request = new dravivioRouteFindRequest();
			// Name is the initial sort order until the view changes SortedBy.
			_sortedBy = SortedBy.Name;

			ShowMapButton = showMapButton;
		}

		/// <summary>
		/// Gets or sets a value indicating whether to [show route name error].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show route name error]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowRouteNameError
		{
			get { return _showRouteNameError; }
			set
			{
				_showRouteNameError = value;
				this.NotifyOfPropertyChange(() => ShowRouteNameError);
			}
		}


		/// <summary>
		/// Gets the country options.
		/// </summary>
		/// <value>
		/// The country options.
		/// </value>
		public IEnumerable<VTCountry> CountryOptions
		{
			get
			{
				// Undefined comes first so the list always offers a "no country" choice, followed
				// by the real countries sorted by name.
				yield return VTCountry.Undefined;
				foreach (VTCountry c in VTCountries.All.Values.OrderBy(a => a.Name))
				{
					yield return c;
				}
			}
		}

		/// <summary>
		/// Gets or sets the sorted by.
		/// </summary>
		/// <value>
		/// The sorted by.
		/// </value>
		public SortedBy SortedBy
		{
			get { return _sortedBy; }
			set
			{
				_sortedBy = value;
				this.NotifyOfPropertyChange(() => SortedBy);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SearchBarViewModel"/> is searching.
		/// </summary>
		/// <value>
		///   <c>true</c> if searching; otherwise, <c>false</c>.
		/// </value>
		public bool Searching
		{
			get { return _searching; }
			set
			{
				if (_searching != value)
				{
					_searching = value;
					NotifyOfPropertyChange(() => Searching);
				}
			}
		}

		/// <summary>
		/// Gets or sets route name.
		/// </summary>
		/// <value>
		/// The name of the route.
		/// </value>
		public string RouteName
		{
			get { return _request.Name; }
			set
			{
				_request.Name = value;
				this.NotifyOfPropertyChange(() => RouteName);
			}
		}

		/// <summary>
		/// Gets or sets length from (in km).
		/// </summary>
		/// <value>
		/// The length from (in km).
		/// </value>
		public float LengthKmFrom
		{
			// The request stores length in metres and the view works in kilometres, so 12.5 km in
			// the box is kept as 12500 in the request.
			get { return _request.LengthFrom / 1000; }
			set
			{
				// Converts kilometres to metres; the getter divides by 1000, so a set followed by
				// a get gives back the same value.
				_request.LengthFrom = value * 1000;
				this.NotifyOfPropertyChange(() => LengthKmFrom);
			}
		}

		/// <summary>
		/// Gets or sets length to.
		/// </summary>
		/// <value>
		/// The length to.
		/// </value>
		public float LengthKmTo
		{
			get { return _request.LengthTo / 1000; }
			set
			{
				_request.LengthTo = value * 1000;
				this.NotifyOfPropertyChange(() => LengthKmTo);
			}
		}

		/// <summary>
		/// Gets or sets climb from.
		/// </summary>
		/// <value>
		/// The climb from.
		/// </value>
		public float ClimbFrom
		{
			get { return _request.ClimbFrom; }
			set
			{
				_request.ClimbFrom = value;
				this.NotifyOfPropertyChange(() => ClimbFrom);
			}
		}

		/// <summary>
		/// Gets or sets climb to.
		/// </summary>
		/// <value>
		/// The climb to.
		/// </value>
		public float ClimbTo
		{
			get { return _request.ClimbTo; }
			set
			{
				_request.ClimbTo = value;
				this.NotifyOfPropertyChange(() => ClimbTo);
			}
		}

		/// <summary>
		/// Gets or sets average slope from.
		/// </summary>
		/// <value>
		/// The average slope from.
		/// </value>
		public float AvgSlopeFrom
		{
			get { return _request.AvgSlopeFrom; }
			set
			{
				_request.AvgSlopeFrom = value;
				this.NotifyOfPropertyChange(() => AvgSlopeFrom);
			}
		}

		/// <summary>
		/// Gets or sets average slope to.
		/// </summary>
		/// <value>
		/// The average slope to.
		/// </value>
		public float AvgSlopeTo
		{
			get { return _request.AvgSlopeTo; }
			set
			{
				_request.AvgSlopeTo = value;
				this.NotifyOfPropertyChange(() => AvgSlopeTo);
			}
		}

		/// <summary>
		/// Gets or sets max slope from.
		/// </summary>
		/// <value>
		/// The max slope from.
		/// </value>
		public float MaxSlopeFrom
		{
			get { return _request.MaxSlopeFrom; }
			set
			{
				_request.MaxSlopeFrom = value;
				this.NotifyOfPropertyChange(() => MaxSlopeFrom);
			}
		}

		/// <summary>
		/// Gets or sets max slope to.
		/// </summary>
		/// <value>
		/// The max slope to.
		/// </value>
		public float MaxSlopeTo
		{
			get { return _request.MaxSlopeTo; }
			set
			{
				_request.MaxSlopeTo = value;
				this.NotifyOfPropertyChange(() => MaxSlopeTo);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is certified.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is certified; otherwise, <c>false</c>.
		/// </value>
		public bool IsCertified
		{
			get { return _request.IsCertified; }
			set
			{
				_request.IsCertified = value;
				this.NotifyOfPropertyChange(() => IsCertified);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance has video.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has video; otherwise, <c>false</c>.
		/// </value>
		public bool HasVideo
		{
			get { return _request.HasVideo; }
			set
			{
				_request.HasVideo = value;
				this.NotifyOfPropertyChange(() => HasVideo);
			}
		}

		/// <summary>
		/// Gets or sets the rating.
		/// </summary>
		/// <value>
		/// The rating.
		/// </value>
		public int Rating
		{
			get { return _request.Rating; }
			set
			{
				_request.Rating = value;
				this.NotifyOfPropertyChange(() => Rating);
			}
		}

		/// <summary>
		/// Gets or sets the country.
		/// </summary>
		/// <value>
		/// The country.
		/// </value>
		public VTCountry Country
		{
			get 
			{
				// Undefined is handled here because it is not looked up in VTCountries.All, and
				// the lookup is keyed by code.
				if (_request.CountryCode == VTCountryCode.Undefined)
				{
					return VTCountry.Undefined;
				}

				// Any other code must be present in VTCountries.All, otherwise the dictionary
				// indexer throws.
				return VTCountries.All[_request.CountryCode]; 
			}
			set
			{
				// Only the code is kept; the getter rebuilds the country object from it each time.
				_request.CountryCode = value.Code;
				this.NotifyOfPropertyChange(() => Country);
			}
		}

		/// <summary>
		/// Gets or sets the name of the author.
		/// </summary>
		/// <value>
		/// The name of the author.
		/// </value>
		public string AuthorName
		{
			get { return _request.Owner; }
			set
			{
				_request.Owner = value;
				this.NotifyOfPropertyChange(() => AuthorName);
			}
		}


		/// <summary>
		/// Gets or sets a value indicating whether to [show map button].
		/// </summary>
		/// <value>
		///   <c>true</c> if [show map button]; otherwise, <c>false</c>.
		/// </value>
		public bool ShowMapButton
		{
			get { return _showMapButton; }
			set
			{
				_showMapButton = value;
				this.NotifyOfPropertyChange(() => ShowMapButton);
			}
		}

		/// <summary>
		/// Opens the map.
		/// </summary>
		public void OpenMap()
		{
			// Not forced, but asks for the map, so the same filters are sent with the map flag
			// set.
			Search(false, true);
		}

		/// <summary>
		/// Searches for specified forced.
		/// </summary>
		/// <param name="forced">if set to <c>true</c> [forced].</param>
		/// <param name="forceMap">if set to <c>true</c> [force map].</param>
		public void Search(bool forced, bool forceMap = false)
		{
			// The request object itself goes into the message rather than a snapshot, so later
			// edits to the filters are visible through it.
			_messenger.PublishOnUIThread(new SearchRoutesMessage(_sortedBy, _request, forced, forceMap));
		}

		/// <summary>
		/// Starts searching.
		/// </summary>
		public void Search()
		{
			// A name of one or two characters is rejected, while an empty name is allowed and
			// means no name filter. For example "ab" shows the error and "abc" searches.
			ShowRouteNameError = !String.IsNullOrEmpty(RouteName) && RouteName.Length < 3;

			// When the name is too short nothing is published and only the error is shown.
			if (ShowRouteNameError)
			{
				return;
			}

			Search(false);
		}

		/// <summary>
		/// Stops the searching.
		/// </summary>
		public void Cancel()
		{
			_messenger.PublishOnUIThread(new CancelSearchingMessage());
		}

		/// <summary>
		/// Sorts this instance.
		/// </summary>
		public void Sort()
		{
			_messenger.PublishOnUIThread(new SortBrowseRoutesMessage(_sortedBy));
		}

		/// <summary>
		/// Keyups the specified e.
		/// </summary>
		/// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
		public void KeyUp(KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				Search();
			}
		}

		/// <summary>
		/// Routes the name changed.
		/// </summary>
		/// <param name="e">The <see cref="TextChangedEventArgs"/> instance containing the event data.</param>
		public void RouteNameChanged(System.Windows.Controls.TextChangedEventArgs e)
		{
			// The error is only re-checked while it is showing, so typing never raises it; only
			// Search can do that.
			if (!ShowRouteNameError)
			{
				return;
			}

			// Reads the text box directly because the bound RouteName may not yet hold the latest
			// text when this event fires.
			int length = (e.Source as System.Windows.Controls.TextBox).Text.Length;

			// Uses the same rule as Search: the error stays while the length is 1 or 2 and clears
			// at 0 or at 3 and above.
			ShowRouteNameError = length > 0 && length < 3;			
		}

		/// <summary>
		/// Subscribes the messenger.
		/// </summary>
		public void Subscribe()
		{
			// Needed before the searching state and forced-search messages reach this instance;
			// pair every call with Unsubscribe.
			_messenger.Subscribe(this);
		}

		/// <summary>
		/// Unsubscribes the messenger.
		/// </summary>
		public void Unsubscribe()
		{
			_messenger.Unsubscribe(this);
		}

		#region IHandle<SearchingStartedMessage>
		/// <summary>
		/// Handles the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Handle(SearchingStartedMessage message)
		{
			Searching = true;
		}
		#endregion

		#region IHandle<SearchingStoppedMessage>
		/// <summary>
		/// Handles the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Handle(SearchingStoppedMessage message)
		{
			Searching = false;
		}
		#endregion

		#region IHandle<ForceSearchMessage>
		/// <summary>
		/// Handles the specified message.
		/// </summary>
		/// <param name="message">The message.</param>
		public void Handle(ForceSearchMessage message)
		{
			// A forced search bypasses the route-name length check done in the parameterless
			// Search.
			Search(true);
		}
		#endregion
	}
}
