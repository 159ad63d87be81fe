/*
 * Hosts the cloud login form: it builds its view model from the connection type before loading the
 * XAML, and copies each password edit into that model by hand.
 */
using System.Windows;
using System.Windows.Controls;
using alroVel.User.Social;

namespace EvriNia.Settings
{
	public partial class CloudDialogView : UserControl
	{
		public CloudDialogView(dravivioUserSocialConnectionType connectionType)
		{
			this.DataContext = new CloudDialogViewModel(connectionType);
			InitializeComponent();
			EvriNia.Controls.VTBind.BindModel(this, DataContext);
		}

		/// <summary>
		/// PasswordBox.Password is not a bindable property, so every change is pushed into the view
		/// model here.
		/// </summary>
		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			((CloudDialogViewModel)this.DataContext).Password = (sender as PasswordBox).Password;
		}
	}
}
