using alroVel.Synchronization;
using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace alroVel.User
{
    /// <summary>
    /// zona
    /// </summary>
    public class dravivioUserZone : dravivioPropertyChangeNotificator
    {
        /// <summary>
        /// WPF colour, set directly or through ColorValue. Only ColorValue is serialized, because
        /// Color carries XmlIgnore.
        /// </summary>
        Color _color;
        Int32 _thresholdValue;
        /// <summary>
        /// Int32.MinValue means the id has not been assigned yet. The Id setter relies on this.
        /// </summary>
        Int32 _id = Int32.MinValue;

        /// <summary>
        /// Takes a System.Drawing colour and stores it through ColorValue, which converts it to the
        /// WPF colour.
        /// </summary>
        public dravivioUserZone(Int32 id, System.Drawing.Color color, Int32 thresholdValue)
        {
            _thresholdValue = thresholdValue;
            ColorValue = color.ToArgb();
            _id = id;
        }

        public dravivioUserZone() { }

        /// <summary>
        /// hranicni hodnota
        /// </summary>
        public Int32 ThresholdValue
        {
            get { return _thresholdValue; }
            set { _thresholdValue = value; OnPropertyChanged("ThresholdValue"); }
        }
        
        /// <summary>
        /// barva
        /// </summary>
        [XmlIgnore()]
        public Color Color
        {
            get { return _color; }
            set { _color = value; OnPropertyChanged("Color"); }
        }
        /// <summary>
        /// Colour packed as a 32-bit ARGB integer for XML. Setting it raises no property change,
        /// unlike Color.
        /// </summary>
        public Int32 ColorValue
        {
            get
            {
                return System.Drawing.Color.FromArgb(_color.A, Color.R, _color.G, _color.B).ToArgb();
            }
            set
            {
                // Copies each channel of the unpacked ARGB value into a new WPF colour.
                var col = System.Drawing.Color.FromArgb(value);
                _color = new Color();
                _color.A = col.A;
                _color.B = col.B;
                _color.G = col.G;
                _color.R = col.R;
            }
        }
        
        /// <summary>
        /// Serever unikatny identifikator...
        /// </summary>
        [dravivioSynchronizationMark(false)]
        public Int32 Id 
        {
            get { return _id; }
            // Throws once any value other than Int32.MinValue has been stored, including through
            // the constructor.
            set
            {
                if (_id != Int32.MinValue)
                {
                    throw new InvalidOperationException("Id can be set just one time !!!");
                }                
                _id = value;
            }
        }

        public override string ToString()
        {
            return $"{_thresholdValue}";
        }
    }
}
