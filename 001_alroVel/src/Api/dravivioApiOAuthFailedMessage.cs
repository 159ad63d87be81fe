/*
 * Message that carries one dravivioUser, which the constructor sets and outside code can only
 * read.
 */
using alroVel.User;

namespace alroVel.Api
{
    public class dravivioApiOAuthFailedMessage
    {
        public dravivioUser User { get; private set; }

        public dravivioApiOAuthFailedMessage(dravivioUser user)
        {
            this.User = user;
        }
    }
}
