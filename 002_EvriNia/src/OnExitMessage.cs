namespace EvriNia
{
    /// <summary>
    /// Published once when the program ends, before the backend is disposed.
    /// </summary>
    public class OnExitMessage
    {
    }
}
