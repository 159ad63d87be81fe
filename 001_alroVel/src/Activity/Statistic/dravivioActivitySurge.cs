using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
    /// <summary>
    /// Counts runs of at least 3 consecutive samples inside [From, To). After each counted run, the
    /// next run can only start once the value falls below From by at least _coe.
    /// </summary>
    public class dravivioActivitySurge : dravivioActivityStatisticItem
    {
        /// <summary>
        /// Używany atrybut do wyłapywania surgesów
        /// </summary>
        private dravivioAttribute _attribute;

        /// <summary>
        /// Od jakiej wartości zaczynamy uznawać to za surge
        /// </summary>
        private float _from;

        /// <summary>
        /// Do jakiej wartości uznajemy za surge
        /// </summary>
        private float _to;

        /// <summary>
        /// Max spadek zaliczany do surge
        /// </summary>
        private float _coe;

        /// <summary>
        /// Czy szukamy spadku
        /// </summary>
        private bool _isLookingForDrop;

        /// <summary>
        /// Ostatnia wartość atrybutu
        /// </summary>
        private double _lastAtrVal;

        /// <summary>
        /// Liczba znalezionych surgesów
        /// </summary>
        private int _surgesCount;

        /// <summary>
        /// Liczba kolejnych dodatnich wartości z przedziału
        /// </summary>
        private int _surgePiecesCount;

        public dravivioActivitySurge()
        {

        }

        /// <summary>
        /// Od jakiej wartości zaczynamy uznawać to za surge
        /// </summary>
        public float From
        {
            get { return _from; }
            set { _from = value; }
        }

        /// <summary>
        /// Do jakiej wartości uznajemy za surge
        /// </summary>
        public float To
        {
            get { return _to; }
            set { _to = value; }
        }

        /// <summary>
        /// Używany atrybut do wyłapywania surgesów
        /// </summary>
        public dravivioAttribute Attribute
        {
            get { return _attribute; }
            set { _attribute = value; }
        }

        /// <summary>
        /// Liczba znalezionych surgesów
        /// </summary>
        public int SurgesCount
        {
            get { return _surgesCount; }
            set { _surgesCount = value; }
        }

        public override void Refresh(float[] newData, bool final)
        {
            //Szukanie surgesów
            for (int i = 0; i < newData.Length; i++)
            {
                double atrVal = newData[i];
                if (!_isLookingForDrop && atrVal >= _from && atrVal < _to)
                {
                    _surgePiecesCount++;
                    _lastAtrVal = atrVal;
                }
                else if (_isLookingForDrop && (atrVal + _coe) <= _from)
                {
                    _isLookingForDrop = false;
                }
                else if (!_isLookingForDrop)
                {
                    if (_surgePiecesCount >= 3)
                    {
                        _surgesCount++;
                        _isLookingForDrop = true;
                        // The index is stepped back so the sample that ended the run is checked
                        // again against the drop condition.
                        i--;
                    }
                    _surgePiecesCount = 0;
                    _lastAtrVal = 0;
                }
            }
            // A run still open at the end of the data counts only when final is set. The
            // non-short-circuit & still yields the correct boolean result.
            if (_surgePiecesCount >= 3 & final)
                _surgesCount++;
        }

        /// <summary>
        /// Note the order of the arguments: max becomes the upper bound To and min becomes the
        /// lower bound From.
        /// </summary>
        public dravivioActivitySurge(dravivioAttribute attribute, IEnumerable<float> timeSeries, float max, float min, bool final, float coe = 0.1f)
        {
            this._coe = coe;
            this._from = min;
            this._to = max;
            this._attribute = attribute;
            Refresh(timeSeries.ToArray(), final);
        }
    }
}
