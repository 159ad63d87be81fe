/*
 * A plain data holder for one career level: its order, name, two logo URLs, level count,
 * performance and colour. It also offers two read-only views derived from the name and the colour
 * for display.
 */
using System;

namespace alroVel.User
{
    public class dravivioUserCareerLevel
    {
        private int _order;
        private string _name;
        private string _logoVerticalUrl;
        private string _logoHorizontalUrl;
        private int _performance;
        private int _levelCount;
        private string _color;

        /// <summary>
        /// With XML serialization, Order is written as an attribute. The other public properties
        /// use the serializer's default and are written as elements.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int Order { get { return _order; } set { _order = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Read-only; it is recomputed from Name by StringHelper on every read.
        /// </summary>
        public string NameUpperCase { get { return StringHelper.ToUpper(_name); } }
        public string LogoHorizontalUrl { get { return _logoHorizontalUrl; } set { _logoHorizontalUrl = value; } }
        public string LogoVerticalUrl { get { return _logoVerticalUrl; } set { _logoVerticalUrl = value; } }
        public int LevelCount { get { return _levelCount; } set { _levelCount = value; } }
        public int Performance { get { return _performance; } set { _performance = value; } }
        public string Color { get { return _color; } set { _color = value; } }
        /// <summary>
        /// The stored colour has a "#" prepended, so "ff8800" becomes "#ff8800". A null or empty
        /// Color yields null, not a bare "#".
        /// </summary>
        public string ColorHexString
        {
            get
            {
                if(string.IsNullOrEmpty(_color))
                    return null;
                return "#" + _color;
            }
        }

    }
}
