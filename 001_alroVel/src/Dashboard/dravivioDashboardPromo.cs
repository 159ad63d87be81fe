/*
 * Holds one dashboard promo as an XML-serialisable object whose setters go through the base
 * class's Set. Id, TypeStr, Created and ActiveTo are written as XML attributes, and Title, ImgUrl,
 * Link and ActionValue as elements; Type and TitleVisible are computed on each read and are left
 * out of XML.
 */
namespace alroVel.Dashboard
{
	using System;
	using System.Net.Json;
	using System.Xml.Serialization;

	public class dravivioDashboardPromo : dravivioPropertyChangeNotificator
	{
		[XmlAttribute]
		public int Id { get; set; }


		string _typeStr;
		[XmlAttribute]
		public string TypeStr
		{
			get { return _typeStr; }
			set { Set(ref _typeStr, value); }
		}


		/// <summary>
		/// Parses TypeStr case-insensitively on every read, so any casing of a member name matches;
		/// a null or unmatched string gives Unknown.
		/// </summary>
		[XmlIgnore]
		public dravivioDashboardPromoType Type
		{
			get
			{
				dravivioDashboardPromoType enumItem;
				if (Enum.TryParse(_typeStr, true, out enumItem))
				{
					return enumItem;
				}
				return dravivioDashboardPromoType.Unknown;
			}
		}

		string _title;
		public string Title
		{
			get { return _title; }
			set { Set(ref _title, value); }
		}

		DateTime _created;
		[XmlAttribute]
		public DateTime Created
		{
			get { return _created; }
			set { Set(ref _created, value); }
		}

		DateTime _activeTo;
		[XmlAttribute]
		public DateTime ActiveTo
		{
			get { return _activeTo; }
			set { Set(ref _activeTo, value); }
		}

		private string _imgUrl;
		public string ImgUrl
		{
			get { return _imgUrl; }
			set { Set(ref _imgUrl, value.EmptyToNull()); }
		}

		private string _link;
		public string Link
		{
			get { return _link; }
			set { Set(ref _link, value.EmptyToNull()); }
		}

		string _actionvalue;
		public string ActionValue
		{
			get { return _actionvalue; }
			set { Set(ref _actionvalue, value); }
		}


		/// <summary>
		/// False for both null and empty titles.
		/// </summary>
		[XmlIgnore]
		public bool TitleVisible
		{
			get
			{
				return !string.IsNullOrEmpty(Title);
			}
		}
	}
}
