/*
 * Code-behind of the route search form. It builds its view model, binds it, and forwards key,
 * text, click and sort events to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriNia.Controls;

namespace EvriNia.Routes
{
    /// <summary>
    /// The route search form; it answers search messages while it is shown.
    /// </summary>
    public partial class SearchBarView : UserControl
    {
        public SearchBarView(bool showMapButton)
        {
            InitializeComponent();
            var model = new SearchBarViewModel(showMapButton);
            this.BindModel(model);
            // Subscribing on each Loaded and unsubscribing on each Unloaded keeps the calls
            // paired, even when the control is shown several times.
            Loaded += (s, e) => model.Subscribe();
            Unloaded += (s, e) => model.Unsubscribe();
        }

        private SearchBarViewModel Model => (SearchBarViewModel)this.GetBindModel();

        private void RouteName_KeyUp(object sender, KeyEventArgs e) => Model.KeyUp(e);

        private void RouteName_TextChanged(object sender, TextChangedEventArgs e) => Model.RouteNameChanged(e);

        private void Search_Click(object sender, RoutedEventArgs e) => Model.Search();

        private void Sort_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Guards against a selection change that arrives before a model is bound.
            if (Model != null)
                Model.Sort();
        }
    }
}
