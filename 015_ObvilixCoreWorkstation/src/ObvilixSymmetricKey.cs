using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;

namespace Obvilix.CoreWorkstation
{
    /// <summary>
    /// Represents triple des+rijndael encryption key that may be encrypted for
    /// use with Obvilix.CoreWorkstation.ObvilixCertificate's public/private key
    /// </summary>
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class ObvilixSymmetricKey
    {
        /// <summary>
        /// Initialization vector (for Rijndael) and (for Triple DES)
        /// </summary>
        [DataMember]
        private byte[] IV { get; set; }
        /// <summary>
        /// Encryption key (for Rijndael) and (for Triple DES)
        /// </summary>
        [DataMember]
        private byte[] Key { get; set; }

        /// <summary>
        /// Copies an existing symmetric key
        /// </summary>
        public ObvilixSymmetricKey(ObvilixSymmetricKey copy)
        {
            if (copy == null)
                throw new ArgumentNullException("copy");

            Key = copy.Key;
            IV = copy.IV;
        }

        /// <summary>
        /// Generates a new symmetric key
        /// </summary>
        public ObvilixSymmetricKey()
        {
            var tripleDes = new TripleDESCryptoServiceProvider();
            tripleDes.GenerateIV();
            tripleDes.GenerateKey();
            Key = tripleDes.Key;
            IV = tripleDes.IV;
            tripleDes.Clear();
        }

        /// <summary>
        /// Creates a symmetric key object
        /// </summary>
        public  RijndaelManaged ToRijndael()
        {
            var rijndael = new RijndaelManaged()
            {
                Key = Key
            };
            byte[] iv = new byte[rijndael.BlockSize / 8];
            Array.Copy(IV, iv, Math.Min(IV.Length, iv.Length));
            rijndael.IV = iv;
            return rijndael;
        }

        public TripleDESCryptoServiceProvider ToTripleDES()
        {
            return new TripleDESCryptoServiceProvider()
            {
                Key = Key,
                IV = IV
            };
        } 
        /// <summary>
        /// Encrypts the initialization vector and encryption key with a RSA
        /// public key
        /// </summary>
        /// <param name="certificate">Obvilix certificate (needs public key)</param>
        public void Encrypt(ObvilixCertificate certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            IV = certificate.Encrypt(IV);
            Key = certificate.Encrypt(Key);
        }

        /// <summary>
        /// Decrypts initialization vector and encryption key with a RSA
        /// private key
        /// </summary>
        /// <param name="certificate">Obvilix certificate (needs private key)</param>
        public void Decrypt(ObvilixCertificate certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            if (!certificate.Certificate.HasPrivateKey)
                throw new InvalidOperationException("Certificate must have private key to decrypt SymmetricKey");

            RSACryptoServiceProvider privateKey = certificate.Certificate.PrivateKey as RSACryptoServiceProvider;
            IV = privateKey.Decrypt(IV, false);
            Key = privateKey.Decrypt(Key, false); 
        }

        /// <summary>
        /// Uses the triple DES object to encrypt some data
        /// </summary>
        public byte[] Encrypt(byte[] plaintextBytes)
        {
            if (plaintextBytes == null)
                throw new ArgumentNullException("plaintextBytes");

            byte[] ciphertextBytes;
            using (SymmetricAlgorithm symmetricAlgorithm = ToTripleDES())
            using (ICryptoTransform symmetricEncryptor = symmetricAlgorithm.CreateEncryptor())
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricEncryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plaintextBytes, 0, plaintextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                }
                ciphertextBytes = memoryStream.ToArray();
            }
            return ciphertextBytes;
        }

        /// <summary>
        /// Uses the triple DES object to decrypt some data
        /// </summary>
        public byte[] Decrypt(byte[] ciphertextBytes)
        {
            if (ciphertextBytes == null)
                throw new ArgumentNullException("ciphertextBytes");

            byte[] plaintextBytes = new byte[ciphertextBytes.Length];
            int length = 0;
            using (SymmetricAlgorithm symmetricAlgorithm = ToTripleDES())
            using (ICryptoTransform symmetricDecryptor = symmetricAlgorithm.CreateDecryptor())
            using (MemoryStream memoryStream = new MemoryStream(ciphertextBytes))
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, symmetricDecryptor, CryptoStreamMode.Read))
                {
                    length = cryptoStream.Read(plaintextBytes, 0, plaintextBytes.Length);
                }
            }

            byte[] result = new byte[length];
            Array.Copy(plaintextBytes, result, length);
            return result;
        }
    }
}
