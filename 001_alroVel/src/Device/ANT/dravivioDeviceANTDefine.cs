namespace alroVel.Device.ANT
{
    public static class dravivioDeviceANTDefine
    {
        /// <summary>
        /// Network keys set on slots 0 and 1 of each stick. The real keys are issued to licensed
        /// ANT+ adopters and are not part of this source; these are placeholders.
        /// </summary>
        public static readonly byte[] ANT_NETWORK_KEY_BRINEDEX = new byte[8];
        public static readonly byte[] ANT_NETWORK_KEY_ANTSPORT = new byte[8];
    }
}
