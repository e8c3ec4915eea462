/*
 * Holds an inclusive range of comparable values, tagged with a byte id, for testing or clamping
 * values.
 */
using System;

namespace ralrovio.Utils
{
    public class Range <T> where T : IComparable
    {
        private T MIN = default(T);
        private T MAX = default(T);
        private byte ID = 0;

        public Range(T min, T max, byte id)
        {
            MIN = min;
            MAX = max;
            ID = id;
        }

        /// <summary>
        /// Both bounds count as inside: with 0 to 10, 10 passes and 11 fails.
        /// </summary>
        public bool IsInRange(T value)
        {
            if (value.CompareTo(MIN) < 0)
                return false;
            else if (value.CompareTo(MAX) > 0)
                return false;

            return true;
        }

        /// <summary>
        /// Clamps value through ref and logs at warning level on every call, even when value was
        /// already in range.
        /// </summary>
        public void Limit(ref T value)
        {
            T limited_value = value;
            if (value.CompareTo(MIN) < 0)
                limited_value = MIN;
            if (value.CompareTo(MAX) > 0)
                limited_value = MAX;

            LOGUtils.Log("Range", ID.ToString() + " changed " + value + " -> " + limited_value, AppDef.VerbW);
            value = limited_value;
        }
    }
}
