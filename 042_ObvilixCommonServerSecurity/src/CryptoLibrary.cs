using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Obvilix.Common.Server.Security
{
   public class CryptoLibrary
   {
        private RSACryptoServiceProvider m_RSACryptoServiceProvider;

        public CryptoLibrary()
        {
            m_RSACryptoServiceProvider = new RSACryptoServiceProvider(2048);
        }

        public RSAParameters GenerateRSAPublicParameters()
        {
            if (m_RSACryptoServiceProvider == null)
            {
                m_RSACryptoServiceProvider = new RSACryptoServiceProvider();
            }

            RSAParameters rsaPublicParameters = m_RSACryptoServiceProvider.ExportParameters(false);
            return rsaPublicParameters;

        }
        public RSAParameters GenerateRSAPrivateParameters()
        {
            if (m_RSACryptoServiceProvider == null)
            {
                m_RSACryptoServiceProvider = new RSACryptoServiceProvider();
            }
            RSAParameters rsaPrivateParameters = m_RSACryptoServiceProvider.ExportParameters(true);
            return rsaPrivateParameters;
           
        }

        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSACryptoServiceProvider rsaCryptoServiceProvider, bool DoOAEPPadding)
        {
            try
            {
                byte[] encryptedData = rsaCryptoServiceProvider.Encrypt(DataToEncrypt, DoOAEPPadding);
                return encryptedData;
            }
            catch (CryptographicException ce)
            {
                var diagLogger = new Obvilix.Console.Common.Tracing("CoreServer", "CryptoLib");
                string strError = "Error in CryptoLib.RSAEncrypt: Cryptographic exception encountered. ";
                if (ce.Message!=null && ce.Message!=string.Empty)
                {
                    strError+="Exception: "+ce.Message;
                }

                if (ce.InnerException!=null && (ce.Message!=null &&  ce.Message!= string.Empty))
                {
                    strError +="Exception: "+ce.Message;
                }
                diagLogger.Error(strError, ce);
                return null;
            }

        }

        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSACryptoServiceProvider rsaCryptoServiceProvider, bool DoOAEPPadding, bool bReverseBytes)
        {
            try
            {
                byte[] decryptedData = null;
                byte[] bytesToUse=null;
                if (bReverseBytes)
                {
                    bytesToUse =  Enumerable.Reverse(DataToDecrypt).ToArray() ;
                    decryptedData = rsaCryptoServiceProvider.Decrypt(bytesToUse, DoOAEPPadding);
                    
                }
                else
                {
                    bytesToUse = DataToDecrypt;
                    decryptedData = rsaCryptoServiceProvider.Decrypt(bytesToUse, DoOAEPPadding);
                }

                return decryptedData;
            }
            catch (CryptographicException ce)
            {
                var diagLogger = new Obvilix.Console.Common.Tracing("CoreServer", "CryptoLib");
                string strError = "Error in CryptoLib.RSADecrypt: Cryptographic exception encountered. ";
                if (ce.Message != null && ce.Message != string.Empty)
                {
                    strError += "Exception: " + ce.Message;
                }

                if (ce.InnerException != null && (ce.Message != null && ce.Message != string.Empty))
                {
                    strError += "Exception: " + ce.Message;
                }
                diagLogger.Error(strError, ce);
                throw;
            }

        }

        public byte[] EncryptUsingAES(string plainTextToEncode)
        {
            // Create an Rijndael object
            SymmetricAlgorithm rijndael = SymmetricAlgorithm.Create("Rijndael");
           
            // Create an encryptor using the algorithm's generated key and vector.
           ICryptoTransform aesEncryptor = rijndael.CreateEncryptor();

            // Create the streams used for encryption, and the encoder.
            System.Console.WriteLine("Plaintext message is: \"" + plainTextToEncode + "\"");

            byte[] from = System.Text.Encoding.UTF8.GetBytes(plainTextToEncode);
            MemoryStream encryptionOutMemoryStream = new MemoryStream();
            CryptoStream cryptoStreamTransformerData = new CryptoStream(encryptionOutMemoryStream,
                aesEncryptor, CryptoStreamMode.Write);

            cryptoStreamTransformerData.Write(from, 0, from.Length);
            cryptoStreamTransformerData.Close();

            // Read back the encrypted data
            byte[] encryptedData = encryptionOutMemoryStream.ToArray();

            // Dumps hex string of encrypted data.
            StringBuilder hexDump = new StringBuilder();
            foreach (byte theByte in encryptedData)
            {
                string hexString = Convert.ToString(theByte, 16);
                hexDump.Append(hexString);
            }
            string encryptedString = hexDump.ToString();
            System.Console.WriteLine("Encrypted string is (in Hexadecimal): \"" + encryptedString + "\"");
            return encryptedData;

        }
        public string DecryptUsingAES(byte[] encryptedData)
        {
             
            // Create an Rijndael object
            SymmetricAlgorithm rijndael = SymmetricAlgorithm.Create("Rijndael");

            ICryptoTransform aesDecryptor = rijndael.CreateDecryptor();

            // Dumps hex string of encrypted data.
            StringBuilder hexDump = new StringBuilder();
            foreach (byte theByte in encryptedData)
            {
                string hexString = Convert.ToString(theByte, 16);
                hexDump.Append(hexString);
            }
            string encryptedDataHexString = hexDump.ToString();
            System.Console.WriteLine("Encrypted data (in Hexadecimal) is: \"" + encryptedDataHexString + "\"");
            
            MemoryStream decryptingOutMemoryStream = new MemoryStream();
                CryptoStream cryptoStreamTransformerData = new CryptoStream(decryptingOutMemoryStream,
                   aesDecryptor, CryptoStreamMode.Write);

                cryptoStreamTransformerData.Write(encryptedData, 0, encryptedData.Length);
                cryptoStreamTransformerData.Close();

                byte[] decryptedData = decryptingOutMemoryStream.ToArray();

                // The plainText string is the decrypted data.
                string plainText = System.Text.Encoding.UTF8.GetString(decryptedData);
                System.Console.WriteLine("Decrypted string is: \"" + plainText + "\"");
                return plainText;
           
        }

        /// <summary>
        /// Encrypts specified plaintext using Rijndael symmetric key algorithm
        /// and returns a base64-encoded result.
        /// </summary>
        /// <param name="plainText">
        /// Plaintext value to be encrypted.
        /// </param>
        /// <param name="passPhrase">
        /// Passphrase from which a pseudo-random password will be derived. The
        /// derived password will be used to generate the encryption key.
        /// Passphrase can be any string. In this example we assume that this
        /// passphrase is an ASCII string.
        /// </param>
        /// <param name="saltValue">
        /// Salt value used along with passphrase to generate password. Salt can
        /// be any string. In this example we assume that salt is an ASCII string.
        /// </param>
        /// <param name="hashAlgorithm">
        /// Hash algorithm used to generate password. Allowed values are: "MD5" and
        /// "SHA1". SHA1 hashes are a bit slower, but more secure than MD5 hashes.
        /// </param>
        /// <param name="passwordIterations">
        /// Number of iterations used to generate password. One or two iterations
        /// should be enough.
        /// </param>
        /// <param name="initVector">
        /// Initialization vector (or IV). This value is required to encrypt the
        /// first block of plaintext data. For RijndaelManaged class IV must be 
        /// exactly 16 ASCII characters long.
        /// </param>
        /// <param name="keySize">
        /// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
        /// Longer keys are more secure than shorter keys.
        /// </param>
        /// <returns>
        /// Encrypted value formatted as a base64-encoded string.
        /// </returns>
        public static string EncryptAES(string plainText,
                                         string passPhrase,
                                         string saltValue,
                                         string hashAlgorithm,
                                         int passwordIterations,
                                         string initVector,
                                         int keySize)
        {
            // Convert strings into byte arrays.
            // Assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our plaintext into a byte array.
            // Let us assume that plaintext contains UTF8-encoded characters.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be derived.
            // This password will be generated from the specified passphrase and 
            // salt value. The password will be created using the specified hash 
            // algorithm. Password creation can be done in several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                                    saltValueBytes,
                                                                    hashAlgorithm,
                                                                    passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes,
                                                                    initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream();

            // Define cryptographic stream (always use Write mode for encryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                                                          encryptor,
                                                          CryptoStreamMode.Write);
            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);
            // Return encrypted string.
            return cipherText;
        }

        public static String DecryptAES(string cipherText,
                                         string passPhrase,
                                         string saltValue,
                                         string hashAlgorithm,
                                         int passwordIterations,
                                         string initVector,
                                         int keySize)
        {
            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
            byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                                    saltValueBytes,
                                                                    hashAlgorithm,
                                                                    passwordIterations);

            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password.GetBytes(keySize / 8);

            // Create uninitialized Rijndael encryption object.
            RijndaelManaged symmetricKey = new RijndaelManaged();

            // It is reasonable to set encryption mode to Cipher Block Chaining
            // (CBC). Use default options for other symmetric key parameters.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes,
                                                                     initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define memory stream which will be used to hold encrypted data.
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                                                          decryptor,
                                                          CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes,
                                                        0,
                                                        plainTextBytes.Length);

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert decrypted data into a string. 
            // Let us assume that the original plaintext string was UTF8-encoded.
            string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes,
                                                                    0,
                                                                    decryptedByteCount);

            // Return decrypted string.   
            return plainText;
        }

        public static string Encrypt3DES(string plainText, byte[] passKey)
        {
            // Bytes to encode
            byte[] TempKey = System.Text.Encoding.UTF8.GetBytes(plainText);
            byte[] desKey = passKey;
            

            TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
            tripDes.Mode = CipherMode.CBC;
            // Assign the Key property of the TripleDESCryptoServiceProvider
            // to the key.
            tripDes.Key = desKey;
            byte[] temp = new byte[8];

            System.Array.Copy(desKey, temp, 8);
            tripDes.IV = temp;

            tripDes.Padding = PaddingMode.PKCS7;
         ICryptoTransform encrypt = tripDes.CreateEncryptor(desKey, tripDes.IV);

         MemoryStream msEncrypt = new MemoryStream();
         CryptoStream csEncrypt = new CryptoStream(msEncrypt, encrypt, CryptoStreamMode.Write);
         csEncrypt.Write(TempKey, 0, TempKey.Length);
         csEncrypt.FlushFinalBlock();
         csEncrypt.Close();
         msEncrypt.Close();

         byte[] encrypted = msEncrypt.ToArray();
         string cipherText = System.Convert.ToBase64String(encrypted);

            return cipherText;
        }

        
        public static string Decrypt3DES(string cipherText, byte[] tdesKey)
        {
        // Retrieve the byte array value of the string.
        byte[] TempKey = System.Convert.FromBase64String(cipherText);
        byte[] desKey = tdesKey;

            TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
        tripDes.Key = desKey;
            tripDes.Mode = CipherMode.CBC;
        byte[] temp = new byte[8];
        System.Array.Copy(desKey, temp, 8);
        tripDes.IV = temp;

            // Get a decryptor that uses the same key and IV as the encryptor.
            byte[] IV = tripDes.IV;
        ICryptoTransform decrypt = tripDes.CreateDecryptor(desKey, IV);

        // Now decrypt the previously encrypted message using the decryptor
            // obtained in the above step.
        MemoryStream msDecrypt = new MemoryStream(TempKey);
        CryptoStream csDecrypt = new CryptoStream(msDecrypt, decrypt, CryptoStreamMode.Read);
        // Read the decrypted bytes from the decrypting stream and place them in a byte array.
        byte[] fromEncrypt = new byte[TempKey.Length];

        int read = csDecrypt.Read(fromEncrypt, 0, fromEncrypt.Length);

        msDecrypt.Close();
        csDecrypt.Close();
        // Convert the byte array back into a string.
        string s = System.Text.Encoding.Unicode.GetString(fromEncrypt, 0, read);
        return s;
    }

        public static string EncryptDataWithSessionKeyBlob(byte[] sessionKey , string b64Wrapped_b64RSASessionKeySimpleBlob)
        {
             string cipherText = Encrypt3DES("Hello", sessionKey);

            return cipherText;
        }

 

        public static byte[] Generate3DESKey()
        {
            var tripleDes = new TripleDESCryptoServiceProvider();
            tripleDes.GenerateKey();
            var key = tripleDes.Key;

            return key;
        }

        public static byte[] Derive_InitializationVector_From_3DESKey(byte[] TripleDES192bitKey)
        {
            TripleDESCryptoServiceProvider tripDes = new TripleDESCryptoServiceProvider();
           byte[] temp = new byte[8];
           System.Array.Copy(TripleDES192bitKey, temp, 8);

            return temp;
        }


   }
}
