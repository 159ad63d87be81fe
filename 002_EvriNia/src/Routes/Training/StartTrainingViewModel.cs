/*
 * Starts non-race training, either directly or after a warm-up, by publishing StartTrainingMessage
 * and collapsing the panel. When a non-race warm-up finishes, training starts on its own, and the
 * dialog then unsubscribes from the messenger.
 */
using Caliburn.Micro;
using EvriNia.Routes.Messages;
using EvriNia.Training;

namespace EvriNia.Routes.Training
{
  public class StartTrainingViewModel : BaseDialogViewModel, IHandle<WarmUpFinishedMessage>, IHandle<StartWarmUpMessage>
  {   
    private bool _showWarmup;    
    public bool ShowWarmup
    {
      get { return _showWarmup; }
      set 
      { 
        _showWarmup = value; 
        NotifyOfPropertyChange("ShowWarmup");
      }
    }  
    public StartTrainingViewModel()
    {
      messenger.Subscribe(this);
      ShowWarmup = Properties.RideSettings.Default.WarmUp;
    }               

    public void StartTraining()
    {
      messenger.PublishOnUIThread(new StartTrainingMessage(false));
      CollapsePanel = true;  
      messenger.Unsubscribe(this);
    }

    public void StartWarmUp()
    {
      messenger.PublishOnUIThread(new StartTrainingMessage(true));      
      CollapsePanel = true;  
    }

    public void Handle(WarmUpFinishedMessage message)
    {
      // Race-mode warm-ups are left to the race-start dialog.
      if(message.RaceMode)
        return;

      StartTraining();
    }

    public void Handle(StartWarmUpMessage message)
    {
      // The panel is collapsed when a warm-up is started by a message.
      CollapsePanel = true;
    }
  }
}
