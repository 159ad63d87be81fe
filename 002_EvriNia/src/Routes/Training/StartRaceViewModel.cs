/*
 * Runs the race-start dialog: an optional warm-up, then a one-second countdown from "10" to "GO!",
 * after which it publishes StartTrainingMessage(false) and collapses the panel. It subscribes to
 * the messenger on construction to learn when a race-mode warm-up ends, and unsubscribes once the
 * countdown starts.
 */
using Caliburn.Micro;
using System;
using System.Windows.Threading;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  public class StartRaceViewModel : BaseDialogViewModel, Caliburn.Micro.IHandle<WarmUpFinishedMessage>
  {
    int counter = 0;
    /// <summary>
    /// There are eleven entries, and counter indexes into them.
    /// </summary>
    private string[] timerValues = new string[] { "10", "9", "8", "7", "6", "5", "4", "3", "2", "1", "GO!" };
    private readonly DispatcherTimer timer;

    private bool _showTimer;

    public bool ShowTimer
    {
      get { return _showTimer; }
      set 
      { 
        _showTimer = value; 
        NotifyOfPropertyChange("ShowTimer");
      }
    }

    private bool _showWarmup;

    private string _currentTimerValue;

    public string CurrentTimerValue
    {
      get { return _currentTimerValue; }
      set 
      { 
        _currentTimerValue = value; 
        NotifyOfPropertyChange("CurrentTimerValue");
      }
    }

    public bool ShowWarmup
    {
      get { return _showWarmup; }
      set 
      { 
        _showWarmup = value; 
        NotifyOfPropertyChange("ShowWarmup");
      }
    }

    public StartRaceViewModel()
    {
      messenger.Subscribe(this);
      timer = new DispatcherTimer();
      timer.Interval = new TimeSpan(0, 0, 1);
      timer.Tick += timer_Tick;
      ShowWarmup = Properties.RideSettings.Default.WarmUp;
    }

    void timer_Tick(object sender, EventArgs e)
    {
      // Example: the first tick shows "9"; the tick after "GO!" (index 10) makes counter 11, which
      // is past the end, so "GO!" stays visible for one second before training starts.
      counter++;
      if(counter > timerValues.Length - 1)
      {
        timer.Stop();        
        messenger.PublishOnUIThread(new StartTrainingMessage(false));
        this.CollapsePanel = true;
        return;
      }
      CurrentTimerValue = timerValues[counter];
    }

    public void StartRace()
    {
      ShowTimer = true;
      // Counter starts at 0, so "10" is shown immediately, before the first tick.
      CurrentTimerValue = timerValues[counter];
      timer.IsEnabled = true;
      timer.Start();
      // Unsubscribing prevents a later WarmUpFinishedMessage from starting the countdown again.
      messenger.Unsubscribe(this);
    }

    public void StartWarmUp()
    {
      // The countdown is started only when a race-mode WarmUpFinishedMessage arrives.
      messenger.PublishOnUIThread(new StartTrainingMessage(true));      
      CollapsePanel = true;  
    }

    public void Handle(WarmUpFinishedMessage message)
    {
      // Warm-ups that are not in race mode are left to the plain training dialog.
      if(!message.RaceMode)
        return;

      this.CollapsePanel = false;
      StartRace();
    }

    public void Unloaded()
    {
      // Stopping the timer prevents the start message from being published after unload.
      if(timer != null)
        timer.Stop();
    }
  }
}
