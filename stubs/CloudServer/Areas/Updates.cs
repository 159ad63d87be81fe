// Stand-in of the update server (not the maker's): the client's UpdaterUrl (/updates/) answers the newest version.
using System;
using System.Linq;
using System.Text;

namespace CloudServer
{
    public partial class CloudServer
    {
        /// <summary>The newest version of data/updates.json, as plain text ("1.0.0"), as the client's Updater reads it.</summary>
        private void AreaUpdates()
        {
            Route("GET", "/updates", r => new CloudFile(Encoding.UTF8.GetBytes(State.Table("updates").Select(u => Version.Parse((string)u["version"])).Max().ToString()), "text/plain"), false);
        }
    }
}
