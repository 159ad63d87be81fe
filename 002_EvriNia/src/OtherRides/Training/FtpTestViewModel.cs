/*
 * Shows an FTP-test training of type dravivioTrainingFTPTestLocalUser through the workouts
 * TrainingViewModel, passing it on with fixed base-constructor arguments.
 */
using alroVel.Training.FTPTest;
using EvriNia.Workouts.Training;

namespace EvriNia.OtherRides.Training {

    public class FtpTestViewModel : EvriNia.Workouts.Training.TrainingViewModel {

        public FtpTestViewModel(dravivioTrainingFTPTestLocalUser localTraining)
            : base(localTraining, null, true, false) {
        }
    }
}
