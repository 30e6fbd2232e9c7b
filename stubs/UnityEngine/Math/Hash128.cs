// Stand-in for UnityEngine.Hash128: the engine's 128-bit hash value, written for this project's callers.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>A 128-bit hash read from and written as 32 hexadecimal digits.</summary>
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        private ulong m_High;
        private ulong m_Low;

        public Hash128(ulong high, ulong low)
        {
            m_High = high;
            m_Low = low;
        }

        /// <summary>Reads up to 32 hexadecimal digits, stopping at the first other character; missing digits are zero.</summary>
        public static Hash128 Parse(string hashString)
        {
            char[] digits = new string('0', 32).ToCharArray();
            if (hashString != null)
            {
                for (int i = 0; i < hashString.Length && i < 32; i++)
                {
                    if (!Uri.IsHexDigit(hashString[i]))
                    {
                        break;
                    }
                    digits[i] = hashString[i];
                }
            }
            string text = new string(digits);
            return new Hash128(
                ulong.Parse(text.Substring(0, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                ulong.Parse(text.Substring(16, 16), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return m_High.ToString("x16", CultureInfo.InvariantCulture) + m_Low.ToString("x16", CultureInfo.InvariantCulture);
        }

        public static bool operator ==(Hash128 a, Hash128 b) => a.m_High == b.m_High && a.m_Low == b.m_Low;
        public static bool operator !=(Hash128 a, Hash128 b) => !(a == b);

        public bool Equals(Hash128 other) => this == other;
        public override bool Equals(object other) => other is Hash128 h && this == h;
        public override int GetHashCode() => m_High.GetHashCode() ^ (m_Low.GetHashCode() << 1);
    }
}
