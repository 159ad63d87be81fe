using System;

namespace EvriNia.Routes.Messages
{
    /// <summary>
    ///  Object used to send current route request bubbling upwards
    /// </summary>
    public class CurrentRouteRequestMessage
    {
        public CurrentRouteRequestMessage()
        {
        }
    }
}
