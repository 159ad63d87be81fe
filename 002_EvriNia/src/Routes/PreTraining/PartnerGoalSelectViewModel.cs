/*
 * Lets the user pick a ride partner, either a virtual one built from a recorded route or a real
 * user, and exposes the choice through the same IPartnerHolder contract it implements. A caller
 * holding several holders can therefore ask each one for its partner. SetData must run before
 * ShowRealPartnerDialog, which reads that list to reject duplicates and to collect screens already
 * in use. Each dialog method first hides any notification, then shows a modal InfoWindow, and
 * replaces PartnerViewModel only when the dialog returns a non-null result, so cancelling keeps
 * the current partner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Helper;
using EvriNia.Routes.PreTraining.RealPartners;
using EvriNia.Routes.PreTraining.VirtualPartners;
using EvriNia.Training;

namespace EvriNia.Routes.PreTraining
{
    public class PartnerGoalSelectViewModel : ViewModelBase, IPartnerHolder
    {
        private readonly PretrainingCheckerService _pretrainingCheckerService;
        /// <summary>
        /// The holder for the chosen partner; null until a dialog returns a result or after
        /// RemovePartner.
        /// </summary>
        private IPartnerHolder _partnerViewModel;
        private bool _showVirtualPartners;
        private bool _showTimeGoal;
        private bool _showFtpGoal;
        /// <summary>
        /// Every partner holder taking part, this one possibly included; set by SetData and read
        /// only by ShowRealPartnerDialog.
        /// </summary>
        private IList<IPartnerHolder> _allPartners;

        public PartnerGoalSelectViewModel()
        {
            _pretrainingCheckerService = IoC.Get<PretrainingCheckerService>();
        }

        public bool ShowVirtualPartners
        {
            get => _showVirtualPartners;
            set
            {
                _showVirtualPartners = value;
                NotifyOfPropertyChange(() => ShowVirtualPartners);
            }
        }
        public bool ShowTimeGoal
        {
            get => _showTimeGoal;
            set
            {
                _showTimeGoal = value;
                NotifyOfPropertyChange(() => ShowTimeGoal);
            }
        }
        public bool ShowFtpGoal
        {
            get => _showFtpGoal;
            set
            {
                _showFtpGoal = value;
                NotifyOfPropertyChange(() => ShowFtpGoal);
            }
        }

        /// <summary>
        /// Computed on each read: the add-partner text alone, or with the "or goal" text appended
        /// when either goal flag is set.
        /// </summary>
        public string Title
        {
            get
            {
                var title = Resources.txtPartnerGoalAddPartner;
                if (_showFtpGoal || _showTimeGoal)
                    title += " " + Resources.txtPartnerGoalOrGoal;
                return title;
            }
        }

        public IPartnerHolder PartnerViewModel
        {
            get => _partnerViewModel;
            private set
            {
                _partnerViewModel = value;
                NotifyOfPropertyChange(() => PartnerViewModel);
            }
        }

        /// <summary>
        /// Delegates to the current holder and yields null when no partner is chosen.
        /// </summary>
        public object GetPartner()
        {
            return _partnerViewModel?.GetPartner();
        }

        public void SetData(IList<IPartnerHolder> allPartners)
        {
            _allPartners = allPartners;
        }

        public void RemovePartner()
        {
            PartnerViewModel = null;
        }

        public void ShowVirtualPartnerDialog()
        {
            NotificationHide();
            var virtualPartnersDialogView = new VirtualPartnersDialogView();
            var infoWindow = CreateDialogWindow(1100, 600);
            infoWindow.Title = Resources.txtVirtualPartner;
            infoWindow.MainContent = virtualPartnersDialogView;

            // The dialog result is cast to a route record, and a null result means the dialog was
            // closed without a choice.
            var record = (alroVel.Route.RouteRecords.dravivioRouteRecord)infoWindow.ShowDialogWithResult();
            if (record == null)
                return;

            PartnerViewModel = new VirtualPartnerViewModel(record);
        }

        public void ShowRealPartnerDialog()
        {
            NotificationHide();

            // The subscription check runs before any dialog opens, so non-premium users only see
            // the error.
            if (!_pretrainingCheckerService.IsSubscriptionPremium())
            {
                NotificationError(Resources.errRealPartnerSubscriptionPremiumRequired);
                return;
            }

            var partnersView = new RealPartnersDialogView();
            var infoWindow = CreateDialogWindow(800, 600);
            infoWindow.Title = Resources.txtRealPartner;
            infoWindow.MainContent = partnersView;
            var partner = (alroVel.User.dravivioUser)infoWindow.ShowDialogWithResult();
            if (partner == null)
                return;

            // Real partners already held by any holder in the list; virtual partners drop out
            // through OfType. For example, if one holder already has the user with Id 42 and the
            // dialog returns Id 42 again, the error naming that user is shown and nothing changes.
            var existingPartners = _allPartners.Select(p => p.GetPartner()).OfType<IRealPartner>().ToArray();
            if (existingPartners.Any(p => p.User.Id == partner.Id))
            {
                NotificationError(string.Format(Resources.errRealPartnerSameUser, partner.UserName));
                return;
            }

            // The screens of the real partners already chosen are handed to the new partner's view
            // model.
            var screens = existingPartners.Select(p => p.Screen).ToArray();
            PartnerViewModel = new RealPartnerViewModel(partner, screens);
        }

        public void ShowTimeGoalDialog()
        {
            NotificationHide();
        }

        public void ShowFTPGoalDialog()
        {
            NotificationHide();
        }

        public void BeforeRide()
        {
        }

        [alroVel.VisibleForTestOnly]
        internal static InfoWindow CreateDialogWindow(int width, int height)
        {
            var infoWindow = new InfoWindow {
                Width = 800,
                Height = 500,
                Background = UIHelper.GetResource<SolidColorBrush>("WindowBackgroundBrush")
            };
            return infoWindow;
        }
    }
}
