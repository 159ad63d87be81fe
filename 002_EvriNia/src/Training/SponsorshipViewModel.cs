/*
 * Loads the sponsorship content for one training type and id and exposes it for binding. SetData
 * must run before loading, because DoLoad awaits the activity manager's GetSponsorship with the
 * stored values. A returned sponsorship sets IsReady and Text, and then sets ImageUrl or VideoUrl
 * according to its content type. Empty strings are stored as null. Unloading clears readiness and
 * both media URLs.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Training;
using EvriNia.Helper;

namespace EvriNia.Training
{
	public class SponsorshipViewModel : ViewModelBase
	{
		private dravivioTrainingType _type;
		private int _id;
		private alroVel.Activity.Sponsorship.dravivioSponsorship _sponsorship;
		private readonly dravivioActivityManager _activityManager;

		public SponsorshipViewModel(dravivioActivityManager activityManager)
		{
			_activityManager = activityManager;
		}


		#region Binding properties
		bool _isReady;

		public bool IsReady
		{
			get { return _isReady; }
			set
			{
				_isReady = value;
				NotifyOfPropertyChange("IsReady");
			}
		}


		private string _imageUrl;
		public string ImageUrl
		{
			get
			{
				return _imageUrl;
			}
			set
			{
				_imageUrl = StringHelper.EmptyToNull(value);
				NotifyOfPropertyChange("ImageUrl");
			}
		}

		private string _videoUrl;
		public string VideoUrl
		{
			get
			{
				return _videoUrl;
			}
			set
			{
				_videoUrl = StringHelper.EmptyToNull(value);
				NotifyOfPropertyChange("VideoUrl");
			}
		}


		string _text;
		public string Text
		{
			get { return _text; }
			set
			{
				_text = StringHelper.EmptyToNull(value);
				NotifyOfPropertyChange("Text");
			}
		}

		#endregion


		#region Methods
		public void SetData(dravivioTrainingType type, int id)
		{
			_type = type;
			_id = id;
		}

		/// <summary>
		/// Does nothing until a load has returned a sponsorship that has a sponsor URL.
		/// </summary>
		public void OpenWeb()
		{
			if (_sponsorship == null || string.IsNullOrEmpty(_sponsorship.SponsorUrl))
				return;

			OpenUriHelper.Open(_sponsorship.SponsorUrl);
		}

		protected override async void DoLoad()
		{
			_sponsorship = (await _activityManager.GetSponsorship(_type, _id));

			// With no sponsorship, IsReady stays false and the bound properties keep their current
			// values.
			if (_sponsorship == null)
				return;

			IsReady = true;
			Text = _sponsorship.Text;

			// Content types other than Image and Video leave both URLs untouched.
			switch (_sponsorship.ContentType)
			{
				case alroVel.Activity.Sponsorship.dravivioContentType.Image:
					ImageUrl = _sponsorship.ContentUrl;
					break;

				case alroVel.Activity.Sponsorship.dravivioContentType.Video:
					VideoUrl = _sponsorship.ContentUrl;
					break;
			}
		}

		protected override void DoUnload()
		{
			IsReady = false;
			ImageUrl = null;
			VideoUrl = null;
		}
		#endregion
	}
}
