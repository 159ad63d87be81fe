namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// EventAggregator message object used to pass end training action between contexts
    /// </summary>
    public class EndTrainingMessage
    {
        public object Sender { get; set; }

        public EndTrainingMessage(object sender)
        {
            this.Sender = sender;
        }

        /// <summary>
        /// A null Sender means the end was not raised by a particular context.
        /// </summary>
        public EndTrainingMessage()
        {
            this.Sender = null;
        }
    }
}
