namespace alroVel.Device.ValueReader
{
    public interface dravivioIDeviceValuesProvider
    {
        event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue;
        dravivioDeviceAttributeValue[] CurrentValues { get; }
        dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType);
    }
}
