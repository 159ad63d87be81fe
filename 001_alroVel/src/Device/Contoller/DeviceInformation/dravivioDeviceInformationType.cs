/*
 * Kinds of identifying text a device can report, from maker to software revision.
 */
namespace alroVel.Device.Contoller.DeviceInformation
{
    public enum dravivioDeviceInformationType
    {
        Manufacturer_Name,
        Model_Number,
        Serial_Number,
        Hardware_Revision,
        Firmware_Revision,
        Software_Revision
    }
}
