/*
 * Compares two strings for equality after lowercasing both with the current culture.
 */
using System;

namespace ralrovio.Utils
{
    public class StringUtils
    {
        /// <summary>
        /// Returns false whenever either argument is null, including when both are null.
        /// </summary>
        public static bool CaseInsensitiveCompare(string s1, string s2)
        {
            bool value = false;

            if (s1 != null && s2 != null)
            {
                string s1_l = s1.ToLower();
                if (s1_l != null)
                {
                    string s2_l = s2.ToLower();
                    if (s2_l != null)
                    {
                        value = (string.CompareOrdinal(s1_l, s2_l) == 0);
                    }
                }
            }

            return value;
        }
    }
}
