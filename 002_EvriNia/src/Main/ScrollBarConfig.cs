/*
 * Per-content scroll bar settings with both scroll bars enabled by default, notifying only on real
 * changes. GetScrollBarConfig reads the config from content implementing IHasScrollBarConfig and
 * falls back to a fresh default, and MainWindowViewModel applies the result to the right bar.
 */
using Caliburn.Micro;

namespace EvriNia.Main
{
    public class ScrollBarConfig : PropertyChangedBase
    {
        private bool _horizontalScrollBar;
        private bool _verticalScrollBar;

        /// <summary>
        /// A new instance per read, so default configs are never shared between contents.
        /// </summary>
        public static ScrollBarConfig Default
        {
            get { return new ScrollBarConfig(); }
        }

        public ScrollBarConfig()
        {
            _horizontalScrollBar = true;
            _verticalScrollBar = true;
        }

        public static ScrollBarConfig GetScrollBarConfig(object content)
        {
            var withConfig = content as IHasScrollBarConfig;
            return withConfig == null ? Default : withConfig.ScrollBarConfig ?? Default;
        }

        public bool HorizontalScrollBar
        {
            get { return _horizontalScrollBar; }
            set
            {
                if (_horizontalScrollBar == value)
                {
                    return;
                }
                _horizontalScrollBar = value;
                NotifyOfPropertyChange(() => HorizontalScrollBar);
            }
        }

        public bool VerticalScrollBar
        {
            get { return _verticalScrollBar; }
            set
            {
                if (_verticalScrollBar == value)
                {
                    return;
                }
                _verticalScrollBar = value;
                NotifyOfPropertyChange(() => VerticalScrollBar);
            }
        }
    }
}
