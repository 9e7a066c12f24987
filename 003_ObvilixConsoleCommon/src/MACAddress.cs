/*
 * Holds a MAC address as the text it was given and returns it unchanged from ToString. MacBytes
 * parses that text only when read, while equality and hashing both use the stored text.
 */
using System;

namespace Obvilix.Console.Common
{
    [Serializable]
    public class MACAddress
    {
        private string m_MAC;

        public MACAddress(string mac)
        {
            m_MAC = mac;
        }

        public override string ToString()
        {
            return m_MAC;
        }

        public byte[] MacBytes
        {
            get
            {
                // Separators may be mixed: "00:1A-2b" gives {0x00, 0x1A, 0x2B}. A part that is not
                // hex, or is above FF, makes Byte.Parse throw.
                string[] strBytes = m_MAC.Split(':', '-');
                byte[] bytes = new byte[strBytes.Length];

                for (int i = 0; i < strBytes.Length; i++)
                {
                    bytes[i] = Byte.Parse(strBytes[i], System.Globalization.NumberStyles.HexNumber);
                }

                return bytes;
            }
        }

        #region Override Equals and GetHashCode

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Ordinal and case-sensitive, so "00:1a" and "00:1A" differ, and a plain string with
            // the same text also counts as equal.
            return m_MAC.Equals(obj.ToString());
        }

        public override int GetHashCode()
        {
            return m_MAC.GetHashCode();
        }

        #endregion
    }
}
