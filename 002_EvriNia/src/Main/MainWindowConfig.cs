/*
 * Window settings that a content view can supply through IHasMainWindowConfig: a FullContent flag,
 * which suppresses the default right bar, and the scroll bar settings. Both setters raise change
 * notifications only when the value really changes.
 */
using System;
using Caliburn.Micro;

namespace EvriNia.Main
{
    public class MainWindowConfig : PropertyChangedBase, IHasScrollBarConfig
    {
        /// <summary>
        /// Returns a new instance on every read, so changing one default never affects another, and
        /// a reference comparison treats each read as a different config.
        /// </summary>
        public static MainWindowConfig Default
        {
            get { return new MainWindowConfig(); }
        }

        private ScrollBarConfig _scrollBarConfig;
        private bool _fullContent;

        public MainWindowConfig()
        {
            _scrollBarConfig = new ScrollBarConfig();
        }

        public ScrollBarConfig ScrollBarConfig
        {
            get { return _scrollBarConfig; }
            set
            {
                if (ReferenceEquals(_scrollBarConfig, value))
                {
                    return;
                }

                // This checks the incoming value, so a null value is never stored.
                if (value == null)
                {
                    throw new ArgumentNullException("ScrollBarConfig");
                }
                _scrollBarConfig = value;

                NotifyOfPropertyChange(() => ScrollBarConfig);
            }
        }

        public bool FullContent
        {
            get { return _fullContent; }
            set
            {
                if (_fullContent == value)
                {
                    return;
                }

                _fullContent = value;

                NotifyOfPropertyChange(() => FullContent);
            }
        }
    }
}
