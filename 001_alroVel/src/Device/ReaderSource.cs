namespace alroVel.Device
{
    /// <summary>
    /// Where a reading comes from; dravivioDevicePriorities ranks sources per attribute.
    /// </summary>
    public enum ReaderSource
    {
        OtherSource,
        Simulator,
        PowerMeter_general,
        PowerMeter_Pedal,
        PowerMeter_Crank,
        PowerMeter_RearHub,
        PowerMeter_PowerCal,
        Ant_Torq_Freqence_reader,
        CadenceOnlySensor,
        SpeedOnlySensor,
        ComboSensor,
        HeartRateSensor,
        Trainer_FEC_GeneralDataPage,
        Trainer_FEC_StationaryBikePage,
        Trainer_FEC_TrainerReader,
        Trainer_FEC_TrainerTorqPage,
        Talrodor_Indoor_HUB,
        KineticInRide,
        SRM_trainer,
        Kettler,
        Cyclus2
    }
}
