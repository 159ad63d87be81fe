using System;
using System.Reflection;

namespace EvriNia.ComponentModel
{
    /// <summary>
    /// A text given as is, or read from a resource class's static property when shown (so it
    /// follows the current language).
    /// </summary>
    public class VTLocalizableText
    {
        private readonly string _staticText;
        private readonly PropertyInfo _resource;

        public VTLocalizableText(string staticText)
        {
            if (staticText == null)
                throw new ArgumentNullException(nameof(staticText));
            _staticText = staticText;
        }

        public VTLocalizableText(Type resourceSource, string resourceName)
        {
            _resource = resourceSource.GetProperty(resourceName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (_resource == null)
                throw new ArgumentException("No resource " + resourceName + " in " + resourceSource, nameof(resourceName));
        }

        public override string ToString()
        {
            return _resource == null ? _staticText : (string)_resource.GetValue(null);
        }
    }

    public static class EnumAttributeExtensions
    {
        /// <summary>The attributes of type T on the enum member.</summary>
        public static T[] GetAttributes<T>(this Enum value) where T : Attribute
        {
            var field = value.GetType().GetField(value.ToString());
            return field == null ? new T[0] : (T[])field.GetCustomAttributes(typeof(T), false);
        }
    }
}
