/*
 * Decoders for BLE notification payloads that turn raw bytes into attribute values: speed and
 * cadence from cumulative wheel and crank counters, heart rate, power with optional balance and
 * torque-based power, and temperature. Each RecieveData call parses one payload, reading flag bits
 * in the first byte to decide which fields follow and moving an index past each field it reads.
 * The counter-based readers keep the previous revolution count and event time per instance, so
 * their values come from differences between consecutive packets, and one reader should receive
 * one sensor's payloads in arrival order. A payload too short for its flagged fields gives null,
 * or a partial array in the power reader.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.PageReader.BLE
{
    public class dravivioDeviceBleComboReader : dravivioDevicePageReader
    {
        uint lastTimeCrank = 0;
        uint lastRevCrank = 0;
        uint lastTimeWheel = 0;
        uint lastRevWheel = 0;
        /// <summary>
        /// These count consecutive packets with no new crank or wheel event; once a counter reaches
        /// 5, each further such packet reports a zero value.
        /// </summary>
        int zeroCadencePackets = 0;
        int zeroSpeedPackets = 0;

        /// <summary>
        /// Multiplied by wheel revolutions per second to give speed; while it is 0 no speed is
        /// computed and only the zero-speed counter advances.
        /// </summary>
        double circumference = 0;
        public double Circumference
        {
            get { return circumference; }
            set { circumference = value; }
        }
        /// <summary>
        /// A null settings object leaves the current circumference unchanged.
        /// </summary>
        public override void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            if (settings != null) circumference = settings.Circumference;
        }
        public override dravivioAttributeValue[] RecieveData(byte[] data)
        {
            tmLastRecieve = DateTime.Now;
            // Bit 0 of the flag byte marks wheel data and bit 1 crank data; data[0] is read before
            // any length check, so an empty array throws IndexOutOfRangeException.
            bool wheel = (data[0] & 0x01) > 0;
            bool crank = (data[0] & 0x02) > 0;
            List<dravivioAttributeValue> ret = new List<dravivioAttributeValue>();
            uint idx = 1;
            if (wheel)
            {
                // Wheel data is a 32-bit little-endian revolution count followed by a 16-bit event
                // time, six bytes starting at index 1.
                if (data.Length < idx + 6)
                {
                    return null;
                }
                uint rev = data[idx];
                rev += (uint)data[idx + 1] << 8;
                rev += (uint)data[idx + 2] << 16;
                rev += (uint)data[idx + 3] << 24;
                uint time = data[idx + 4];
                time += (uint)data[idx + 5] << 8;

                // Counters wrap, so a value lower than the stored one is treated as having rolled
                // over and the wrap amount is added before subtracting; for example, last time
                // 65000 and new time 500 give expTime 66035, a difference of 1035 ticks.
                ulong expRev = rev;
                ulong irev = lastRevWheel;
                uint time2 = lastTimeWheel;
                uint expTime = time;
                if (irev > expRev)
                {
                    expRev += 0xffffffff;
                }
                if (time2 > expTime)
                {
                    expTime += 0xffff;
                }
                // The event time changes only when a new revolution was seen; dividing the tick
                // difference by 1024 gives seconds, so 2 revolutions over 2048 ticks is 1 rev/s,
                // and with circumference 2.1 the speed is 2.1. Values outside 0 to 30 are dropped
                // but still reset the zero counter.
                if (lastTimeWheel != expTime && this.circumference > 0)
                {
                    double speed = (expRev - irev) / ((expTime - time2) / 1024.0);
                    speed = speed * this.circumference;
                    zeroSpeedPackets = 0;
                    if (speed >= 0 && speed < 30)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Speed, Math.Round(speed, 1)));
                    }
                }
                else {
                    // With no new event, the counter climbs by one per packet until it reaches 5;
                    // from the sixth stale packet in a row, a zero speed is emitted each time and
                    // the counter no longer increases.
                    if (zeroSpeedPackets == 5)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Speed, 0));
                    }
                    else
                    {
                        zeroSpeedPackets += 1;
                    }
                }
                
                // The raw values are stored, not the wrap-adjusted ones, so the next packet
                // compares against what the sensor actually sent.
                lastTimeWheel = time;
                lastRevWheel = rev;
                idx += 6;
            }
            if (crank)
            {
                // Crank data is a 16-bit revolution count and a 16-bit event time; if it is
                // missing, null is returned and any wheel value already decoded is discarded,
                // although the wheel state has already been updated.
                if (data.Length < idx + 4)
                {
                    return null;
                }
                uint rev = data[idx];
                rev += (uint)data[idx + 1] << 8;

                uint time = data[idx + 2];
                time += (uint)data[idx + 3] << 8;

                ulong expRev = rev;
                ulong irev = lastRevCrank;
                uint time2 = lastTimeCrank;
                uint expTime = time;
                if (irev > expRev)
                {
                    expRev += 0xffffffff;
                }
                if (time2 > expTime)
                {
                    expTime += 0xffff;
                }
                if (lastTimeCrank != expTime)
                {
                    zeroCadencePackets = 0;
                    // Revolutions per second times 60 gives rpm: 10 revs at 1024 ticks followed by
                    // 12 revs at 2048 ticks gives 2 / 1 × 60 = 120; values of 300 or more are
                    // dropped.
                    double cadence = (double)(expRev - irev) / ((expTime - time2) / 1024.0) * 60.0;                                     
                    if (cadence >= 0 && cadence < 300)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, Math.Round(cadence,1)));
                    }
                }
                else
                {
                    if (zeroCadencePackets == 5)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, 0));
                    }
                    else
                    {
                        zeroCadencePackets += 1;
                    }
                }
                lastTimeCrank = time;
                lastRevCrank = rev;
            }
            return ret.ToArray();
        }
    }
    /// <summary>
    /// Bit 0 of the flag byte selects a 16-bit little-endian heart rate in bytes 1 and 2, otherwise
    /// a single byte at index 1; for example, 0x2C, 0x01 gives 44 + 256 = 300.
    /// </summary>
    public class dravivioDeviceBleHeartRateReader : dravivioDevicePageReader
    {
        public override dravivioAttributeValue[] RecieveData(byte[] data)
        {
            tmLastRecieve = DateTime.Now;
            if ((data[0] & 0x01) > 0)
            {
                if (data.Length < 3) return null;
                return new dravivioAttributeValue[] { 
                    new dravivioAttributeValue(dravivioAttribute.HeartRate,data[1]+data[2]*256)
                };
            }
            else
            {
                if (data.Length < 2) return null;
                return new dravivioAttributeValue[] { 
                    new dravivioAttributeValue(dravivioAttribute.HeartRate,data[1])
                };
            }
        }
    }
    /// <summary>
    /// Keeps separate wheel and crank histories plus the last accumulated torque, because
    /// torque-based power needs the torque difference between packets.
    /// </summary>
    public class dravivioDeviceBLEPowerReader : dravivioDevicePageReader
    {
        uint lastTimeCrank = 0;
        uint lastRevCrank = 0;
        uint lastTimeWheel = 0;
        uint lastRevWheel = 0;
        int zeroSpeedPackets = 0;
        int zeroCadencePackets = 0;
        uint lastTorq = 0;

        double circumference = 0;
        public double Circumference
        {
            get { return circumference; }
            set { circumference = value; }
        }
        public override void ApplyEnnvironmentSettings(dravivioIDeviceEnvironment settings)
        {
            if (settings != null) circumference = settings.Circumference;
        }
        public override dravivioAttributeValue[] RecieveData(byte[] data)
        {
            tmLastRecieve = DateTime.Now;
            // Flags are taken from byte 0 only: bit 0 marks a balance byte, bit 1 decides whether
            // that byte is reported, bit 2 marks accumulated torque, bit 4 wheel data and bit 5
            // crank data; the fields follow the power value in that order.
            bool pedalPower = (data[0] & 0x01) > 0;
            bool accumPower = (data[0] & 0x02) > 0;
            bool torqPower = (data[0] & 0x04) > 0;
            bool wheel = (data[0] & 0x10) > 0;
            bool crank = (data[0] & 0x20) > 0;
            List<dravivioAttributeValue> ret = new List<dravivioAttributeValue>();
            // Instantaneous power sits at bytes 2 and 3, after the flag bytes; a payload shorter
            // than 4 bytes yields an empty array.
            uint idx = 2;
            if (data.Length < idx + 2)

            {

                return ret.ToArray();

            }
            // Read as an unsigned 16-bit value, so 0xC8, 0x00 gives 200; 4096 and above is not
            // reported.
            int power = data[idx];
            power += (data[idx + 1] << 8);
            if (power >= 0 && power < 4096)
            {
                ret.Add(new dravivioAttributeValue(dravivioAttribute.Power, power));
            }
            idx += 2;
            if (pedalPower)
            {
                // The byte counts in half percent and is reported as 100 minus that value, so a
                // byte of 120 gives 60 and a reported balance of 40; the byte is skipped even when
                // it is not reported.
                if (accumPower)
                {
                    float pwr = data[idx] / 2.0f;
                    ret.Add(new dravivioAttributeValue(dravivioAttribute.PowerBalance, 100.0 - pwr));
                }
                idx += 1;
            }
            uint torq = 0;
            uint torqExp = 0;
            // Torque also wraps at 16 bits and is adjusted against lastTorq; with the flag clear
            // both stay 0, and lastTorq is then set to 0 at the end.
            if (torqPower)
            {
                torq = data[idx];
                torq += (uint)(data[idx + 1] << 8);
                torqExp = torq;
                if (lastTorq > torq)
                {
                    torqExp += 0xffff;
                }
                idx += 2;
            }
            bool powerSet = false;
            if (wheel)
            {
                if (data.Length < idx + 6)
                {
                    return ret.ToArray();
                }
                uint rev = data[idx];
                rev += (uint)data[idx + 1] << 8;
                rev += (uint)data[idx + 2] << 16;
                rev += (uint)data[idx + 3] << 24;
                uint time = data[idx + 4];
                time += (uint)data[idx + 5] << 8;
                ulong expRev = rev;
                ulong irev = lastRevWheel;
                uint time2 = lastTimeWheel;
                uint expTime = time;
                if (irev > expRev)
                {
                    expRev += 0xffffffff;
                }
                if (time2 > expTime)
                {
                    expTime += 0xffff;
                }
                if (lastTimeWheel != expTime && this.circumference > 0)
                {
                    // Wheel event time is divided by 2048 here, where the crank branch divides by
                    // 1024.
                    double speed = (expRev - irev) / ((expTime - time2) / 2048.0);
                    speed = speed * this.circumference;
                    zeroSpeedPackets = 0;
                    if (speed >= 0 && speed < 30)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Speed, Math.Round(speed, 1)));
                    }
                }
                else
                {
                    if (zeroSpeedPackets == 5)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Speed, 0));
                    }
                    else
                    {
                        zeroSpeedPackets += 1;
                    }
                }
                // With torque present, power is recomputed from the torque and wheel-time
                // differences and replaces the instantaneous value: a torque difference of 64 over
                // 2048 ticks gives 128π × 64 / 2048 ≈ 12.57.
                if (torqPower && lastTimeWheel != expTime && lastTorq != torqExp)
                {
                    double newPower = (128.0 * Math.PI) * (double)((torqExp - lastTorq) / (double)(expTime - lastTimeWheel));
                    ret.RemoveAll(x => x.Attribute == dravivioAttribute.Power);
                    ret.Add(new dravivioAttributeValue(dravivioAttribute.Power, newPower));
                    powerSet = true;
                }
                lastTimeWheel = time;
                lastRevWheel = rev;
                idx += 6;
            }
            if (crank)
            {
                if (data.Length < idx + 4)
                {
                    return ret.ToArray();
                }
                uint rev = data[idx];
                rev += (uint)data[idx + 1] << 8;

                uint time = data[idx + 2];
                time += (uint)data[idx + 3] << 8;

                ulong expRev = rev;
                ulong irev = lastRevCrank;
                uint time2 = lastTimeCrank;
                uint expTime = time;
                if (irev > expRev)
                {
                    expRev += 0xffffffff;
                }
                if (time2 > expTime)
                {
                    expTime += 0xffff;
                }
                if (lastTimeCrank != expTime)
                {
                    zeroCadencePackets = 0;
                    double cadence = (double)(expRev - irev) / ((expTime - time2) / 1024.0) * 60.0;
                    if (cadence >= 0 && cadence < 300)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, Math.Round(cadence,1)));
                    }
                }
                else
                {
                    if (zeroCadencePackets == 5)
                    {
                        ret.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, 0));
                    }
                    else
                    {
                        zeroCadencePackets += 1;
                    }
                }
                // Crank-based torque power uses the 64π factor and runs only when the wheel branch
                // did not already set power.
                if (torqPower && powerSet == false && lastTimeCrank != expTime && lastTorq != torqExp)
                {
                    double newPower = (64.0 * Math.PI) * (double)((torqExp - lastTorq)/(double)(expTime - lastTimeCrank));
                    ret.RemoveAll(x => x.Attribute == dravivioAttribute.Power);
                    ret.Add(new dravivioAttributeValue(dravivioAttribute.Power, newPower));
                }
                lastTimeCrank = time;
                lastRevCrank = rev;
            }
            // The raw torque is stored, not the wrap-adjusted one, for comparison with the next
            // packet.
            this.lastTorq = torq;
            return ret.ToArray();
        }
    }

    /// <summary>
    /// Reads a 32-bit float from bytes 1 to 4 in the machine's byte order; a payload under 5 bytes,
    /// or a value not strictly between -80 and 80, gives null.
    /// </summary>
    public class dravivioDeviceBLETemperatureReader : dravivioDevicePageReader
    {
        public override dravivioAttributeValue[] RecieveData(byte[] data)
        {
            if (data.Length < 5) return null;
            double temp = BitConverter.ToSingle(data, 1);
            if (temp > -80 && temp < 80)
            {
                return new dravivioAttributeValue[] { 
                    new dravivioAttributeValue(dravivioAttribute.Teplota, temp)
                };
            }
            return null;
        }
    }

   

   
}
