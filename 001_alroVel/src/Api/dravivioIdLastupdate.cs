/*
 * Pairs an integer Id with a long Lastupdate value; the constructor sets both and both stay
 * settable.
 */
using System.Net.Json;

namespace alroVel.Api
{
    public class dravivioIdLastupdate
    {
        public int Id { get; set; }
        public long Lastupdate { get; set; }
        
        public dravivioIdLastupdate(int id, long lastupdate)
        {
            this.Id = id;
            this.Lastupdate = lastupdate;
        }
    }
}
