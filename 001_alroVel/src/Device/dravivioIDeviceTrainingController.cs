namespace alroVel.Device
{
    /// <summary>
    /// A trainer with its own console that follows the training: start, pause, end and the
    /// resistance shown during warm-up and cool-down.
    /// </summary>
    public interface dravivioIDeviceTrainingController
    {
        string ResistanceText { get; set; }
        string TrainingDisplayText { get; set; }
        void StartTraining();
        void PauseTraining();
        void ResumeTraining();
        void EndTraining();
    }
}
