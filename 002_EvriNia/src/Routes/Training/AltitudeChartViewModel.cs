/*
 * Extends the altitude chart with the training members it shows. The member list follows the
 * profile's MemberAdded and MemberRemoved events and each member's ValueChanged notifications.
 * Every add, every removal and every change of the Dest attribute is republished as
 * MemberDistanceChanged on the UI thread, with Removed marking departures. The local user is kept
 * in the same member list. Altitude bounds are widened to span at least 500 around their midpoint.
 */
using System;
using System.Linq;
using alroVel;
using System.Collections.Generic;
using alroVel.Route.RoutePoint;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using Caliburn.Micro;

namespace EvriNia.Routes.Training
{
  public class MemberDistanceChangedEventArgs : EventArgs
  {
    public dravivioITrainingProfileMember Member { get; private set; }
    public bool Removed { get; private set; }

    public MemberDistanceChangedEventArgs(dravivioITrainingProfileMember member, bool removed = false)
    {
      Member = member;
      Removed = removed;
    }
  }

  public class AltitudeChartViewModel : AltitudeChartBaseViewModel
  {
    private const double AltitudeMinRange = 500;

    private dravivioITrainingProfileMember _localUser;
    private List<dravivioITrainingProfileMember> _members = new List<dravivioITrainingProfileMember>();


    public AltitudeChartViewModel(IList<dravivioRouteGeometryPoint> points)
      : base(points)
    { }

    public AltitudeChartViewModel(dravivioTrainingProfile training, dravivioITrainingProfileMember localUser)
      : base(training.Route)
    {
      // The local user is added before the profile's members, and because AddMember skips
      // duplicates, the user is not added twice if the profile also lists them.
      LocalUser = localUser;
      AddMemebers(training.Members);
      RouteName = training.Route.OverView.Name;

      training.MemberAdded += AddMember;
      training.MemberRemoved += RemoveMember;
    }

    public string RouteName { get; set; }

    public dravivioITrainingProfileMember LocalUser
    {
      get { return _localUser; }
      set
      {
        // The previous local user is removed first, which unsubscribes them and raises a Removed
        // event.
        if(_localUser != null)
          RemoveMember(_localUser);

        _localUser = value;

        if(_localUser != null)
          AddMember(_localUser);

        NotifyOfPropertyChange("LocalUser");
      }
    }


    public IList<dravivioITrainingProfileMember> Members
    {
      get { return _members; }
      set
      {
        // Clearing unsubscribes and reports each existing member; assigning null leaves the list
        // empty.
        ClearMembers();
        if(value != null)
        {
          foreach(var member in value)
            AddMember(member);
        }

        NotifyOfPropertyChange("Members");
      }
    }

    public event EventHandler<MemberDistanceChangedEventArgs> MemberDistanceChanged;

    public override MinMax<double> GetAltitudeBounds()
    {
      var bounds = base.GetAltitudeBounds();

      var range = bounds.Max - bounds.Min;
      // Example: Min 100 and Max 300 give a range of 200, so Min becomes 100 - 150 = -50 and Max
      // becomes 450, which keeps the centre at 200.
      if(range < AltitudeMinRange)
      {
        bounds.Min = bounds.Min - (AltitudeMinRange - range) / 2;
        bounds.Max = bounds.Min + AltitudeMinRange;
      }

      return bounds;
    }

    private void Member_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue attrVal)
    {
      // Only changes of the Dest attribute are forwarded.
      if(attrVal.Attribute != dravivioAttribute.Dest)
        return;

      OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(member as dravivioITrainingProfileMember));
    }

    private void ClearMembers()
    {
      // A snapshot is iterated because RemoveMember changes _members during the loop.
      foreach(var member in _members.ToList())
        RemoveMember(member);
    }

    private void RemoveMember(dravivioITrainingMember member)
    {
      // Casts without a check; every member must be a dravivioITrainingProfileMember.
      var trainingMember = (dravivioITrainingProfileMember)member;
      Members.Remove(trainingMember);
      trainingMember.ValueChanged -= Member_ValueChanged;

      OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(trainingMember, removed: true));
    }

    private void AddMember(dravivioITrainingMember member)
    {
      var trainingMember = (dravivioITrainingProfileMember)member;
      // Skipping known members keeps exactly one ValueChanged subscription per member.
      if(Members.Contains(trainingMember))
        return;

      Members.Add(trainingMember);

      trainingMember.ValueChanged += Member_ValueChanged;

      OnMemberDistanceChanged(new MemberDistanceChangedEventArgs(trainingMember));
    }



    private void AddMemebers(IEnumerable<dravivioITrainingMember> members)
    {
      if(members == null)
        return;

      foreach(var member in members)
        AddMember(member);
    }

    private void OnMemberDistanceChanged(MemberDistanceChangedEventArgs args)
    {
      // The handler is copied first so a later unsubscription cannot clear it between the check
      // and the call; the call itself is posted to the UI thread.
      var eventHandler = MemberDistanceChanged;
      if(eventHandler != null)
      {
        Execute.OnUIThread(() => eventHandler(this, args));
      }
    }
  }
}
