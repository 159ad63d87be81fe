namespace alroVel.Device.Trainer
{
    public enum dravivioDeviceTrainerTypeCategory
    {
        Popular,
        Other,
        Mock
    }
}
