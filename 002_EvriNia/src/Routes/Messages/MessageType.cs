/*
 * Command names for controlling training, hiding or showing views, closing screens and exiting.
 */
namespace EvriNia.Routes.Messages
{
    public enum MessageType
    {
        PauseTraining,
        ResumeTraining,
        StopTraining,
        RestartTraining,
        HideLapView,
        ShowCoolDown,
        CloseTrainingDetail,
        CloseRouteResults,
        WindowClosing,
        ExitTraining
    }
}
