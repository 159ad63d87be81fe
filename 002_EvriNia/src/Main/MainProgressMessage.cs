/*
 * A fixed set of four progress commands, each visible or hidden with normal or full-content scope;
 * the private constructor limits callers to these shared instances, which MainWindowViewModel maps
 * onto its two progress flags.
 */
namespace EvriNia.Main
{
    public class MainProgressMessage
    {
        private MainProgressMessage(bool isVisible, bool fullContent)
        {
            IsVisible = isVisible;
            FullContent = fullContent;
        }

        public bool IsVisible { get; private set; }
        public bool FullContent { get; private set; }

        public static readonly MainProgressMessage Show = new MainProgressMessage(true, false);
        public static readonly MainProgressMessage Hide = new MainProgressMessage(false, false);
        public static readonly MainProgressMessage ShowFull = new MainProgressMessage(true, true);
        public static readonly MainProgressMessage HideFull = new MainProgressMessage(false, true);
    }
}
