/*
 * Keeps the difference between the server and local clocks, fetched from the race manager. It
 * turns local time into server time by adding that difference, so a positive offset means the
 * server is ahead.
 */
using alroVel;
using alroVel.OnlineRace;
using System;
using System.Threading.Tasks;

namespace EvriNia.OnlineRaces
{
    /// <summary>
    /// Provides time of the server, handles time differences between client and server
    /// </summary>
    public class ServerTimeService
    {
        private readonly dravivioOnlineRaceManager _manager;

        public ServerTimeService(dravivioOnlineRaceManager manager)
        {
            _manager = manager;
        }

        public TimeSpan TimeOffset { get; private set; }

        public async Task<bool> Refresh()
        {
            try
            {
                TimeOffset = await _manager.GetServerTimeDiff();
            }
            catch (alroVelException)
            {
                // On a backend error the offset falls back to zero, so GetServerTime returns plain
                // local time, and the caller is told through the false result.
                TimeOffset = TimeSpan.Zero;
                return false;
            }
            return true;
        }

        public DateTime GetServerTime()
        {
            return DateTime.Now.Add(TimeOffset);
        }
    }
}
