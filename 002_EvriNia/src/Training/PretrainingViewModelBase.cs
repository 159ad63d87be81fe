/*
 * Base for pre-training views: it resolves the logged user and the shared checker service from the
 * IoC container at construction, and it inherits the training window handling.
 */
using Caliburn.Micro;
using alroVel.User;

namespace EvriNia.Training
{
	/// <summary>
	/// Base class for PreTraining subviews and windows
	/// </summary>
	public class PretrainingViewModelBase : TrainingStarter
	{
		protected readonly dravivioUser _user;
		protected readonly PretrainingCheckerService _pretrainingCheckerService;

		public PretrainingViewModelBase() : base()
		{
			_user = IoC.Get<dravivioUsersManager>().LoggedUser;
			_pretrainingCheckerService = IoC.Get<PretrainingCheckerService>();
		}
	}
}
