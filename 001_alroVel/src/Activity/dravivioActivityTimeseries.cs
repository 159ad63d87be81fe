/*
 * Stores one attribute's samples at a fixed interval in a thread-safe stack, with the newest
 * sample on top. For XML, values are written oldest-first, and the attribute is written as an
 * integer id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;

namespace alroVel.Activity
{
	public class dravivioActivityTimeseries
    {
        #region Member variables
        private dravivioAttribute _attribute;
        private ConcurrentStack<float> _values;
        /// <summary>
        /// Interval is in milliseconds and defaults to one sample per second.
        /// </summary>
        private int _interval = INTERVAL;
        private const int INTERVAL = 1000;
        #endregion

        #region Properties
        [XmlIgnore]
        public dravivioAttribute Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public int AttributeId
        {
            // The attribute is serialized as its integer value, because the enum property itself
            // is ignored.
            get { return (int) _attribute; }
            set { _attribute = (dravivioAttribute) value; }
        }
        /// <summary>
        /// XmlSerializer omits Interval when it equals the default of 1000.
        /// </summary>
        [DefaultValue(INTERVAL)]
        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        [XmlIgnore]
        public TimeSpan Duration
        {
            // N samples span N-1 intervals; for example, 61 values at 1000 ms give 60 s. An empty
            // series gives zero rather than a negative span.
            get { return TimeSpan.FromMilliseconds(Math.Max(0, _values.Count - 1) * _interval); }
        }

        [XmlArrayItem(ElementName = "Value")]
        public float[] SerializeValues
        {
            // Stack enumeration runs newest-first, so it is reversed to give chronological order.
            get { return _values.Reverse().ToArray(); }
            // Deserialization hands the whole array to this setter. PushRange leaves the last
            // element on top, matching the order that AddValue produces. The values are appended
            // to any already present.
            set { AddValueRange(value); }
        }

        [XmlIgnore]
        public ConcurrentStack<float> Values
        {
            // The live stack is returned, not a copy.
            get { return _values; }
        }
        #endregion

        #region Constructors
        public dravivioActivityTimeseries()
        {
            _values = new ConcurrentStack<float>();
        }

        public dravivioActivityTimeseries(dravivioAttribute attribute) : this()
        {
            _attribute = attribute;
        }
        #endregion

        #region Methods
        public void AddValue(float value)
        {
            _values.Push(value);
        }

        public void AddValueRange(float[] values)
        {
            _values.PushRange(values);
        }

        public void AddValueRange(IEnumerable<float> values)
        {
            _values.PushRange(values.ToArray());
        }
        #endregion
    }
}
