/*
 * Loads the XAML-defined layout; the code-behind adds no other behaviour.
 */
using System.Windows.Controls;

namespace EvriNia.Training
{
	public partial class TrainingMenuView : UserControl
	{
		public TrainingMenuView ()
		{
			InitializeComponent();
		}
	}
}
