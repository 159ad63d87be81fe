namespace alroVel.Device
{
    public delegate void RemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action);

    public enum RemoteControlActionType
    {
        Button_Left_Click,
        Button_Left_LongClick,
        Button_Middle_Click,
        Button_Middle_LongClick,
        Button_Right_Click,
        Button_Right_LongClick,
        Button_Ketller_Plus,
        Button_Kettler_Minus,
        KETTLER_S_LeftUp,
        KETTLER_S_LeftDown,
        KETTLER_S_RightUp,
        KETTLER_S_RightDown,
        KETTLER_S_OK,
        KETTLER_S_Plus,
        KETTLER_S_Minus,
        CyclusLeft,
        CyclusRight,
        CyclusGearUp,
        CyclusGearDown,
        CyclusOK,
        CyclusESC,
        // Buttons of remotes that no device of this program raises; the training views handle them.
        RightLeft,
        DpadDown,
        MountainModeId,
        SlideOneUp,
        SlideOneDown
    }
}
