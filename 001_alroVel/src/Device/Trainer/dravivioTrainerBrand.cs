/*
 * Pairs a brand name with whether any of its trainer types is featured.
 */
namespace alroVel.Device.Trainer
{
    public class dravivioTrainerBrand
    {
        public string Name { get; set; }
        public bool Featured { get; set; }

        public dravivioTrainerBrand(string name, bool featured)
        {
            Name = name;
            Featured = featured;
        }
    }
}
