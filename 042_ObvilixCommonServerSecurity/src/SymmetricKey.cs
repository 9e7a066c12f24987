/*
 * Holds a symmetric key as bytes, built either from a raw array or from a Base64 string, and
 * rejects null or empty input in both cases.
 */
using System;

namespace Obvilix.Common.Server.Security
{
    public class SymmetricKey
    {
        private byte[] m_key;

        public SymmetricKey(byte[] key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("Key cannot be null");
            }

            if (key.Length == 0)
            {
                throw new ArgumentOutOfRangeException("Key cannot be empty");
            }
            // Copies the input, so later changes to the caller's array do not reach this key.
            m_key = new byte[key.Length];
            Buffer.BlockCopy(key, 0, m_key, 0, key.Length);
        }

        public SymmetricKey(string base64EncodedKey)
        {
            if (base64EncodedKey == null)
            {
                throw new ArgumentNullException("Key cannot be null");
            }

            if (base64EncodedKey.Trim().Equals(String.Empty))
            {
                throw new ArgumentOutOfRangeException("Key cannot be empty");
            }

            // A non-Base64 string throws FormatException. The Trim check above turns
            // whitespace-only input into ArgumentOutOfRangeException.
            m_key = Convert.FromBase64String(base64EncodedKey);
        }
        public UInt32 KeySizeInBytes
        {
            get { return Convert.ToUInt32(m_key.Length); }
        }

        public byte[] KeyBytes
        {
            get 
            {
                // Returns the internal array itself, so a caller that writes into it changes this
                // key.
                return m_key;
            }
        
        }
    }
}
