namespace alroVel.Device.PedalData
{
    /// <summary>
    /// First byte of each frame of the advanced pedal data characteristic.
    /// </summary>
    public enum dravivioPedalDataPacketType : byte
    {
        GeneralInfo = 1,
        TangentialPower = 2,
        RadialPower = 3
    }
}
