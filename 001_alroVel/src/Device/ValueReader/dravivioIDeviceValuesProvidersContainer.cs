namespace alroVel.Device.ValueReader
{
    public interface dravivioIDeviceValuesProvidersContainer
    {
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;
        dravivioIDeviceValuesProvider[] ValuesProviders { get; }
    }
}
