/*
 * Builds and reads the RSA-encrypted key-negotiation record that carries a 3DES session key and
 * its limits, and encrypts and decrypts session messages with that key. EncodeNegotiateKeyResponse
 * fills a SessionState, packs it with SerializeSessionStateIntoNegotiateKeyResponseMessage,
 * RSA-encrypts it with the certificate's key and returns Base64. DecodeNegotiateKeyResponse runs
 * the reverse path: it finds the certificate, RSA-decrypts, and unpacks through
 * GetSessionStateFromNegotiateKeyResponse. The pack and unpack methods must agree field by field
 * and byte for byte. EncryptMessage and DecryptMessage then use the SymmetricKey from that state
 * through CryptoLibrary's 3DES helpers.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Common.CertificateManager;
using System.Collections.Generic;



namespace Obvilix.Common.Server.Security
{
    /// <summary>
    /// Holds no state: every member is static and works only on its arguments.
    /// </summary>
    public class SecureCommCS
    {

        // Returns a new generated SymmetricKey
        public static SymmetricKey GenerateSymmetricKey()
        {

            // Generate3DESKey uses the TripleDES provider's default 192-bit key size, so the key
            // here is 24 bytes, and SymmetricKey keeps its own copy of them.
            byte[] key = CryptoLibrary.Generate3DESKey();
            SymmetricKey ScKey = new SymmetricKey(key);
            return ScKey;
        }

        // Uses the certificate with the private key from the local machine store to DECRYPT the message.
        public static SessionState DecodeNegotiateKeyResponse(string responseString
                                                        , string certificateName
                                                        , string certificateThumbprint 
                                                        , bool bResponseCameFromDifferentPlatform )
        {

            // The certificate is looked up by both name and thumbprint, and only in the local
            // machine's personal (My) store.
            CertificateManager.CertificateManager certificateManager = new CertificateManager.CertificateManager(certificateName);
            X509Certificate2 certificate = certificateManager.GetCertificateFromStore( certificateName, certificateThumbprint, StoreName.My, StoreLocation.LocalMachine);
            if (certificate == null)
            {
                throw new InvalidOperationException("Cannot find the required certificate containing the private key for '" + 
                    certificateName + "', (thumbprint = " + certificateThumbprint + ") used to decode the negotiateKeyResponse.");
            }

            
            // A certificate without its private key cannot decrypt the response, so it is rejected
            // before any decoding starts; this case throws KeyNotFoundException, while a missing
            // certificate throws InvalidOperationException.
            if (certificate.HasPrivateKey == false)
            {
                throw new KeyNotFoundException("Cannot find the required private key for '" + certificateName + "', " +
                                               "(thumbprint = " + certificateThumbprint + ") used to decode the negotiateKeyResponse.");

            }

            return DecodeNegotiateKeyResponse(responseString, certificate, bResponseCameFromDifferentPlatform);


        }

        /// <summary>
        /// Base64-decodes the response, RSA-decrypts it with the certificate's private key using
        /// PKCS#1 v1.5 padding (the false OAEP flag), and unpacks the plain bytes into a new
        /// SessionState. A string that is not valid Base64 throws FormatException at the first
        /// step, before any decryption.
        /// </summary>
        public static SessionState DecodeNegotiateKeyResponse(string responseString, X509Certificate2 certificate, bool bResponseCameFromDifferentPlatform )
        {
            string strToDecode = responseString; 

            byte[] cipherText = Convert.FromBase64String(strToDecode);
            // The cast throws InvalidCastException when the certificate's private key is not an
            // RSACryptoServiceProvider.
            var csp = (RSACryptoServiceProvider)certificate.PrivateKey;

            SessionState resultState = null;
            byte[] unencryptedStruct = null;
            
            try
            {
                // When the flag is true, RSADecrypt reverses the whole ciphertext before
                // decrypting. RSADecrypt logs a CryptographicException and rethrows it. The catch
                // below then turns it into a SecureCommException with reason
                // PrivatePublicKeyMismatch, and the original exception is not attached.
                unencryptedStruct = CryptoLibrary.RSADecrypt(cipherText, csp, false, bResponseCameFromDifferentPlatform);
            }
            catch (CryptographicException)
            {
                string err = "There was an error decrypting the message. Security properties may not be configured properly. ";
                throw new SecureCommException(SecureCommException.ESecureCommReason.PrivatePublicKeyMismatch, err);
            } 
            
            if (unencryptedStruct != null)
            {
                // The record is unpacked with reverseByteOrder false, so the key bytes are kept in
                // the order they were received.
                resultState = GetSessionStateFromNegotiateKeyResponse(unencryptedStruct,false);
            }
            return resultState;
        }

        /// <summary>
        /// Creates the state record for a newly negotiated key and also returns it through the out
        /// parameter, so the caller keeps the same state that was sent. Session start and last
        /// caller time both take clientTime. Uses and lifetime come straight from the arguments,
        /// and the version stays at the SessionState default.
        /// </summary>
        public static string EncodeNegotiateKeyResponse(SymmetricKey key, DateTime clientTime, X509Certificate2 certificate
                                                                , int numAllowedUsers, TimeSpan lifetime, out SessionState sessionState)
        {
            sessionState = new SessionState();
            sessionState.SessionKey = key;
            sessionState.LastCallerTime = clientTime;  // Start time of the key session - may be changed later according to general heuristic
            sessionState.RemainingUses = numAllowedUsers;
            sessionState.SessionLifeTime = lifetime;
            
            byte[] sessionIdRandomBytes = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(sessionIdRandomBytes);
            }
            // The mask clears the top bit, so the id lies in 0..2147483647. For example, random
            // bytes FF FF FF FF give 4294967295, which becomes 2147483647.
            sessionState.SessionId = BitConverter.ToUInt32(sessionIdRandomBytes, 0) & 0x7FFFFFFF;
            sessionState.SessionStartTime = clientTime; // Session start time = same as the client negotiateKeyResponse issuance time

            byte[] serializedSessionState = SerializeSessionStateIntoNegotiateKeyResponseMessage(sessionState);

            var csp = (RSACryptoServiceProvider)certificate.PrivateKey;
            // PKCS#1 v1.5 padding limits the plaintext to the modulus size minus 11 bytes. With a
            // 24-byte key the record is 60 bytes; a 2048-bit key, for example, allows up to 245.
            // RSAEncrypt returns null after logging a CryptographicException.
            byte[] encryptedData = CryptoLibrary.RSAEncrypt(serializedSessionState, csp, false);
           
            string base64encryptedString = System.Convert.ToBase64String(encryptedData, 0, encryptedData.Length);

            return base64encryptedString;
        }

        /// <summary>
        /// Takes the certificate from the Certificate property of a CertificateManager built from
        /// certificateName, then delegates to the overload above.
        /// </summary>
        public static string EncodeNegotiateKeyResponse(SymmetricKey key, DateTime clientTime, string certificateName, string certificateThumbprint
                                                                , int numAllowedUsers, TimeSpan lifetime, out SessionState sessionState)
        {
            CertificateManager.CertificateManager certificateManager = new CertificateManager.CertificateManager(certificateName);
            return SecureCommCS.EncodeNegotiateKeyResponse(key, clientTime, certificateManager.Certificate, numAllowedUsers, lifetime, out sessionState);
        }
        /// <summary>
        /// Decrypts a Base64 3DES ciphertext with the session key. A first failure of any kind
        /// leads to one retry on a re-decoded ciphertext. If that retry cannot be decoded, or it
        /// hits an ArgumentNullException, the method throws a SecureCommException with reason
        /// ErrorDecryptingData that carries the first exception.
        /// </summary>
        public static string DecryptMessage(string ciphertext, SymmetricKey symmKey)
        {
            byte[] key = symmKey.KeyBytes;
            // A null or empty key is rejected before decrypting, because Decrypt3DES copies the
            // key's first 8 bytes as its IV.
            if (key == null || key.Length == 0)
            {
                throw new InvalidOperationException("The SymmetricKey stored in the SessionState cannot be null nor be empty");
            }

            try
            {
                string plaintext = CryptoLibrary.Decrypt3DES(ciphertext, key);
                return plaintext;
            }
            catch (Exception exp)
            {
                string errorMessage = "Error decrypting ciphertext. The ciphertext and/or session key may be invalid. ";

                string base64CorrectedCiphertext = string.Empty;
                string plaintextAfterCorrection = string.Empty;
                try
                {
                    //If decrypting the ciphertext fails, the reason is often due to the
                    //ciphertext having been Base64 encoded a second time from Unicode bytes.
                    //Decoding it from Base64 and reading the bytes as Unicode gives back the original ciphertext,
                    //which is then decrypted again.
                    byte[] recodedBytesFromBase64 = Convert.FromBase64String(ciphertext);
                    base64CorrectedCiphertext = System.Text.Encoding.Unicode.GetString(recodedBytesFromBase64);

                    // Any exception from this second attempt other than the two caught types
                    // leaves the method unwrapped.
                    plaintextAfterCorrection = CryptoLibrary.Decrypt3DES(base64CorrectedCiphertext, key);
                    return plaintextAfterCorrection;
                }
                catch (FormatException)
                {
                    //Nothing we can do.  Ciphertext does not want to be decoded.
                }
                catch (ArgumentNullException)
                {
                    errorMessage = "Error decrypting ciphertext (2): The redecoding the ciphertext from Base64 returned a null byte array, the ciphertext is either encoded-empty " +
                                   "or is is represents an empty encoded byte array.";
                    throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, errorMessage, exp);
                }

                // Reached after a FormatException in the retry. The message is still the first
                // one, and the inner exception is the first failure, not the FormatException.
                throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorDecryptingData, errorMessage, exp);
            }
        }

        /// <summary>
        /// Encrypts plainText with the session key through Encrypt3DES and returns Base64. Any
        /// failure, such as a key length that TripleDES rejects (it accepts only 16 or 24 bytes),
        /// is wrapped in a SecureCommException with reason ErrorEncryptingData.
        /// </summary>
        public static string EncryptMessage(string plainText, SymmetricKey symmKey)
        {
            byte[] key = symmKey.KeyBytes;
            if (key == null || key.Length == 0)
            {
                throw new InvalidOperationException("The SymmetricKey stored in the SessionState cannot be null nor be empty");
            }

            try
            {
                string ciphertext = CryptoLibrary.Encrypt3DES(plainText, key);
                return ciphertext;
            }
            catch (Exception exp)
            {
                string errorMessage = "Error encrypting plaintext. ";
                throw new SecureCommException(SecureCommException.ESecureCommReason.ErrorEncryptingData, errorMessage, exp);
            }
        }

        /// <summary>
        /// Reads the fields in the order the serializer writes them: version (4 bytes), key length
        /// (4), key (that many), session id (4), start seconds (8), last caller seconds (8),
        /// lifetime seconds (4), remaining uses (4). Each field is read with BitConverter in
        /// machine byte order. The cursor pos moves across all fields, so a record shorter than the
        /// lengths require throws IndexOutOfRangeException.
        /// </summary>
        private static SessionState GetSessionStateFromNegotiateKeyResponse(byte[] negotiateKeyResponseStruct, bool reverseByteOrder)
        {
            byte[] arrayBytesToUse = null;

            SessionState resultState = new SessionState();

            int pos = 0;
            byte[] versionBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                versionBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            //Extract the key SIZE from the struct, in bytes.
            byte[] keyBytes = new byte[4];
            for (int i = 0; i < keyBytes.Length; i++)
            {
                keyBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            // The key length comes from the record itself; for example, bytes 18 00 00 00 give 24.
            // A length of zero leaves an empty key, which the SymmetricKey constructor rejects
            // with ArgumentOutOfRangeException.
            UInt32 possibleKeyLengthInBytes = BitConverter.ToUInt32(keyBytes, 0);

            byte[] key = new byte[possibleKeyLengthInBytes];
            for (int i = 0; i < possibleKeyLengthInBytes; i++)
            {
                key[i] = negotiateKeyResponseStruct[pos++];
            }

            byte[] sessionIdBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                sessionIdBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            byte[] startTimeBytes = new byte[8];

            for (int i = 0; i < 8; i++)
            {
                startTimeBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            byte[] callerTimeBytes = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                callerTimeBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            byte[] lifeTimeBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                lifeTimeBytes[i] = negotiateKeyResponseStruct[pos++];
            }

            byte[] remainingUsesBytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                remainingUsesBytes[i] = negotiateKeyResponseStruct[pos++];
            }
          
            // Do the assignments, creating new values in the right type.

            resultState.VersionNumber = BitConverter.ToInt32(versionBytes, 0);

            // When requested, the key is copied back to front; for a 24-byte key, key[23] becomes
            // the first byte and key[0] the last.
            if (reverseByteOrder)
            {
                byte[] aByteArray = new byte[possibleKeyLengthInBytes];

                for (int j = 0; j < possibleKeyLengthInBytes; j++)
                {

                    aByteArray[j] = key[possibleKeyLengthInBytes - 1 - j];
                }
                arrayBytesToUse = aByteArray;
            }
            else
            {

                arrayBytesToUse = key;
            }

            // Times are stored as whole seconds since 1970-01-01 00:00, so a start value of 86400
            // decodes to 1970-01-02. The resulting DateTimes have DateTimeKind.Unspecified.
            DateTime unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0);
            DateTime universalTimeToUse = unixEpoch;
            DateTime utcTimeToUse = unixEpoch;


            resultState.SessionKey = new SymmetricKey(arrayBytesToUse);
            resultState.SessionId = BitConverter.ToUInt32(sessionIdBytes, 0);

            TimeSpan sessionStartTimeSpan = TimeSpan.FromSeconds(BitConverter.ToInt64(startTimeBytes,0));
            resultState.SessionStartTime = universalTimeToUse.Add(sessionStartTimeSpan);

            TimeSpan callerTimeSpan = TimeSpan.FromSeconds(BitConverter.ToInt64(callerTimeBytes,0));
            resultState.LastCallerTime = utcTimeToUse.Add(callerTimeSpan);
            // Lifetime is read as an unsigned count of seconds, so 3600 becomes one hour.
            // Remaining uses is signed, so the SessionState default of -1 survives the round trip.
            resultState.SessionLifeTime  = TimeSpan.FromSeconds(BitConverter.ToUInt32(lifeTimeBytes,0));
            resultState.RemainingUses   = BitConverter.ToInt32(remainingUsesBytes,0);

            return resultState;

        }

        /// <summary>
        /// Packs a SessionState into the layout that GetSessionStateFromNegotiateKeyResponse reads
        /// back. It checks the result against the expected size and throws InvalidDataException on
        /// a mismatch.
        /// </summary>
        private static byte[] SerializeSessionStateIntoNegotiateKeyResponseMessage(SessionState sessionStateToSerialize)
        {
            byte[] serializedSessionState = null;

            int sizeOfClass_SessionStateVersionNumber = 4;  //; old ctrls expect int, that's 4 bytes, which is 32 bits
            int sizeOfClass_KeySizeBytes = 4;   // old ctrls expect uint32
            int sizeSessionId = 4; //4 bytes
            int sizeOfClass_StartTime = 8;   //8 bytes           
            int sizeOfClass_LastCallerTime = 8;     //8 bytes

            int sizeOfClass_LifeTime = 4;   //4 bytes
            int sizeUsesLeft = 4; //use remainingUsesLeft.
            

            // Expected total is 4+4+N+4+8+8+4+4, that is 36 plus the key length, so 60 bytes for a
            // 24-byte key.
            int sizeClassSessionState = sizeOfClass_SessionStateVersionNumber + sizeOfClass_KeySizeBytes
                                                + Convert.ToInt32(sessionStateToSerialize.SessionKey.KeySizeInBytes) + sizeSessionId +
                                                sizeOfClass_StartTime + sizeOfClass_LastCallerTime + sizeOfClass_LifeTime + sizeUsesLeft;


            var byteList = new List<byte>(0);

            SymmetricKey sessionKey = sessionStateToSerialize.SessionKey;
            byte[] keyBytes = sessionKey.KeyBytes;
            uint keyBytesLength = sessionKey.KeySizeInBytes;

            DateTime minDate = new DateTime(1970, 1, 1, 0, 0, 0);

            int numBytesWritten = 0;
            byte[] byteContainer;


            byteContainer = BitConverter.GetBytes(sessionStateToSerialize.VersionNumber);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;

            //key size
            byteContainer = BitConverter.GetBytes(keyBytesLength);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;


            byteList.AddRange(keyBytes);
            numBytesWritten += keyBytes.Length;

            byteContainer = BitConverter.GetBytes(sessionStateToSerialize.SessionId);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;

            // Times are written as seconds since 1970-01-01, whatever the DateTime's Kind.
            // Convert.ToInt64 rounds fractional seconds to the nearest whole number, with halves
            // going to even, so 90.5 becomes 90.
            TimeSpan startTimeSpan = sessionStateToSerialize.SessionStartTime - minDate;
            long startSeconds = Convert.ToInt64(startTimeSpan.TotalSeconds);

            byteContainer = BitConverter.GetBytes(startSeconds);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;



            TimeSpan lastCallerTimeSpan = sessionStateToSerialize.LastCallerTime  - minDate;
            long lastCallerSeconds = Convert.ToInt64(lastCallerTimeSpan.TotalSeconds);

            byteContainer = BitConverter.GetBytes(lastCallerSeconds);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;


            // Convert.ToUInt32 rounds the same way. It throws OverflowException for a negative
            // lifetime or one beyond uint.MaxValue seconds.
            uint lifetimeSeconds = Convert.ToUInt32(sessionStateToSerialize.SessionLifeTime.TotalSeconds);
            byteContainer = BitConverter.GetBytes(lifetimeSeconds);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;


            byteContainer = BitConverter.GetBytes(sessionStateToSerialize.RemainingUses);
            byteList.AddRange(byteContainer);
            numBytesWritten += byteContainer.Length;


            // Both checks compare against the precomputed size. Either check trips if a written
            // field's width differs from the sizes declared above.
            if (numBytesWritten != sizeClassSessionState)
            {
                throw new System.IO.InvalidDataException("The written-bytes counter does not match the expected data size");
            }



            if (byteList.Count != sizeClassSessionState)
            {
                throw new System.IO.InvalidDataException("The size of the data that was written is not the expected data size");
            }

            serializedSessionState = byteList.ToArray();

            return serializedSessionState;
        }
    }
}
