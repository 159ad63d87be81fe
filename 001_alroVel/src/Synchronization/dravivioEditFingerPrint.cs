using System;
using System.IO;
using System.Xml.Serialization;

namespace alroVel
{
    /// <summary>
    /// Snapshot of an object's serialized state, taken when created; two fingerprints are equal
    /// when the states were the same.
    /// </summary>
    public class dravivioEditFingerPrint
    {
        private readonly string state;

        public dravivioEditFingerPrint(object obj)
        {
            using (var sw = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(sw, obj);
                state = sw.ToString();
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as dravivioEditFingerPrint;
            return other != null && other.state == state;
        }

        public override int GetHashCode()
        {
            return state.GetHashCode();
        }
    }
}
