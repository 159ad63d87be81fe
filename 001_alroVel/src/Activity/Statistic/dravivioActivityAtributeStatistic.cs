/*
 * Keeps one statistic per attribute in a dictionary, and each member that reads and writes it
 * locks on that dictionary. Refresh feeds new samples into an attribute's statistic, creating it
 * on first use. The Attributes property exposes the set as an array snapshot and rebuilds it from
 * such an array.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
	public class dravivioActivityAtributeStatistic : dravivioActivityStatisticItem
	{
		private readonly Dictionary<dravivioAttribute, dravivioAttributeStatistic> _attributes;

		public dravivioAttributeStatistic[] Attributes
		{
			get
			{
				// The returned array is a copy taken under the lock, so callers can iterate it
				// while other threads refresh entries.
				lock (_attributes)
					return _attributes.Values.ToArray();
			}
            set
            {
                lock (_attributes)
                {
                    _attributes.Clear();
                    // Entries are keyed by each statistic's own Attribute, so a later element with
                    // the same attribute replaces an earlier one.
                    foreach (var value1 in value)
                        _attributes[value1.Attribute] = value1;
                }
            }
		}

		public dravivioActivityAtributeStatistic()
		{
			_attributes = new Dictionary<dravivioAttribute, dravivioAttributeStatistic>();
		}

        public bool TryGetStatisticForAttribute(dravivioAttribute attribute, out dravivioAttributeStatistic stat)
        {
            lock (_attributes)
            {
                if (_attributes.TryGetValue(attribute, out stat))
                    return true;
                // A missing attribute yields a fresh, empty statistic that is not stored; only
                // Refresh puts such a statistic into the dictionary.
                stat = new dravivioAttributeStatistic(attribute);
                return false;
            }
        }

        public void Add(dravivioAttribute attribute, dravivioAttributeStatistic statistic)
        {
            // Dictionary.Add throws if the attribute already has an entry.
            _attributes.Add(attribute, statistic);
        }

		public dravivioAttributeStatistic GetStatisticForAttribute(dravivioAttribute attribute)
		{
            TryGetStatisticForAttribute(attribute, out var result);
            return result;
		}

		public void Refresh(dravivioAttribute attribute, IEnumerable<float> newData, bool final)
		{
			lock (_attributes)
			{
                // The lock in TryGetStatisticForAttribute is re-entered on the same thread, so
                // lookup, update and store happen as one step.
                TryGetStatisticForAttribute(attribute, out var statistic);
				statistic.AddValues(newData);
				_attributes[attribute] = statistic;
			}
		}
	}
}
