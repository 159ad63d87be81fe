/*
 * Flag tests for VideoTypeSelection. Each method reports whether its own bit (Selected, Hd or
 * Local) is set, independently of the others, so one value can combine several.
 */
namespace EvriNia.Routes
{
    public static class VideoTypeSelectionExtensions
    {
        public static bool IsSelected(this VideoTypeSelection thiz)
        {
            return (thiz & VideoTypeSelection.Selected) != 0;
        }

        public static bool IsHd(this VideoTypeSelection thiz)
        {
            return (thiz & VideoTypeSelection.Hd) != 0;
        }

        public static bool IsLocal(this VideoTypeSelection thiz)
        {
            return (thiz & VideoTypeSelection.Local) != 0;
        }
    }
}
