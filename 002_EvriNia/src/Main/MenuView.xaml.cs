using System.Windows.Controls;

namespace EvriNia.Main
{
    /// <summary>
    /// Interaction logic for MenuView.xaml
    /// </summary>
    public partial class MenuView : UserControl
    {
        public MenuView()
        {
            // Caliburn.Micro binds each named menu item's Click to the same-named view-model
            // action; renaming breaks it.
            InitializeComponent();
        }
    }
}
