using System;

namespace syleVel
{
    /// <summary>
    /// Makes the 32-bit ShortID of a Wwise object from its GUID: the FNV-1 hash of the GUID's bytes.
    /// </summary>
    internal static class ShortIDGenerator
    {
        public static uint Compute(Guid guid)
        {
            uint hash = 2166136261;
            foreach (byte b in guid.ToByteArray())
            {
                hash = unchecked(hash * 16777619) ^ b;
            }
            return hash;
        }
    }
}
