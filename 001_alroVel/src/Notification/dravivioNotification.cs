/*
 * Holds one notification's identity, display text, timing and read state, raising change notices
 * through Set for the stored fields. Read state is split between IsRead and IsReadLocal, and the
 * derived IsReadAny is recomputed whenever either of them actually changes. The two flags also
 * decide ShouldSynchronizeSelf, while UniqueId pairs Id with TypeId so that notifications can be
 * matched across lists.
 */
namespace alroVel.Notification
{
    using System;
    using System.Xml.Serialization;
    using Synchronization;

    public class dravivioNotification : dravivioStorableObject
    {
        [XmlAttribute, dravivioSynchronizationMark(false)]
        public int Id { get; set; }

        [XmlAttribute, dravivioSynchronizationMark(false)]
        public int TypeId { get; set; }

        /// <summary>
        /// The enum is a plain cast of TypeId in both directions, so an integer with no matching
        /// enum member still round-trips unchanged.
        /// </summary>
        [XmlIgnore, dravivioSynchronizationMark(false)]
        public dravivioNotificationType Type
        {
            get
            {
                return (dravivioNotificationType)TypeId;
            }
            set
            {
                TypeId = (int)value;
            }
        }

        /// <summary>
        /// A new value is built on each read; UniqueIdEquals compares these values with Equals and
        /// not by reference.
        /// </summary>
        [XmlIgnore]
        public dravivioNotificationUniqueId UniqueId
        {
            get
            {
                return new dravivioNotificationUniqueId(Id, TypeId);
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set { Set(ref _title, value); }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            set { Set(ref _text, value); }
        }

        private DateTime _created;
        [XmlAttribute]
        public DateTime Created
        {
            get { return _created; }
            set { Set(ref _created, value); }
        }

        private DateTime _activeTo;
        [XmlAttribute]
        public DateTime ActiveTo
        {
            get { return _activeTo; }
            set { Set(ref _activeTo, value); }
        }

        private bool _isRead;
        [XmlAttribute]
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                // Set reports whether the value changed; when it did not, the flags and IsReadAny
                // are left as they are.
                if (!Set(ref _isRead, value))
                {
                    return;
                }

                // Once IsRead is true the local flag is cleared, so ShouldSynchronizeSelf turns
                // false. ResetIsReadAny must still run afterwards, because clearing IsRead changes
                // nothing in IsReadLocal and would otherwise leave IsReadAny stale.
                if (_isRead)
                {
                    IsReadLocal = false;
                }
                ResetIsReadAny();
            }
        }

        private bool _isReadLocal;
        [XmlAttribute, dravivioSynchronizationMark(false)]
        public bool IsReadLocal
        {
            get { return _isReadLocal; }
            set
            {
                if (!Set(ref _isReadLocal, value))
                {
                    return;
                }

                ResetIsReadAny();
            }
        }

        private bool _isReadAny;
        [XmlIgnore]
        public bool IsReadAny
        {
            get { return _isReadAny; }
            private set { Set(ref _isReadAny, value); }
        }

        private string _value;
        public string Value
        {
            get { return _value; }
            set { Set(ref _value, value); }
        }

        private string _webUrl;
        public string WebUrl
        {
            get { return _webUrl; }
            set { Set(ref _webUrl, value.EmptyToNull()); }
        }

        private string _logoUrl;
        public string LogoUrl
        {
            get { return _logoUrl; }
            set { Set(ref _logoUrl, value.EmptyToNull()); }
        }

        /// <summary>
        /// True only for a local read that IsRead does not yet reflect. Example: IsReadLocal true
        /// and IsRead false give true; setting IsRead true then clears IsReadLocal and gives false,
        /// while IsReadAny stays true.
        /// </summary>
        public bool ShouldSynchronizeSelf()
        {
            return IsReadLocal && !IsRead;
        }

        public bool UniqueIdEquals(dravivioNotification other)
        {
            return Equals(this.UniqueId, other.UniqueId);
        }

        public void Update(dravivioNotification n)
        {
            dravivioUpdateHelper.UpdateFromObject(this, n);
        }

        private void ResetIsReadAny()
        {
            IsReadAny = (IsRead || IsReadLocal);
        }
    }
}
