/*
 * Finds the highest mean of any run of consecutive samples whose length equals the number of
 * seconds in Interval. Refresh keeps that many recent samples and their running sum, and it tracks
 * the largest sum seen. The state persists, so data can arrive in several calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.IO;

namespace alroVel.Activity.Statistic
{
	public class dravivioActivityPeakValue : dravivioActivityStatisticItem
	{
		private List<float> _countedItems = new List<float>();
		private dravivioAttribute _attribute;
		private TimeSpan _interval;
		private double _avgSum;
		private double _maxAvgSum;
		private double _peakValue;

		public dravivioActivityPeakValue()
		{
		}

		public dravivioActivityPeakValue(dravivioAttribute attribute, IEnumerable<float> timeSeries, TimeSpan interval)
		{
			_attribute = attribute;
			_interval = interval;
			Refresh(timeSeries.ToArray(), false);
		}
		
		public double PeakValue
		{
			get { return _peakValue; }
            set { _peakValue = value; }
		}
		[XmlElement(Type = typeof(dravivioTimeSpanXmlWrapper))]
		public TimeSpan Interval
		{
			get { return _interval; }
            set { _interval = value; }
		}
		public dravivioAttribute Attribute
		{
			get { return _attribute; }
            set { _attribute = value; }
		}
		public override void Refresh(float[] newData, bool final)
		{
		    for (var i = 0; i < newData.Length; i++)
		    {
		        // Once the window is full, each new sample is added and the oldest is subtracted,
		        // so the window length stays fixed. For example, with Interval 3 s and samples 1,
		        // 2, 6, 3, the sums are 9 and then 11, so PeakValue is 11/3.
		        if (_countedItems.Count >= _interval.TotalSeconds)
		        {
		            _avgSum += float.IsNaN(newData[i]) ? 0 : newData[i];
		            _avgSum -= _countedItems[0];
		            _countedItems.RemoveAt(0);
		            _countedItems.Add(float.IsNaN(newData[i]) ? 0 : newData[i]);
		            _maxAvgSum = Math.Max(_maxAvgSum, _avgSum);
		        }
		        else
		        {
		            // While the window is still filling, the maximum simply follows the growing
		            // sum.
		            _avgSum += float.IsNaN(newData[i]) ? 0 : newData[i];
		            _countedItems.Add(float.IsNaN(newData[i]) ? 0 : newData[i]);
		            _maxAvgSum = _avgSum;
		        }
		    }
		    // No peak is reported until at least one full window exists.
		    if (_countedItems.Count < Interval.TotalSeconds)
		        return;
		    _peakValue = _maxAvgSum/_countedItems.Count;
		}
	}
}
