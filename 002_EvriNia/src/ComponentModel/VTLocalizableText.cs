using System;
using System.Reflection;
using System.Resources;

namespace EvriNia.ComponentModel
{
    /// <summary>
    /// A text given as it is, or by name in a resource class (one with a static ResourceManager
    /// property), read in the current language each time it is shown.
    /// </summary>
    public class VTLocalizableText
    {
        private readonly string _staticText;
        private readonly Type _resourceSource;
        private readonly string _resourceName;

        public VTLocalizableText(string staticText)
        {
            if (staticText == null) throw new ArgumentNullException(nameof(staticText));
            _staticText = staticText;
        }

        public VTLocalizableText(Type resourceSource, string resourceName)
        {
            _resourceSource = resourceSource;
            _resourceName = resourceName;
        }

        /// <summary>The resource's text; its name when the class does not hold it.</summary>
        public override string ToString()
        {
            if (_staticText != null)
                return _staticText;
            var manager = (ResourceManager)_resourceSource
                .GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .GetValue(null);
            return manager.GetString(_resourceName) ?? _resourceName;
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
