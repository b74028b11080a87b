using System;
namespace syleVel.Utils
{
    static class StringUtils
    {
        /// <summary>
        /// Compared part by part as versions, so "2017.10" is higher than "2017.9" under any
        /// culture.
        /// </summary>
        public static bool IsVersionEqualOrHigherThan(string currentVersion, string referenceVersion)
        {
            Version version1 = new Version(currentVersion);
            Version version2 = new Version(referenceVersion);

            return version1 >= version2;
        }
    }
}
