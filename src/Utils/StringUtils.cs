using System;
namespace syleVel.Utils
{
    static class StringUtils
    {
        /// <summary>
        /// Parsed as culture-dependent floats, so "2017.10" equals "2017.1", and a comma-decimal
        /// culture can misread "2017.1".
        /// </summary>
        public static bool IsVersionEqualOrHigherThan(string currentVersion, string referenceVersion)
        {
            float version1 = Convert.ToSingle(currentVersion);
            float version2 = Convert.ToSingle(referenceVersion);

            return version1 >= version2;
        }
    }
}
