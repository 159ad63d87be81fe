using EvriNia.Controls;
using EvriNia.Login;
using EvriNia.Main;

namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    public partial class VirtualPartnersDialogView : IHasScrollBarConfig
    {
        /// <summary>
        /// Both scroll bars are off for this dialog; the field is readonly, so the same config
        /// instance is always returned.
        /// </summary>
        readonly ScrollBarConfig _scrollBarConfig;

        public VirtualPartnersDialogView()
        {
            _scrollBarConfig = new ScrollBarConfig
            {
                HorizontalScrollBar = false,
                VerticalScrollBar = false
            };

            InitializeComponent();
        }

        public ScrollBarConfig ScrollBarConfig
        {
            get { return _scrollBarConfig; }
        }
    }
}
