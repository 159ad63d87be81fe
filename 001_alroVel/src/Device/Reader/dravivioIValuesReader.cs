namespace alroVel.Device.Reader
{
    /// <summary>
    /// The current value of each attribute, as chosen from all devices.
    /// </summary>
    public interface dravivioIValuesReader
    {
        dravivioAttributeValue[] CurrentValues { get; }
        dravivioAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType);
    }
}
