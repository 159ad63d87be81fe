/*
 * Empty message whose type alone asks for a search to run.
 */
namespace EvriNia.Routes.Messages
{
    public class ForceSearchMessage
    {
       public ForceSearchMessage()
        {
        }
    }
}
