/*
 * Wraps a TimeSpan so XmlSerializer writes it as XML text in xs:duration form, with implicit
 * conversions in both directions.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace alroVel.IO
{
    /// <summary>
    /// Lets XmlSerializer write a TimeSpan member as an ISO 8601 duration:
    /// [XmlElement(Type = typeof(dravivioTimeSpanXmlWrapper))].
    /// </summary>
    public class dravivioTimeSpanXmlWrapper
    {
        private TimeSpan value;

        /// <summary>
        /// Parameterless constructor required by XmlSerializer.
        /// </summary>
        public dravivioTimeSpanXmlWrapper() { }

        public dravivioTimeSpanXmlWrapper(TimeSpan value)
        {
            this.value = value;
        }

        [XmlText]
        public string Value
        {
            // XmlConvert gives e.g. PT1H30M for 90 minutes.
            get { return XmlConvert.ToString(value); }
            // Empty or missing text reads as zero.
            set { this.value = string.IsNullOrEmpty(value) ? TimeSpan.Zero : XmlConvert.ToTimeSpan(value); }
        }

        public static implicit operator TimeSpan(dravivioTimeSpanXmlWrapper w)
        {
            // A null wrapper, such as one for an absent element, converts to zero.
            return w == null ? TimeSpan.Zero : w.value;
        }

        public static implicit operator dravivioTimeSpanXmlWrapper(TimeSpan t)
        {
            return new dravivioTimeSpanXmlWrapper(t);
        }
    }
}
