/*
 * Data classes for route split results, with their scalar values written as XML attributes. Each
 * user entry stores its time in milliseconds and keeps a TimeSpan copy that is updated whenever
 * TimeMs is set. Highlight and Time are left out of the XML.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
namespace alroVel.Route.SplitResult
{
    public class dravivioUserSplitResult
    {
        private int _timeMs;
        private TimeSpan _time;

        [XmlAttribute]
        public int Position { get; set; }

        [XmlAttribute]
        public int TimeMs
        {
            get { return this._timeMs; }
            set
            {
                // Both fields start at zero, so returning early on an unchanged value keeps Time
                // in step with TimeMs. For example, 83450 gives 00:01:23.450.
                if (this._timeMs == value)
                {
                    return;
                }
                this._timeMs = value;
                this._time = TimeSpan.FromMilliseconds(this._timeMs);
            }
        }

        [XmlIgnore]
        public TimeSpan Time { get { return this._time; } }

        [XmlAttribute]
        public int UserId { get; set; }

        [XmlAttribute]
        public string UserName { get; set; }

        [XmlAttribute]
        public string UserAvatarURL { get; set; }

        /// <summary>
        /// Not serialized; it is only in-memory state.
        /// </summary>
        [XmlIgnore]
        public bool Highlight { get; set; }
    }


    public class dravivioRouteSplitResult
    {
        [XmlAttribute]
        public int Distance { get; set; }

        [XmlAttribute]
        public string SplitName { get; set; }

        /// <summary>
        /// Has no attribute mapping, so it is serialized as a child element holding the user
        /// entries.
        /// </summary>
        public dravivioUserSplitResult[] UserResults { get; set; }
   }
}
