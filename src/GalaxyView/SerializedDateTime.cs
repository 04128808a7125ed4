/*
 * Stores a DateTime as separate integer fields that Unity can serialize, because Unity does not
 * serialize DateTime itself. FromDateTime, or the Serialize extension, copies each component from
 * year down to millisecond. ToDateTime passes the fields back to the DateTime constructor.
 */
using System;
using UnityEngine;

namespace LORVEVEX.GalaxyView {
    [Serializable]
    public class SerializedDateTime {
        [SerializeField] private int year;

        [SerializeField] private int month;

        [SerializeField] private int day;

        [SerializeField] private int hour;

        [SerializeField] private int minute;

        [SerializeField] private int second;

        [SerializeField] private int millisecond;
        
        /// <summary>
        /// Kind and sub-millisecond ticks are not kept, and the rebuilt value has Kind Unspecified.
        /// For example, 12:00:00.1234567 comes back as 12:00:00.123.
        /// </summary>
        public static SerializedDateTime FromDateTime(DateTime dateTime) {
            return new SerializedDateTime {
                day = dateTime.Day,
                month = dateTime.Month,
                year = dateTime.Year,
                hour = dateTime.Hour,
                minute = dateTime.Minute,
                second = dateTime.Second,
                millisecond = dateTime.Millisecond,
            };
        }

        public int Year {
            get => year;
            set => year = value;
        }

        public int Month {
            get => month;
            set => month = value;
        }

        public int Day {
            get => day;
            set => day = value;
        }

        public int Hour {
            get => hour;
            set => hour = value;
        }

        public int Minute {
            get => minute;
            set => minute = value;
        }

        public int Second {
            get => second;
            set => second = value;
        }

        public int Millisecond {
            get => millisecond;
            set => millisecond = value;
        }

        /// <summary>
        /// The DateTime constructor throws ArgumentOutOfRangeException for an impossible date, such
        /// as a fresh instance with every field 0, since month and day start at 1.
        /// </summary>
        public DateTime ToDateTime => new DateTime(Year, Month, Day, Hour, Minute, Second, Millisecond);
    }

    public static class DateTimeExtensions {

        public static SerializedDateTime Serialize(this DateTime me) {
            return SerializedDateTime.FromDateTime(me);
        }
    }
}
