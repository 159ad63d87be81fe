/*
 * Builds a fixed number of partner selectors, gives each the same candidate list, and reports
 * their "PartnerViewModel" changes as a change of Partners. The candidate list holds the local
 * user first, then every selector. GetSelectedPartners gathers the partners actually chosen.
 * CheckRealPartners validates a proposed set of real partners by user, screen and trainer, and
 * stops at the first failure it reports through NotificationError. DoUnload detaches the handlers
 * that the constructor attached.
 */
using System;
using alroVel.User;
using System.Collections.Generic;
using Caliburn.Micro;
using System.ComponentModel;
using EvriNia.Routes.PreTraining.RealPartners;
using System.Linq;
using alroVel.Training.Member;
using EvriNia.Helper;

namespace EvriNia.Routes.PreTraining
{
  public class PartnerGoalListViewModel : ViewModelBase
  {
    private readonly dravivioUser _user;
    private readonly PartnerGoalSelectViewModel[] _partners;

    public PartnerGoalListViewModel(dravivioUser user, int partnersCount, Func<PartnerGoalSelectViewModel> creatorFunc)
    {
      _user = user;

      // With partnersCount 0 the array is empty and the candidate list holds only the local user.
      _partners = new PartnerGoalSelectViewModel[partnersCount];
      for(int i = 0; i < _partners.Length; i++)
      {
        _partners[i] = creatorFunc();
        _partners[i].PropertyChanged += PartnerGoalListViewModel_PropertyChanged;
      }

      // The capacity is one more than the number of selectors, to make room for the local user's
      // entry.
      var list = new List<IPartnerHolder>(_partners.Length + 1);
      list.Add(new UserRealPartner(user));
      list.AddRange(_partners);

      // The list is handed out only after every selector exists, so each selector receives the
      // complete set, itself included.
      foreach(var partner in _partners)
      {
        partner.SetData(list);
      }
    }

    private void PartnerGoalListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if(e.PropertyName.Equals("PartnerViewModel"))
        NotifyOfPropertyChange("Partners");
    }

    public PartnerGoalSelectViewModel[] Partners
    {
      get { return _partners; }
    }
    
    public void BeforeRide()
    {
      _partners.Apply(p => p.BeforeRide());
    }

    #region IPretraining implementation
    public List<object> GetSelectedPartners()
    {
      // Selectors that return null are dropped, so the result can be shorter than partnersCount.
      return _partners.Select((pvm) => { return pvm.GetPartner(); }).Where(p => p != null).ToList();
    }

    protected override void DoUnload()
    {
      base.DoUnload();
      for(int i = 0; i < _partners.Length; i++)
      {
        _partners[i].PropertyChanged -= PartnerGoalListViewModel_PropertyChanged;
      }
    }
    #endregion

    #region Real partners
    public bool CheckRealPartners(List<IRealPartner> realPartners, bool oneMayShareScreen)
    {
      var users = new HashSet<int>();
      var screenInfo = new HashSet<ScreenInfo>();

      

      // Seeding the set with the local user's id rejects any real partner who is the local user.
      users.Add(_user.Id);

      // The selected screen may be used by several partners unless oneMayShareScreen is set, in
      // which case it may be used only once. Any other screen may appear at most once. Example:
      // partners on screens A (selected), A, B with oneMayShareScreen true fail at the second A.
      var selectedScreen = ScreenInfo.Selected;
      var occuransesOfSelectedScreen = 0;

      foreach(var realPartner in realPartners)
      {
        var user = realPartner.User.Id;
        if(users.Contains(user))
        {
          NotificationError(String.Format(Resources.errRealPartnerSameUser, realPartner.User.UserName));
          return false;
        }
        users.Add(user);

        var screen = realPartner.Screen;
        if(selectedScreen.Equals(screen))
        {
          occuransesOfSelectedScreen++;
          if(oneMayShareScreen && occuransesOfSelectedScreen > 1)
          {
            NotificationError(String.Format(Resources.errRealPartnerOneMayShareScreen, realPartner.Screen.ToString()));
            return false;
          }
        }
        else
        {
          if(screenInfo.Contains(screen))
          {
            NotificationError(String.Format(Resources.errRealPartnerSameScreen, realPartner.Screen.ToString()));
            return false;
          }
          screenInfo.Add(screen);
        }

        // The trainer check comes after the user and screen checks, so a partner failing both
        // reports the duplicate.
        if(realPartner.User.DeviceManager == null || realPartner.User.DeviceManager.Trainer == null)
        {
          NotificationError(String.Format(Resources.errRealPartner, realPartner.User.UserName) + " " + EvriNia.Training.Resources.SelectTrainerFirst);
          return false;
        }
      }

      return true;
    }
    #endregion
  }
}
