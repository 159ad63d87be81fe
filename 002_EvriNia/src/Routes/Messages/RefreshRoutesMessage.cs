/*
 * Empty message whose type alone asks subscribers to refresh routes.
 */
namespace EvriNia.Routes.Messages
{
    public class RefreshRoutesMessage
    {
       public RefreshRoutesMessage()
        {
        }
    }
}
