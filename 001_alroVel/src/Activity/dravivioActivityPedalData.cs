/*
 * Holds raw pedal-dynamics packets split into left and right legs and turns them into a versioned
 * JSON object. Add routes each packet by the isLeft flag to one of two legs created with the
 * object. Each leg encodes its own packets as a base64 gzip string. FilePath is only stored here
 * and is read by other code.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Runtime.Serialization;
using alroVel.Device.PedalData;
using alroVel.IO;

namespace alroVel.Activity
{ 
    /**
     * @brief Container for raw pedaling dynamic sensor data received from bluetooth LE power meter.
     */
    public class dravivioActivityPedalData
    {
        private dravivioActivityPedalDataLeg Left { get; }
            = new dravivioActivityPedalDataLeg();

        private dravivioActivityPedalDataLeg Right { get; }
            = new dravivioActivityPedalDataLeg();

        public bool IsEmpty
        {
            get { return Left.IsEmpty && Right.IsEmpty; }
        }

        public string FilePath { get; set; }

        public dravivioActivityPedalDataLeg Get(bool isLeft)
        {
            return isLeft ? Left : Right;
        }

        public void Add(bool isLeft, dravivioBlePedalDataPacket packet)
        {
            dravivioActivityPedalDataLeg leg = Get(isLeft);
            leg.Add(packet);
        }

        public JsonObject GetJsonObject()
        {
            // When neither leg holds packets, no object is built, and GetJsonString receives null.
            if(IsEmpty)
            {
                return null;
            }

            var obj = new JsonObject();
            // A leg with no packets encodes to null, so only one of left and right may carry data;
            // both members are optional.
            obj.Left = Left.GetStringEncoded();
            obj.Right = Right.GetStringEncoded();
            return obj;
        }

        public string GetJsonString()
        {
            return dravivioIOUtils.SaveJsonToString(GetJsonObject());
        }

        [DataContract]
        public class JsonObject
        {
            [DataMember(Name = "version")]
            public string Version
            {
                // Fixed format tag. The empty setter discards any value assigned, for example
                // during deserialization.
                get { return "P1_1"; }
                set { }
            }

            [DataMember(Name = "left", IsRequired = false)]
            public string Left { get; set; }

            [DataMember(Name = "right", IsRequired = false)]
            public string Right { get; set; }
        }
    }
}
