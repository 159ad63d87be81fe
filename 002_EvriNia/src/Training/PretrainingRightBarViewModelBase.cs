/*
 * Base for the pre-training right bars: at construction it resolves the calibration button view
 * model and the logged user from the IoC container, and it exposes the button for binding.
 */
using Caliburn.Micro;
using alroVel.User;
using EvriNia.Settings.Bike;

namespace EvriNia.Training
{
	/// <summary>
	/// Base class for PreTraining right side bars
	/// </summary>
	public class PretrainingRightBarViewModelBase : SubscribedViewModelBase
	{
		protected readonly dravivioUser _user;
		private readonly CalibrationButtonViewModel _calibrationButton;

		public PretrainingRightBarViewModelBase() : base()
		{
			_calibrationButton = IoC.Get<CalibrationButtonViewModel>();
			_user = IoC.Get<dravivioUsersManager>().LoggedUser;
		}

		public CalibrationButtonViewModel CalibrationButton { get { return _calibrationButton; } }
	}
}
