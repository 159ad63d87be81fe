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
        /// The colour as packed ARGB, set through Color or ColorValue. Only ColorValue is serialized,
        /// because Color carries XmlIgnore. (Kept as an int so the type loads without WPF, as under Mono.)
        /// </summary>
        Int32 _colorValue;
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
            get { var col = System.Drawing.Color.FromArgb(_colorValue); return Color.FromArgb(col.A, col.R, col.G, col.B); }
            set { _colorValue = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B).ToArgb(); OnPropertyChanged("Color"); }
        }
        /// <summary>
        /// Colour packed as a 32-bit ARGB integer for XML; setting it raises the change of Color.
        /// </summary>
        public Int32 ColorValue
        {
            get { return _colorValue; }
            set { _colorValue = value; OnPropertyChanged("Color"); }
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
