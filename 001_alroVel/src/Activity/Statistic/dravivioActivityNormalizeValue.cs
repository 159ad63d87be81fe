/*
 * Computes a smoothed intensity value for one attribute's samples, along with the share of zero
 * samples. Each call to Refresh moves a rolling window over the samples. For every full window, it
 * adds the fourth power of the window's mean to a running sum. NormalizedValue is the fourth root
 * of the average of those terms, and the state carries across calls, so data can arrive in chunks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;

namespace alroVel.Activity.Statistic
{
	public class dravivioActivityNormalizeValue : dravivioActivityStatisticItem
	{
		private List<float> _lastValues = new List<float>();
		private int _normalizeWindow;
		private dravivioAttribute _attribute;
		private double _sum;
		public dravivioAttribute Attribute
		{
			get { return _attribute; }
			set { _attribute = value; }
		}
		[XmlElement(Type = typeof (dravivioTimeSpanXmlWrapper))]
		public TimeSpan ZeroValueTime
		{
			// The zero-sample count is exposed as that many seconds, and setting it truncates to
			// whole seconds.
			get { return TimeSpan.FromSeconds(zeroTime); }
			set { zeroTime = (int) value.TotalSeconds; }
		}

		public float ZeroValueTimePercent
		{
			get { return _zeroPerc; }
			set { _zeroPerc = value; }
		}
		public double NormalizedValue
		{
			get { return _normalizedValue; }
            set { _normalizedValue = value; }
		}
		private int zeroTime, _countedValues;
		private double _normalizedValue;
		private float _zeroPerc;

		public dravivioActivityNormalizeValue()
		{
		}

		/// <summary>
		/// The initial series is processed at once, so a new instance already holds results.
		/// </summary>
		public dravivioActivityNormalizeValue(dravivioAttribute atribute, IEnumerable<float> timeSerie, int normalizeWindow = 30)
		{
			_normalizeWindow = normalizeWindow;
			_attribute = atribute;
			Refresh(timeSerie.ToArray(), false);
		}

		public override void Refresh(float[] newData, bool final)
		{
		    for (var i = 0; i < newData.Length; i++)
		    {
		        // NaN samples enter the window as 0.
		        if (float.IsNaN(newData[i]))
		            _lastValues.Add(0f);
		        else
		            _lastValues.Add(newData[i]);
		        if (_lastValues.Count > _normalizeWindow)
		            _lastValues.RemoveAt(0);
		        if (_lastValues.Count == _normalizeWindow)
		        {
		            double sum = _lastValues.Sum();
		            // The divisor is the literal 30, not _normalizeWindow. With the default window
		            // of 30, a window summing to 600 adds 20^4 = 160000.
		            _sum += Math.Pow(Math.Abs(sum/30), 4);
		        }
		        // NaN compares false here, so NaN samples are not counted as zero time even though
		        // they are stored as 0.
		        if (newData[i] <= 0f)
		        {
		            zeroTime++;
		        }
		        _countedValues++;
		        // The share of zero samples among all counted so far, this one included.
		        _zeroPerc = zeroTime/(float) _countedValues*100;
		    }
		    // Until the first full window, NormalizedValue keeps its previous value.
		    if (_countedValues < _normalizeWindow)
		        return;
		    // The number of full windows so far is _countedValues - window + 1. For example, with
		    // a window of 30 and 40 samples there are 11 windows, and the result is the fourth
		    // root of _sum / 11.
		    _normalizedValue = Math.Pow(_sum/(_countedValues - _normalizeWindow + 1), 0.25);
		}
	}
}
