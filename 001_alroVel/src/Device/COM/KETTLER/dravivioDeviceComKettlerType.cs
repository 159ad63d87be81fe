namespace alroVel.Device.COM.KETTLER
{
    /// <summary>
    /// Console models. 0 means not yet detected and is handled like UNKNOWN.
    /// </summary>
    public enum dravivioDeviceComKettlerType
    {
        UNKNOWN = 1,
        OLD,
        XROWE3,
        DX1,
        RX1,
        RX7,
        XTR1,
        XTR2,
        MARATHON,
        BOSTON,
        ERGORACE,
        ERGORACER,
        ErgoCoach,
        X1,
        X3,
        X5,
        X7,
        MX1,
        CTR2,
        E3,
        E5,
        E7,
        EX1,
        EXT7,
        SATURA,
        SATURA_EXT,
        ELYX5,
        ELYX7,
        UNIX_E,
        AXIOMP2,
        SynCrossV3
    }
}
