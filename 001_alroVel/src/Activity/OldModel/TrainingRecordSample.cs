using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.Activity.OldModel
{
    /// <summary>
    /// One recorded series of the upload format: attribute id, interval in ms and the values,
    /// written as space separated invariant numbers.
    /// </summary>
    [XmlRoot("sample")]
    public class TrainingRecordSample
    {
        List<float> values = new List<float>();

        [XmlAttribute("attribute")]
        public int AttributeId { get; set; }

        [XmlAttribute("interval")]
        public int Interval { get; set; }

        [XmlAttribute("count")]
        public int Count { get; set; }

        [XmlIgnore]
        public List<float> Values
        {
            get { return values; }
        }

        [XmlText]
        public string ValuesText
        {
            get { return string.Join(" ", values.Select(v => v.ToString("R", CultureInfo.InvariantCulture))); }
            set
            {
                values = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
            }
        }

        public void UpdateIndexes()
        {
            Count = values.Count;
        }

        public static TrainingRecordSample fromDravivioActivityTimeseries(dravivioActivityTimeseries ts)
        {
            var sample = new TrainingRecordSample { AttributeId = ts.AttributeId, Interval = ts.Interval };
            sample.values.AddRange(ts.SerializeValues);
            sample.UpdateIndexes();
            return sample;
        }
    }

    /// <summary>
    /// A lap of the upload format: times in seconds and distances in metres from the ride's start.
    /// </summary>
    public class TrainingRecordSection
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("start")]
        public double Start { get; set; }

        [XmlAttribute("end")]
        public double End { get; set; }

        [XmlAttribute("diststart")]
        public double DistanceStart { get; set; }

        [XmlAttribute("distend")]
        public double DistanceEnd { get; set; }
    }
}
