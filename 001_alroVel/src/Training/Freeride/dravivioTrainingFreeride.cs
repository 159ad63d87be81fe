/*
 * Free-ride training whose members must all be local free-ride users. Slope mode can be on only
 * while every member's trainer supports slope control, and this is checked both when the mode is
 * set and when a member is added.
 */
using System.Linq;
using alroVel.Training.Member;

namespace alroVel.Training.Freeride
{
    public sealed class dravivioTrainingFreeride : dravivioTraining
    {
        private bool _slopeMode = false;

        public bool SlopeMode
        {
            get { return _slopeMode; }
            set
            {
                if (_slopeMode == value)
                    return;

                // A request for slope mode while it is unavailable is turned into false.
                if (!SlopeModeAvaiable)
                    value = false;

                _slopeMode = value;
            }
        }

        public override bool AddMember(dravivioTrainingMember memberToAdd)
        {
            if (members.Contains(memberToAdd))
                return false;

            if (!(memberToAdd is dravivioTrainingFreerideLocalUser))
                throw new System.InvalidOperationException("free ride member has to be dravivioTrainingFreerideLocalUser class");
            
            members.Add(memberToAdd);

            if (!SlopeModeAvaiable)
                _slopeMode = false;

            return true;
        }

        public override dravivioTrainingType TrainingType => dravivioTrainingType.FreeRide;

        public bool SlopeModeAvaiable
        {
            get
            {
                // Counts members whose trainer lacks slope control; with no members the count is
                // zero, so the mode is available. The cast relies on AddMember's type check.
                return (members.Count(obj => !((dravivioTrainingFreerideLocalUser)obj).User.DeviceManager.Trainer.SupportSlopeControl) == 0);
            }
        }
    }
}
