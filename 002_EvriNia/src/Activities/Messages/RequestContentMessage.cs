namespace EvriNia.Activities.Messages
{
    /// <summary>
    /// A tab of the activity detail asks for its data by its name; the detail answers with the
    /// tab's Set...Message.
    /// </summary>
    public class RequestContentMessage
    {
        public RequestContentMessage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
