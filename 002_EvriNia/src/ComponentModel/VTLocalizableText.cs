using System;
using System.Reflection;
<<<<<<< HEAD
using System.Resources;
=======
>>>>>>> routes

namespace EvriNia.ComponentModel
{
    /// <summary>
<<<<<<< HEAD
    /// A text given as it is, or by name in a resource class (one with a static ResourceManager
    /// property), read in the current language each time it is shown.
=======
    /// A text given as is, or read from a resource class's static property when shown (so it
    /// follows the current language).
>>>>>>> routes
    /// </summary>
    public class VTLocalizableText
    {
        private readonly string _staticText;
<<<<<<< HEAD
        private readonly Type _resourceSource;
        private readonly string _resourceName;

        public VTLocalizableText(string staticText)
        {
            if (staticText == null) throw new ArgumentNullException(nameof(staticText));
=======
        private readonly PropertyInfo _resource;

        public VTLocalizableText(string staticText)
        {
            if (staticText == null)
                throw new ArgumentNullException(nameof(staticText));
>>>>>>> routes
            _staticText = staticText;
        }

        public VTLocalizableText(Type resourceSource, string resourceName)
        {
<<<<<<< HEAD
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
=======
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
>>>>>>> routes
        }
    }
}
