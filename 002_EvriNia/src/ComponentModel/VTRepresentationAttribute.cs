/*
 * Attaches display text to a code element, either as fixed text or as resource-backed text, and
 * turns an enum value into that text, or into its name when the attribute is absent.
 */
using System;
using System.Linq;

namespace EvriNia.ComponentModel
{
    [AttributeUsage(AttributeTargets.All)]
    public class VTRepresentationAttribute : Attribute
    {
        private readonly VTLocalizableText _text;

        public static string GetRepresentation(Enum enumItem)
        {
            // SingleOrDefault throws if an item carries more than one of these attributes.
            var att = enumItem.GetAttributes<VTRepresentationAttribute>().SingleOrDefault();
            if (att != null) return att.Representation;
            return enumItem.ToString();
        }

        public VTLocalizableText Text => _text;

        public string Representation => _text.ToString();

        public VTRepresentationAttribute(string staticText)
        {
            try
            {
                _text = new VTLocalizableText(staticText);
            }
            catch (ArgumentNullException)
            {
                // Rethrows so that the exception names this constructor's own parameter.
                throw new ArgumentNullException(nameof(staticText));
            }
        }

        public VTRepresentationAttribute(Type resourceSource, string resourceName)
        {
            _text = new VTLocalizableText(resourceSource, resourceName);
        }
    }
}
