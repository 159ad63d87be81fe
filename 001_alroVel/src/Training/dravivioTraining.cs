/*
 * Keeps the clock for a training session, with an optional warm-up before it and cool-down after
 * it. Each phase owns a 250 ms System.Threading.Timer calling the same TrainingTimerTick, and
 * which timer is non-null decides what a tick counts: warm-up and cool-down seconds only after
 * someone has pedaled for over 3 s, main seconds only while neither paused nor finished. The
 * expected order is StartWarmpUp, Start (which ends warm-up), End, StartCoolDown, then End again,
 * and each phase change raises its weak event. Subclasses hook in through TrainingProgress, which
 * is called on every accepted tick with the seconds added.
 */
using System;
using System.Collections.Generic;
using alroVel.Training.Member;
using alroVel.User;
using System.Linq;
using System.Threading;

namespace alroVel.Training
{
    public abstract class dravivioTraining : dravivioEventRaiser, IDisposable
    {
        public const int RECOVERY_WAT = 100;

	    private dravivioWeakEvent<dravivioTrainingMemberAction> _MemberAdded;
	    public event dravivioTrainingMemberAction MemberAdded
	    {
		    add { _MemberAdded += value; }
		    remove { _MemberAdded -= value; }
	    }
	    private dravivioWeakEvent<dravivioTrainingMemberAction> _MemberRemoved;
	    public event dravivioTrainingMemberAction MemberRemoved
	    {
		    add { _MemberRemoved += value; }
		    remove { _MemberRemoved -= value; }
	    }

        /// <summary>
        /// Member list whose add and remove notifications are forwarded as MemberAdded and
        /// MemberRemoved by the handlers wired in the constructor.
        /// </summary>
        protected dravivioCollectionNotificator<dravivioITrainingMember> members = new dravivioCollectionNotificator<dravivioITrainingMember>();
        protected double elapsedTime = 0;
		protected double elapsedWarmup = 0;
		protected double elapsedCoolDown = 0;
		protected bool paused = false;
        protected bool finished = false;

        /// <summary>
        /// Wall-clock time of the previous accepted tick; it is reset on every start and resume so
        /// time spent stopped or paused is not counted.
        /// </summary>
        DateTime lastTick = DateTime.MinValue;

	    private dravivioWeakEvent<dravivioTrainingAction> _TrainingTimeChanged;
	    public event dravivioTrainingAction TrainingTimeChanged
	    {
		    add { _TrainingTimeChanged += value; }
		    remove { _TrainingTimeChanged -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _TrainingStarted;
	    public event dravivioTrainingAction TrainingStarted
	    {
		    add { _TrainingStarted += value; }
		    remove { _TrainingStarted -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _WarmUpStarted;
	    public event dravivioTrainingAction WarmUpStarted
	    {
		    add { _WarmUpStarted += value; }
		    remove { _WarmUpStarted -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _WarmUpFinished;
	    public event dravivioTrainingAction WarmUpFinished
	    {
		    add { _WarmUpFinished += value; }
		    remove { _WarmUpFinished -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _TrainingFinished;
	    public event dravivioTrainingAction TrainingFinished
	    {
		    add { _TrainingFinished += value; }
		    remove { _TrainingFinished -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _TrainingPaused;
	    public event dravivioTrainingAction TrainingPaused
	    {
		    add { _TrainingPaused += value; }
		    remove { _TrainingPaused -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _TrainingResume;
	    public event dravivioTrainingAction TrainingResume
	    {
		    add { _TrainingResume += value; }
		    remove { _TrainingResume -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _CoolDownStarted;
	    public event dravivioTrainingAction CoolDownStarted
	    {
		    add { _CoolDownStarted += value; }
		    remove { _CoolDownStarted -= value; }
	    }

	    private dravivioWeakEvent<dravivioTrainingAction> _CoolDownFinished;
	    public event dravivioTrainingAction CoolDownFinished
	    {
		    add { _CoolDownFinished += value; }
		    remove { _CoolDownFinished -= value; }
	    }

	    Timer trainingTimer = null;
        Timer warmpUpTimer = null;
		Timer coolDownTimer = null;

		protected float warmUpResistance;
		protected float coolDownResistance;

        /// <summary>
        /// Gate for warm-up and cool-down counting: pedalingStartGap sums seconds of continuous
        /// pedaling by any local member, and once it passes 3 the phase clock starts; the gap
        /// itself is never counted.
        /// </summary>
        bool pedalingStartConfirmed = false;
        double pedalingStartGap = 0;

	    private dravivioUser _creator;
	    public dravivioUser Creator
	    {
		    get { return _creator; }
		    set
		    {
			    // Write-once: the first non-null value sticks, and later sets, including null, are
			    // ignored.
			    if (_creator == null && value != null)
				    _creator = value;
		    }
	    }

        public bool HotCalibrationInProgress { get; set; }
        public bool HotCalibrationFinished { get; set; }

	    /// <summary>
	    /// Set while a tick is running; because lock(this) is reentrant, this flag is what stops a
	    /// tick re-entered on the same thread from running twice.
	    /// </summary>
	    bool timerRecursiveLock = false;

        public dravivioTraining()
        {
            HotCalibrationInProgress = false;
            members.ItemAdded += members_ItemAdded;
            members.ItemRemoved += members_ItemRemoved;
        }

	    public bool WarmUpActive
	    {
			get { return warmpUpTimer != null; }
	    }
		public bool CoolDownActive
		{
			get { return coolDownTimer != null; }
		}
		public float WarmpUpResistance
		{
			get { return warmUpResistance; }
			set { warmUpResistance = value; }
		}
		public float CoolDownResistance
		{
			get { return coolDownResistance; }
			set { coolDownResistance = value; }
		}
	    public double ElapsedWarmUpTime
	    {
		    get { return elapsedWarmup; }
	    }
	    public double ElapsedCoolDown
	    {
		    get { return elapsedCoolDown; }
	    }
	    public double ElapsedTime
        {
            get { return elapsedTime; }
        }

		/// <summary>
		/// returns warmup or cooldown  info (device log handling)
		/// </summary>
		public double ElapsedAnyTime
		{
			get
			{
				if (WarmUpActive)
					return ElapsedWarmUpTime;
				if (CoolDownActive)
					return ElapsedCoolDown;
				return ElapsedTime;
			}
		}

        public bool IsStarted
        {
            get { return trainingTimer != null; }
        }
        public bool IsPaused
        {
            // False once finished or before Start, even if Pause had set the flag.
            get { return IsStarted && paused && !finished; }
        }
        public bool IsFinished
        {
            get { return finished; }
        }

		public bool IsCancelled
		{
			get;
			private set;
		}

        public virtual bool Start()
        {
			lock (this)
			{
				if (finished)
					return false;
				if (trainingTimer != null)
					return false;
				// Starting the main training ends any running warm-up, raising WarmUpFinished
				// before TrainingStarted.
				EndWarmUp();
				lastTick = DateTime.Now;
				// Due time 0 fires the first tick at once, with a diff near zero since lastTick
				// was just set.
				trainingTimer = new Timer(TrainingTimerTick, null, 0, 250);
				CallEvent(_TrainingStarted, this);
				return true;
			}
		}

		public virtual bool StartCoolDown()
		{
			lock (this)
			{
				// Cool-down is allowed only after End has finished the training and no timer is
				// running.
				if (!finished)
					return false;
				if (trainingTimer != null)
					return false;
				if (warmpUpTimer != null)
					return false;
				if (coolDownTimer != null)
					return false;
				lastTick = DateTime.Now;
				pedalingStartGap = 0;
				pedalingStartConfirmed = false;
				coolDownTimer = new Timer(TrainingTimerTick, null, 0, 250);
				CallEvent(_CoolDownStarted, this);
				return true;
			}
		}

		public virtual bool StartWarmpUp()
	    {
			lock (this)
			{
				if (finished)
					return false;
				if (trainingTimer != null)
					return false;
				if (warmpUpTimer != null)
					return false;
				if (coolDownTimer != null)
					return false;
				lastTick = DateTime.Now;
				pedalingStartConfirmed = false;
				pedalingStartGap = 0;
				warmpUpTimer = new Timer(TrainingTimerTick, null, 0, 250);
				CallEvent(_WarmUpStarted, this);
				return true;
			}
		}

	    public virtual dravivioTrainingType TrainingType
	    {
		    get { return dravivioTrainingType.Unspecify; }
	    }

        protected virtual void TrainingProgress(double elapsedTimeDiff)
        {
		    
        }

        /// <summary>
        /// Returns false, raising nothing, when the member was not in the list.
        /// </summary>
        public virtual bool RemoveMemeber(dravivioTrainingMember memberToRemove)
        {
            if (!members.Remove(memberToRemove))
                return false;
	        CallEvent(_MemberRemoved, memberToRemove);
            return true;
        }

	    public virtual bool AddMember(dravivioTrainingMember memberToAdd)
        {
	        // Only adjusts the clock: a local member resuming an activity raises elapsed time to
	        // at least that activity's duration, so 0 becomes 600 for a 10-minute activity. It
	        // never adds the member and always returns false, leaving the adding to subclasses.
	        var loc = memberToAdd as dravivioTrainingLocalUser;
	        if (loc != null && loc.Activity != null)
	        {
		        if (loc.Activity.Duration.TotalSeconds > 0)
			        elapsedTime = Math.Max(elapsedTime, loc.Activity.Duration.TotalSeconds);
	        }
	        return false;
        }

	    public dravivioITrainingMember[] Members
        {
            get { return members.ToArray(); }
        }

        public dravivioTrainingLocalUser[] LocalMembers
        {
            get { return members.OfType<dravivioTrainingLocalUser>().ToArray(); }
        }

        private bool IsPedalingSomeone
        {
            get 
            {
                return members.OfType<dravivioTrainingLocalUser>().Any(m => m.IsPedaling);
            }
        }

        private void TrainingTimerTick(object state)
        {
			lock (this)
			{
				if (timerRecursiveLock)
					return;
				timerRecursiveLock = true;
				// A gap below zero (clock set back) or over 5 s is not counted; the tick only
				// rebases lastTick.
				double diff = DateTime.Now.Subtract(lastTick).TotalSeconds;
				if (diff < 0 || diff > 5) //max 5 sec overlap (if training break outside function)
				{
					lastTick = DateTime.Now;
					timerRecursiveLock = false;
					return;
				}

				if (warmpUpTimer != null)
				{
					// Example at 250 ms ticks: the gap reaches 3.25 s on the 13th pedaling tick,
					// confirming the start, and warm-up time grows from the next tick; a tick
					// without pedaling before that resets the gap to 0.
					if (pedalingStartConfirmed)
						elapsedWarmup += diff;
					else if (IsPedalingSomeone)
					{
						pedalingStartGap += diff;
						if (pedalingStartGap > 3)
							pedalingStartConfirmed = true;
					}
					else
						pedalingStartGap = 0;
				}
				else if (coolDownTimer != null)
				{
					if (pedalingStartConfirmed)
						elapsedCoolDown += diff;
					else if (IsPedalingSomeone)
					{
						pedalingStartGap += diff;
						if (pedalingStartGap > 3)
							pedalingStartConfirmed = true;
					}
					else
						pedalingStartGap = 0;
				}
				else if (!finished && !paused)
					elapsedTime += diff;

				// TrainingProgress runs on every accepted tick, in warm-up and cool-down too,
				// before lastTick moves and TrainingTimeChanged fires.
				TrainingProgress(diff);
				lastTick = DateTime.Now;
				CallEvent(_TrainingTimeChanged, this);
				timerRecursiveLock = false;
			}
        }

        public virtual bool Resume()
        {
            if (!paused || !IsStarted || finished)
                return false;
            // Rebasing lastTick here means the first tick after resuming counts only time since
            // the resume.
            lastTick = DateTime.Now;
            paused = false;
            CallEvent(_TrainingResume, this);
            return true;
        }

		public virtual bool Pause()
        {
            if (paused || !IsStarted || finished)
                return false;
            paused = true;
            CallEvent(_TrainingPaused, this);
            return true;
        }

	    public virtual bool End()
	    {
		    // Ends the active side phase first: during cool-down or warm-up, End only stops that
		    // phase and returns true, leaving finished unchanged; only when neither is running
		    // does it finish the main training.
		    if (EndCoolDown())
			    return true;
		    if (EndWarmUp())
			    return true;
			if (!IsStarted || finished)
                return false;
            if (trainingTimer != null)
            {
                trainingTimer.Dispose();
                trainingTimer = null;
            }
            finished = true;
            CallEvent(_TrainingFinished, this);
            return true;
        }

		public void Cancel()
		{
			// Cancel sets the flag and makes a single End call, so during warm-up or cool-down
			// only that phase stops.
			IsCancelled = true;
			End();
		}

	    public void ImportRunningActivity()
        {
	        foreach (var loc in LocalMembers)
	        {
		        loc.ImportRunningActivity();
	        }
        }

	    public void DeleteRunningActivity()
        {
			foreach (var loc in LocalMembers)
			{
				loc.DeleteRunningActivity();
			}
		}

        void members_ItemRemoved(object sender, EventArgs e)
        {
	        CallEvent(_MemberRemoved, sender);
        }

        void members_ItemAdded(object sender, EventArgs e)
        {
	        CallEvent(_MemberAdded, sender);
        }

        public void Dispose()
        {
			// Stops all three timers without raising any finish event, then disposes every member.
			if (coolDownTimer != null)
			{
				coolDownTimer.Dispose();
				coolDownTimer = null;
			}
			if (warmpUpTimer != null)
			{
				warmpUpTimer.Dispose();
				warmpUpTimer = null;
			}
			if (trainingTimer != null)
            {
                trainingTimer.Dispose();
                trainingTimer = null;
            }
            foreach (var m in members)
            {
                m.Dispose();
            }
        }

		private bool EndWarmUp()
		{
			if (warmpUpTimer == null)
				return false;
			warmpUpTimer.Dispose();
			warmpUpTimer = null;
			CallEvent(_WarmUpFinished, this);
			return true;
		}

		private bool EndCoolDown()
		{
			if (coolDownTimer == null)
				return false;
			coolDownTimer.Dispose();
			coolDownTimer = null;
			CallEvent(_CoolDownFinished, this);
			return true;
		}
    }
}
