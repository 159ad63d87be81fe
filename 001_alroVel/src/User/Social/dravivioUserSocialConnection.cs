/*
 * Holds one service link, made of its type and whether the user is connected. Every set of either
 * property calls the change notification with that property's name.
 */
using alroVel.Api;

namespace alroVel.User.Social
{
    /// <summary>
    /// Socialni site
    /// </summary>
    public class dravivioUserSocialConnection : dravivioPropertyChangeNotificator
    {
        bool conected = false;
        dravivioUserSocialConnectionType type;

        /// <summary>
        /// Typ socialni site
        /// </summary>
        public dravivioUserSocialConnectionType ConnectionType
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
                OnPropertyChanged("ConnectionType");
            }
        }
        
        /// <summary>
        /// Je uzivatel prepojen ?
        /// </summary>
        public bool Connected
        {
            get { return conected; }
            set
            {
                conected = value;
                OnPropertyChanged("Connected");
            }
        }

        /// <summary>
        /// Gives the type and flag, e.g. "Strava - connected:True".
        /// </summary>
        public override string ToString()
        {
            return $"{type} - connected:{conected}";
        }
    }
}
