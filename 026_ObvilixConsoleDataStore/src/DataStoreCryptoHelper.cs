using System;
using System.Text;
using System.Security.Cryptography;

using Obvilix.Console.Common;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Helper class for encrypting data that will be stored to the database. 
    /// Should only be used by the enteprise console, not for the agent!
    /// </summary>
    internal class DataStoreCryptoHelper
    {

        private const string errStringDecrypt = "Unable to decrypt ConnectionInfo data, " +
            "probably the data has been corrupted. Exception message: {0}.";
        private const string errStringNullField = "Unable to retrieve ConnectionInfo data: " +
            "there was an empty field that shouldn't have been null. Probably the stored data has been corrupted.";

        /// <summary>
        /// Attempt to decrypt the data. Return true if successfull, false otherwise
        /// </summary>
        /// <param name="encrypted"></param>
        /// <param name="unencrypted"></param>
        /// <returns></returns>
        public static Boolean GetDecrypted(Byte[] encrypted, out String unencrypted)
        {
            // Returns false for null input or when decryption fails; unencrypted is then null.
            Boolean retStatus = false;
            unencrypted = null;

            if (encrypted != null)
            {
                try
                {
                    // Decrypts only on the same machine with the same console guid as entropy; a
                    // different guid gives a CryptographicException.
                    Byte[] dataBinary = ProtectedData.Unprotect(encrypted, GetThisMachineGuid(), DataProtectionScope.LocalMachine);
                    // Uses ASCII to match GetEncrypted; characters outside ASCII do not survive
                    // the round trip.
                    unencrypted = System.Text.Encoding.ASCII.GetString(dataBinary);
                    retStatus = true;
                }
                catch (CryptographicException exc)
                {
                    // The failure is only logged; the caller gets false and no exception.
                    m_tracing.Warning(String.Format(errStringDecrypt, exc.Message));
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Encrypt the string with a machine/data store specific key.
        /// </summary>
        public static Byte[] GetEncrypted(String toEncrypt)
        {
            // A null input gives null and no exception.
            Byte[] encrypted = null;

            if (toEncrypt != null)
            {
                Byte[] dataBinary = System.Text.Encoding.ASCII.GetBytes(toEncrypt);
                // Exceptions from Protect are not caught here and reach the caller.
                encrypted = ProtectedData.Protect(dataBinary, GetThisMachineGuid(), DataProtectionScope.LocalMachine);
            }
            return encrypted;
        }

        /// <summary>
        /// Get console instance guid as a byte array.
        /// Currently uses the instance's guid as the entrophy value for encryping a decrypting the data.
        /// </summary>
        protected static Byte[] GetThisMachineGuid()
        {
            WorkstationId guidThis = ConsoleConfig.ConsoleGuid;
            // The guid's string form, ASCII encoded, is the entropy; changing the format or the
            // guid makes all stored data unreadable.
            Byte[] guidAsBinary = System.Text.Encoding.ASCII.GetBytes(guidThis.ToString());
            return guidAsBinary;
        }

        static private Tracing m_tracing = new Tracing("DataStoreCryptoHelper", "Enterprise Console");
    }
}
