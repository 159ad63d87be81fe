using System.Windows;
using System.Windows.Controls;
using EvriNia.Helper;

namespace EvriNia.Controls
{
    /// <summary>
    /// A view model of a view holding a tab control named "tabControl": the content of a tab is made
    /// by GetTabContent from the tab's name the first time the tab is selected.
    /// </summary>
    public abstract class TabControlViewModel : SubscribedViewModelBase
    {
        private TabControl _tabControl;

        protected abstract object GetTabContent(string tabName);

        protected override void OnViewAttached(object view, object context)
        {
            base.OnViewAttached(view, context);
            var element = view as FrameworkElement;
            if (element != null)
                element.Loaded += (s, e) => AttachTabControl(element);
        }

        private void AttachTabControl(FrameworkElement view)
        {
            if (_tabControl != null)
                return;
            _tabControl = view.FindName("tabControl") as TabControl;
            if (_tabControl == null)
                return;
            _tabControl.SelectionChanged += (s, e) => { if (e.OriginalSource == _tabControl) FillSelected(); };
            FillSelected();
        }

        private void FillSelected()
        {
            var item = _tabControl.SelectedItem as TabItem;
            if (item != null && item.Content == null)
                item.Content = GetTabContent(item.Name);
        }

        public void SwitchTab(string tabName)
        {
            var item = _tabControl == null ? null : UIHelper.FindTabItemByName(_tabControl, tabName);
            if (item != null)
                _tabControl.SelectedItem = item;
        }
    }
}
