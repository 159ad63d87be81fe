namespace alroVel
{
    /// <summary>
    /// Measured or derived quantity. The numbers are the attribute ids the web service uses in
    /// aggregates, totals and time series; ids of 1000 and above are never uploaded.
    /// </summary>
    public enum dravivioAttribute
    {
        Speed = 1,
        Cadence = 2,
        HeartRate = 3,
        Power = 4,
        PowerBalance = 5,
        Altitude = 6,
        Teplota = 7,
        Dest = 10,
        RouteDest = 11,
        Lat = 12,
        Lon = 13,
        Top = 14,
        Work = 20,
        TSSMeter = 56,
        IF = 57,
        TargetSlope = 1001,
        TargetPower = 1002,
        TargetFTP = 1003,
        TargetPowerPerKg = 1004
    }
}
