/*
 * Training-context command message whose meaning lies entirely in MessageType. The constructor is
 * private, so instances come only from the static properties. Each property is expression-bodied
 * and builds a new instance on every read, so two reads never return the same object, and setting
 * Sender on one leaves the others untouched.
 */
namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// EventAggregator message object used to pass actions within training context.
    /// </summary>
    public class TrainingMessage
    {
        public MessageType MessageType { get; private set; }

        /// <summary>
        /// Every factory leaves Sender null; it is publicly settable so a publisher can fill it in
        /// after getting the message.
        /// </summary>
        public object Sender { get; set; }

        private TrainingMessage(MessageType type, object sender = null)
        {
            MessageType = type;
            Sender = sender;
        }

        public static TrainingMessage PauseTraining => new TrainingMessage(MessageType.PauseTraining);

        public static TrainingMessage ResumeTraining => new TrainingMessage(MessageType.ResumeTraining);

        public static TrainingMessage StopTraining => new TrainingMessage(MessageType.StopTraining);

        public static TrainingMessage RestartTraining => new TrainingMessage(MessageType.RestartTraining);
        public static TrainingMessage HideLapView => new TrainingMessage(MessageType.HideLapView);

        public static TrainingMessage ShowCoolDown => new TrainingMessage(MessageType.ShowCoolDown);

        public static TrainingMessage CloseTrainingDetail => new TrainingMessage(MessageType.CloseTrainingDetail);

        public static TrainingMessage CloseRouteResults => new TrainingMessage(MessageType.CloseRouteResults);
        public static TrainingMessage WindowClosing => new TrainingMessage(MessageType.WindowClosing);

        public static TrainingMessage ExitTraining => new TrainingMessage(MessageType.ExitTraining);
    }
}
