using alroVel.Device.Trainer;

namespace alroVel.Device.Mock
{
    /// <summary>
    /// The trainer types of the simulator; they are offered beside the synchronised list and are
    /// never synchronised or saved.
    /// </summary>
    public static class dravivioMockTrainerTypeFactory
    {
        public const string BRAND_MOCK = "Simulator";

        public static dravivioTrainerType[] CreateTrainerTypes()
        {
            return new[]
            {
                new dravivioTrainerType
                {
                    Id = dravivioTrainerType.ID_MOCK,
                    Name = "Trainer Simulator",
                    Brand = BRAND_MOCK,
                    TrainerClass = dravivioTrainerTypeClass.MOCK
                }
            };
        }
    }
}
