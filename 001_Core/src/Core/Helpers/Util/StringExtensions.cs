/*
 * Invariant-culture, case-insensitive string equality; a null first string throws
 * NullReferenceException.
 */
using System;

namespace Core.Helpers.Util
{
    public static class StringExtensions
    {
        public static bool EqualsInvariantCultureIgnoreCase(this string str1, string str2)
        {
            return str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
