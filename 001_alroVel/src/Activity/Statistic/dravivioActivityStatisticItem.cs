/*
 * Common base for statistic parts that take new samples through Refresh. The XmlInclude list lets
 * XmlSerializer handle the five derived types wherever this base type is declared. The base
 * Refresh ignores its input.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace alroVel.Activity.Statistic
{
    [XmlInclude(typeof(dravivioActivityNormalizeValue))]
    [XmlInclude(typeof(dravivioActivityPeakValue))]
    [XmlInclude(typeof(dravivioActivitySurge))]
    [XmlInclude(typeof(dravivioActivityZoneStatistic))]
    [XmlInclude(typeof(dravivioActivityAtributeStatistic))]
    public abstract class dravivioActivityStatisticItem
    {
        /// <summary>
        /// Liczy część statystyk, w konkretnej klasie
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="final"> </param>
        public virtual void Refresh(float[] newData, bool final)
        {
        }
    }
}
