namespace alroVel.Device.Model
{
    /// <summary>
    /// One line of device information as shown to the user.
    /// </summary>
    public class dravivioDeviceInformationDisplayItem
    {
        public dravivioDeviceInformationDisplayItem(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}
