/*
 * Resource key names for theme brushes, colours and font sizes. Each constant's value equals its
 * own name, so a lookup by literal string and a lookup by constant find the same entry.
 */
namespace EvriNia
{
    public static class ThemeKeys
    {
        /// <summary>
        /// Base palette brushes, the window background, the font brush and two font size keys.
        /// </summary>
        public const string VTWhiteBrush = "VTWhiteBrush";
        public const string VTBlackBrush = "VTBlackBrush";
        public const string VTBlueBrush = "VTBlueBrush";
        public const string VTRedBrush = "VTRedBrush";
        public const string VTYellowBrush = "VTYellowBrush";
        public const string VTGrayBrush = "VTGrayBrush";
        public const string VTLightGrayBrush = "VTLightGrayBrush";
        public const string VTInactiveTabBrush = "VTInactiveTabBrush";
        public const string WindowBackgroundBrush = "WindowBackgroundBrush";
        public const string VTFontBaseBrush = "VTFontBaseBrush";
        public const string VTFontSize = "VTFontSize";
        public const string VTBigFontSize = "VTBigFontSize";

        /// <summary>
        /// Data-series keys come in Color and Brush pairs for power, FTP, speed, heart, cadence and
        /// time position. The cadence pair lists its Brush first.
        /// </summary>
        public const string VTPowerColor = "VTPowerColor";
        public const string VTPowerBrush = "VTPowerBrush";
        public const string VTFTPColor = "VTFTPColor";
        public const string VTFTPBrush = "VTFTPBrush";
        public const string VTSpeedColor = "VTSpeedColor";
        public const string VTSpeedBrush = "VTSpeedBrush";
        public const string VTHeartColor = "VTHeartColor";
        public const string VTHeartBrush = "VTHeartBrush";
        public const string VTCadenceBrush = "VTCadenceBrush";
        public const string VTCadenceColor = "VTCadenceColor";
        public const string VTTimePositionColor = "VTTimePositionColor";
        public const string VTTimePositionBrush = "VTTimePositionBrush";
    }
}
