/*
 * Warm-up screen control with a ViewMode dependency property, defaulting to WarmUp, that XAML can
 * bind or set. Its bound WarmUpViewModel is subscribed with this view on each load and
 * unsubscribed on each unload.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Routes.Training
{
    /// <summary>
    /// Interaktionslogik für WarmUpView.xaml
    /// </summary>
    public partial class WarmUpView : UserControl
    {
        #region Statics

        public static readonly DependencyProperty ViewModeProperty =
            DependencyProperty.Register("ViewMode", typeof(WarmUpViewMode), typeof(WarmUpView),
            new PropertyMetadata(WarmUpViewMode.WarmUp));

        #endregion

        #region Properties

        public WarmUpViewMode ViewMode
        {
            get { return (WarmUpViewMode)GetValue(ViewModeProperty); }
            set { SetValue(ViewModeProperty, value); }
        }

        #endregion

        #region Constructor

        public WarmUpView()
        {
            InitializeComponent();
            // The model takes the messages of this view's mode while the view is in the window.
            Loaded += (s, e) => this.GetBindModel<WarmUpViewModel>().Subscribe(this);
            // Loaded and Unloaded can fire more than once as the control enters and leaves the
            // visual tree, so each load subscribes again.
            Unloaded += (s, e) => this.GetBindModel<WarmUpViewModel>().Unsubscribe();
        }
        
        #endregion
    }
}
