/*
 * Makes the user manager use file storage by assigning a dravivioUserFileStorageManager in
 * SetupContainer, which the base constructor calls before loading users.
 */
using System.Net.Json;
using alroVel.User.Social;
using alroVel.Api;
using alroVel.Device;
using alroVel.Synchronization;
using alroVel.User.Login;

namespace alroVel.User
{
    public class dravivioUserFileBasedManager: dravivioUsersManager
    {
        protected override void SetupContainer()
        {
            this.storage = new dravivioUserFileStorageManager();
        }
    }
}
