/*
 * Describes one trainer model and maps it to XML. TrainerClass, PowerCurve and Parameters hold the
 * working state. The XML reaches them only through TrainerClassStr, which stores the class by
 * name, and ParametersXml, which packs curve and parameters into one string through
 * dravivioSaveCryptor. Name formatting, parameter lookup and in-place update work on that state.
 */
using alroVel.Collections;
using alroVel.Device.Contoller;
using alroVel.IO;
using alroVel.Synchronization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace alroVel.Device.Trainer
{
    [XmlRoot("TrainerType")]
    public class dravivioTrainerType
    {
        public const string BRAND_OTHER = "Other";
        public const int ID_MOCK = -1;

        //trenažery vyžadující kontrolu zapojení modulů
        public static readonly int[] PEDALS_CHECK_TRAINER_IDS = new int[] { 133, 117 };
        public static readonly int[] HOT_CALIBRATION_SUPPORT_IDS = new int[] { 22, 74, 75, ID_MOCK };

        [dravivioSynchronizationMark(false)]
        [XmlAttribute]
        public int Id { get; set; }

        public string Name { get; set; }

        [XmlIgnore]
        public dravivioTrainerTypeClass TrainerClass { get; set; }

        /// <summary>
        /// Setting this resolves the class object through dravivioTrainerTypeClass.GetOrAdd.
        /// Reading it gives null when no class is set.
        /// </summary>
        [XmlElement("TrainerClass")]
        [dravivioSynchronizationMark(false)]
        public string TrainerClassStr
        {
            get => TrainerClass?.Name;
            set => TrainerClass = dravivioTrainerTypeClass.GetOrAdd(value);
        }
        public string Brand { get; set; }

        public string ResistanceLevel { get; set; }

        public bool Featured { get; set; }

        /// <summary>
        /// A plain membership test on Id. Mock types built with ID_MOCK (-1) also report support.
        /// </summary>
        public bool IsHotCalibrationSupported => Array.IndexOf(HOT_CALIBRATION_SUPPORT_IDS, Id) >= 0;

        [XmlIgnore]
        public double[] PowerCurve { get; set; }
        [XmlIgnore]
        public IDictionary<string, string> Parameters { get; set; }

        [XmlElement("Params")]
        [dravivioSynchronizationMark(false)]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string ParametersXml
        {
            get
            {
                // Null is returned only when both the curve and the parameters are null or empty,
                // which leaves the Params element out of the XML. Otherwise both go into one
                // tuple, with null in place of a missing part.
                if (PowerCurve == null || PowerCurve.Length==0)
                {
                    if (Parameters == null || Parameters.Count <= 0)
                        return null;
                }
                var pairs = Parameters == null ? null : Parameters.ToArray();
                return dravivioSaveCryptor.EncryptObject(Tuple.Create(PowerCurve, pairs));
            }
            set
            {
                // Null clears both properties. Any other string must decode back into the same
                // tuple shape that the getter writes.
                if(value==null)
                {
                    PowerCurve = null;
                    Parameters = null;
                    return;
                }
                var struc = dravivioSaveCryptor.DecryptObject<Tuple<double[], KeyValuePair<string, string>[]>>(value);
                Preconditions.CheckNotNull(struc, "Params cannot be null");
                PowerCurve = struc.Item1;
                Parameters = struc.Item2.KeyValuePairToDictionary();
            }
        }

        /// <summary>
        /// Joins Brand, then Name unless it equals Brand, then ResistanceLevel when requested and
        /// non-empty, with single spaces between them. For example, BrandA, ModelB and L3 give
        /// "BrandA ModelB L3", and a Name of "BrandA" gives "BrandA L3".
        /// </summary>
        public string GetFullName(bool resistanceLevel = true)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Brand);
            if(Brand!=Name)
            {
                sb.Append(" ").Append(Name);
            }
            if(resistanceLevel && !string.IsNullOrEmpty(ResistanceLevel))
            {
                sb.Append(" ").Append(ResistanceLevel);
            }
            return sb.ToString();
        }

        public string GetParameter(string key)
        {
            return Parameters?.GetValueOrDefault(key);
        }

        public void Update(dravivioTrainerType other)
        {
            dravivioUpdateHelper.UpdateFromObject(this,other);
        }
    }
}
