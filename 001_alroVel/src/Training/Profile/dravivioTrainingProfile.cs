/*
 * Wraps a route in a training that refuses pause requests in race mode and accepts only members
 * that implement dravivioITrainingProfileMember. Each member it accepts gets a race number taken
 * from its position in the member list.
 */
using System;
using System.Linq;
namespace alroVel.Training.Profile
{
  using alroVel.Route;
  using alroVel.Training.Member;

  /// <summary>
  /// Route training. In race mode the ride cannot be paused, and every member must implement
  /// dravivioITrainingProfileMember.
  /// </summary>
  public class dravivioTrainingProfile : dravivioTraining
  {
    private dravivioRoute route;
    private bool raceMode;
    public dravivioTrainingProfile(dravivioRoute route, bool raceMode)
    {
      this.raceMode = raceMode;
      this.route = route;
    }

    public bool RaceMode
    {
      get
      {
        return raceMode;
      }
    }
    public override bool Pause()
    {
      if (raceMode)
      {
        return false;
      }
      else
      {
        return base.Pause();
      }
    }

    public override dravivioTrainingType TrainingType
    {
      get { return dravivioTrainingType.Route; }
    }

    /// <summary>
    /// The base handler runs first, so a member without the interface throws only after that call.
    /// A member already in the list returns false and keeps its race number. Numbering starts at 1:
    /// with two members listed, the next one gets RaceNumber 3.
    /// </summary>
    public override bool AddMember(dravivioTrainingMember memberToAdd)
    {
      base.AddMember(memberToAdd);
      dravivioITrainingProfileMember member = memberToAdd as dravivioITrainingProfileMember;
      if (member == null)
        throw new InvalidOperationException("profile training member has to implement dravivioIProfileTrainingMember interface");

      if (members.Contains(memberToAdd))
        return false;

      member.RaceNumber = members.Count + 1;

      members.Add(member);
      return true;
    }

    public dravivioRoute Route
    {
      get { return route; }
    }

    protected override void TrainingProgress(double elapsedTimeDiff)
    {
      base.TrainingProgress(elapsedTimeDiff);
    }
  }
}
