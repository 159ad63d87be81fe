/*
 * Running sum, count, minimum and maximum of one attribute's samples, with an average that is
 * either stored explicitly or computed from the sum and count. The constructor seeds max, min and
 * avg with extreme sentinels, so the first sample replaces them, and the getters report 0 while a
 * sentinel is still in place. Because this is a struct, AddValues only changes the copy it is
 * called on.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
    public struct dravivioAttributeStatistic
    {
        /// <summary>
        /// Atrybut danych z którego są wykonywane obliczania
        /// </summary>
        private dravivioAttribute _attribute;

        /// <summary>
        /// Suma wszystkich przefiltrowanych wartości
        /// </summary>
        private float _sum;

        /// <summary>
        /// Liczba przefiltrowanych wartości
        /// </summary>
        private int _count;

        /// <summary>
        /// Maksymalna wartość
        /// </summary>
        private float _max;

        /// <summary>
        /// Minimalna wartość
        /// </summary>
        private float _min;

        /// <summary>
        /// Średnia wartość
        /// </summary>
        private float _avg;

        /// <summary>
        /// Atrybut danych z którego są wykonywane obliczania
        /// </summary>
        public dravivioAttribute Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        public float Sum
        {
            get { return _sum; }
            set { _sum = value; }
        }

        public int Count
        {
            get
            {
                return _count;
            }
            set
            {
                _count = value;
            }
        }

        public float Max
        {
            get
            {
                // float.MinValue means no sample has been seen yet, so 0 is returned instead.
                if (_max != float.MinValue)
                    return _max;
                return 0;
            }
            set
            {
                _max = value;
            }
        }

        public float Min
        {
            get
            {
                // float.MaxValue means no sample has been seen yet, so 0 is returned instead.
                if (_min != float.MaxValue)
                    return _min;
                return 0;
            }
            set
            {
                _min = value;
            }
        }

        public float Avg
        {
            get
            {
                return _avg;
            }
            set
            {
                _avg = value;
            }
        }

        /// <summary>
        /// A stored Avg wins. Otherwise the result is sum over count; for example, 450 over 3 gives
        /// 150. With no samples it returns 0.
        /// </summary>
        public float Average
        {
            get
            {
                if (_avg != float.MinValue)
                    return _avg;

                if (_count != 0)
                    return _sum / (float)_count;
                return 0;
            }
        }

        /// <summary>
        /// Only this constructor sets the sentinels. A default struct starts with 0 in every field,
        /// so there Average returns the stored 0 instead of sum over count.
        /// </summary>
        public dravivioAttributeStatistic(dravivioAttribute attribute)
        {
            _attribute = attribute;
            _max = float.MinValue;
            _min = float.MaxValue;
            _avg = float.MinValue;
            _sum = 0;
            _count = 0;
        }

        /// <summary>
        /// Null throws and NaN samples are skipped without being counted. For example, [100, NaN,
        /// 200] gives count 2, sum 300, max 200 and min 100.
        /// </summary>
        public void AddValues(IEnumerable<float> values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            var en = values.GetEnumerator();
            while (en.MoveNext())
            {
                if (Single.IsNaN(en.Current))
                    continue;
                _count++;
                _sum += en.Current;
                _max = Math.Max(_max, en.Current);
                _min = Math.Min(_min, en.Current);
            }
        }
    }
}
