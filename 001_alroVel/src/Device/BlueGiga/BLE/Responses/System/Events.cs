using System;
using log4net;
using System.Net.Json;
using System.Runtime.Serialization.Json;
using alroVel.Device.BlueGiga.BLE.Responses.Connection;
using alroVel.Device.BlueGiga.BLE.Responses.GAP;



namespace alroVel.Device.BlueGiga.BLE.Responses.System
{
    /// <summary>
    /// The response triggered by a <see cref="BlueGiga.BLE.Commands.System.MessageAesEncryptCommand"/>.
    /// </summary>
    public class AesEncryptEventArgs : EventArgs
    {
        /// <summary>
        /// Readonly fixes only the reference; every subscriber shares this array and can still
        /// change its bytes.
        /// </summary>
        public readonly byte[] data;

        /// <summary>
        /// Stores the caller's array as given, so null or empty input reaches subscribers
        /// unchanged.
        /// </summary>
        public AesEncryptEventArgs(byte[] data)
            : base()
        {
            this.data = data;
        }
    }

    /// <summary>
    /// The response triggered by an <see cref="BlueGiga.BLE.Commands.System.MessageAesDecryptCommand"/>.
    /// </summary>
    public class AesDecryptEventArgs : EventArgs
    {
        public readonly byte[] data;
        public AesDecryptEventArgs(byte[] data)
            : base()
        {
            this.data = data;
        }
    }

}
