using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Screen = System.Windows.Forms.Screen;

namespace EvriNia.Controls
{
    /// <summary>
    /// The program's window with a menu bar above its content, title-bar switches for full screen,
    /// placement on a chosen screen and a small "mini" mode.
    /// </summary>
    public class VTWindow : Window
    {
        private static readonly Size MiniSize = new Size(480, 320);

        private readonly ContentControl _menu = new ContentControl();
        private bool _showTitleBar = true;

        public VTWindow()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var menu = new FrameworkElementFactory(typeof(ContentPresenter));
            menu.SetValue(DockPanel.DockProperty, Dock.Top);
            // A template can't hold the control itself (a Visual): each window's menu is bound in.
            menu.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(MenuBar)) { RelativeSource = RelativeSource.TemplatedParent });
            root.AppendChild(menu);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            // the adorner layer a window's own template has: validation texts are drawn in it
            var adorners = new FrameworkElementFactory(typeof(AdornerDecorator));
            adorners.AppendChild(root);
            Template = new ControlTemplate(typeof(VTWindow)) { VisualTree = adorners };
            MouseLeftButtonDown += (s, e) => { if (IsWindowDraggable && e.ButtonState == MouseButtonState.Pressed) DragMove(); };
        }

        /// <summary>The menu bar above the content; SetMainMenu fills it.</summary>
        public ContentControl MenuBar => _menu;

        public bool ShowTitleBar
        {
            get { return _showTitleBar; }
            set
            {
                _showTitleBar = value;
                WindowStyle = value ? WindowStyle.SingleBorderWindow : WindowStyle.None;
            }
        }

        /// <summary>Without a title bar the window is moved by dragging its content.</summary>
        public bool IsWindowDraggable { get; set; }

        /// <summary>Maximised over the task bar: full screen.</summary>
        public bool IgnoreTaskbarOnMaximize
        {
            get { return Topmost; }
            set { Topmost = value; }
        }

        public bool ShowCloseButton { get; set; } = true;

        public bool ShowMaxRestoreButton
        {
            get { return ResizeMode == ResizeMode.CanResize; }
            set { ResizeMode = value ? ResizeMode.CanResize : ResizeMode.CanMinimize; }
        }

        public bool ShowMinButton { get; set; } = true;

        public void SetMainMenu(UserControl menu)
        {
            _menu.Content = menu;
        }

        /// <summary>
        /// Places the window on the screen's working area (in device-independent units).
        /// </summary>
        public void SetScreen(Screen screen)
        {
            if (screen == null)
                return;
            WindowStartupLocation = WindowStartupLocation.Manual;
            var area = screen.WorkingArea;
            Left = area.Left;
            Top = area.Top;
            Width = area.Width;
            Height = area.Height;
        }

        /// <summary>
        /// Mini mode: a small window on top without menu, its former bounds kept in normalState;
        /// leaving it restores them.
        /// </summary>
        public void SetViewMode(bool mini, ref Rect normalState)
        {
            if (mini)
            {
                if (normalState.IsEmpty || normalState.Width == 0)
                    normalState = new Rect(Left, Top, ActualWidth, ActualHeight);
                WindowState = WindowState.Normal;
                _menu.Visibility = Visibility.Collapsed;
                Topmost = true;
                Width = MiniSize.Width;
                Height = MiniSize.Height;
            }
            else if (normalState.Width > 0)
            {
                _menu.Visibility = Visibility.Visible;
                Topmost = false;
                Left = normalState.Left;
                Top = normalState.Top;
                Width = normalState.Width;
                Height = normalState.Height;
                normalState = Rect.Empty;
                WindowState = WindowState.Maximized;
            }
        }
    }
}
