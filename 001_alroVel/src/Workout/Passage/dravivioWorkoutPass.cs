/*
 * A plain mutable record for one pass of a workout, filled field by field by the passes API
 * operation from one JSON object. Properties only store and return their backing fields, with no
 * validation or change notification. Any field not set keeps its default: 0 for numbers, null for
 * strings, DateTime.MinValue for Date and TimeSpan.Zero for Duration.
 */
using System;

namespace alroVel.Workout.Passage
{
    public class dravivioWorkoutPass
    {
        /// <summary>
        /// Holds the workout id, read from the JSON field "workoutid". It is not a separate
        /// activity record id.
        /// </summary>
        private int _activityID;
        private int _userID;
        /// <summary>
        /// Filled from the JSON field "nickname", not from a field called "name".
        /// </summary>
        private string _userName;

        /// <summary>
        /// Filled from "date" by the JSON convertor. Its time-zone handling is whatever that
        /// convertor applies.
        /// </summary>
        private DateTime _date;
        /// <summary>
        /// Built from a whole number of seconds in the JSON field "duration".
        /// </summary>
        private TimeSpan _duration;

        private float _powerAvg;
        private float _powerMax;
        private float _powerMin;

        /// <summary>
        /// An int here, even though the yearly stats operation reads its work total as a long.
        /// </summary>
        private int _work;
        private float _tss;
        /// <summary>
        /// Filled from the JSON field "if". The property is named IF to match.
        /// </summary>
        private float _if;

        /// <summary>
        /// Filled from the JSON field "device".
        /// </summary>
        private string _deviceName;

        /// <summary>
        /// Filled from the JSON field "usercountryid".
        /// </summary>
        private string _countryCode;
        /// <summary>
        /// Filled from the JSON field "useravatar". It is exposed as UserAvatarURL.
        /// </summary>
        private string _avatarURL;
        

        public string UserAvatarURL
        {
            get
            {
                return _avatarURL;
            }

            set
            {
                _avatarURL = value;
            }
        }

        public string CountryCode
        {
            get
            {
                return _countryCode;
            }

            set
            {
                _countryCode = value;
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }

            set
            {
                _deviceName = value;
            }
        }

        public float IF
        {
            get
            {
                return _if;
            }

            set
            {
                _if = value;
            }
        }

        public float TSS
        {
            get
            {
                return _tss;
            }

            set
            {
                _tss = value;
            }
        }

        public int Work
        {
            get
            {
                return _work;
            }

            set
            {
                _work = value;
            }
        }

        /// <summary>
        /// PowerMin, PowerMax and PowerAverage come from "powermin", "powermax" and "poweravg" and
        /// are stored as floats.
        /// </summary>
        public float PowerMin
        {
            get
            {
                return _powerMin;
            }

            set
            {
                _powerMin = value;
            }
        }

        public float PowerMax
        {
            get
            {
                return _powerMax;
            }

            set
            {
                _powerMax = value;
            }
        }

        public float PowerAverage
        {
            get
            {
                return _powerAvg;
            }

            set
            {
                _powerAvg = value;
            }
        }

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }

            set
            {
                _duration = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return _date;
            }

            set
            {
                _date = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
            }
        }

        public int UserID
        {
            get
            {
                return _userID;
            }

            set
            {
                _userID = value;
            }
        }

        public int ActivityID
        {
            get
            {
                return _activityID;
            }

            set
            {
                _activityID = value;
            }
        }

    }
}
