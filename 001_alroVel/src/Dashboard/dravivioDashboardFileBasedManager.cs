using log4net;



using alroVel.Dashboard;

using alroVel.User;
using alroVel.Notification;

namespace alroVel.Dashboard
{
    /// <summary>
    /// Class that manages editing Dashboards.
    /// This implementation provides a file-based implementation.
    /// </summary>
    public class dravivioDashboardFileBasedManager : dravivioDashboardManager
    {
        /// <summary>
        /// Constructs a file-based Dashboard manager for the given user
        /// </summary>
        public dravivioDashboardFileBasedManager(dravivioUser user, dravivioNotificationList notificationList) : base(user,notificationList)
        {
    
        }

     


        /// <summary>
        /// Setup the _container with a dravivioDashboardFileStorageManager
        /// </summary>
        protected override void SetupContainers()
        { 
            // Each call replaces _container with a new file storage manager built from whatever
            // Dashboard holds at that moment, so a later change to Dashboard is not seen until
            // this runs again.
            _container = new dravivioDashboardFileStorageManager(Dashboard);  
        }

    

    }
}
