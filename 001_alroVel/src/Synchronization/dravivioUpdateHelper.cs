using System.Linq;
using System.Reflection;

namespace alroVel.Synchronization
{
    public static class dravivioUpdateHelper
    {
        /// <summary>
        /// Copies every public property of source that target has under the same name with a
        /// public setter and a fitting type, except target properties marked
        /// [dravivioSynchronizationMark(false)].
        /// </summary>
        public static void UpdateFromObject(this object target, object source)
        {
            if (target == null || source == null) return;
            foreach (PropertyInfo tp in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!tp.CanWrite || tp.GetSetMethod() == null || tp.GetIndexParameters().Length > 0)
                    continue;
                var mark = (dravivioSynchronizationMark)tp.GetCustomAttribute(typeof(dravivioSynchronizationMark), true);
                if (mark != null && mark.SynchronizationType == dravivioSynchronizationMark.dravivioSynchronizationMarkType.DoNotSynchronize)
                    continue;
                PropertyInfo sp = source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == tp.Name);
                if (sp == null || sp.GetGetMethod() == null || sp.GetIndexParameters().Length > 0
                    || !tp.PropertyType.IsAssignableFrom(sp.PropertyType))
                    continue;
                tp.SetValue(target, sp.GetValue(source));
            }
        }
    }
}
