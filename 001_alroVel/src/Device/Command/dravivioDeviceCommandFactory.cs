/*
 * Static helpers that build trainer commands: power, slope and control-mode commands carry a typed
 * parameter, while the control-mode query builds a plain command with no parameter, so callers
 * never construct command types directly.
 */
namespace alroVel.Device.Command
{
    public static class dravivioDeviceCommandFactory
    {
        public static dravivioDeviceCommand SetPower(int power)
        {
            return new dravivioDeviceCommand<int>(dravivioDeviceCommandType.SetPower, power);          
        }

        public static dravivioDeviceCommand SetSlope(float slope)
        {
            return new dravivioDeviceCommand<float>(dravivioDeviceCommandType.SetSlope, slope);
        }

        public static dravivioDeviceCommand GetResistaceControlType()
        {
            return new dravivioDeviceCommand(dravivioDeviceCommandType.GetResistanceControlType);
        }

        public static dravivioDeviceCommand SetResistaceControlType(dravivioDeviceTrainerControlMode controMode)
        {
            return new dravivioDeviceCommand<dravivioDeviceTrainerControlMode>(dravivioDeviceCommandType.SetResistanceControlType, controMode);
        }
    }
}
