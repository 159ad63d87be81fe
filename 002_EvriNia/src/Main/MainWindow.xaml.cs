using System.Windows;

namespace EvriNia.Main
{
    /// <summary>
    /// The shell: shows MainWindowViewModel's main content, right bar, notices and progress.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Loaded += (s, e) => Model.Loaded();
            Drop += (s, e) => Model.Drop(e);
        }

        private MainWindowViewModel Model
        {
            get { return (MainWindowViewModel)DataContext; }
        }
    }
}
