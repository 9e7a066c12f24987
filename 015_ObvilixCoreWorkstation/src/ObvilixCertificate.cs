using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Obvilix.CoreWorkstation
{
    [DataContract(Namespace = "http://www.obvilix.com")]
    public class ObvilixCertificate
    {
        private X509Certificate2 m_RealCertificate;

        /// <summary>
        /// Raw certificate data
        /// </summary>
        [DataMember]
        private byte[] CertificateData { get; set; }

        /// <summary>
        /// Getter for certificate object
        /// </summary>
        public X509Certificate2 Certificate
        {
            get
            {
                if (m_RealCertificate == null)
                    m_RealCertificate = new X509Certificate2(CertificateData);
                return m_RealCertificate;
            }
        }

        public ObvilixCertificate(X509Certificate2 certificate)
        {
            if (certificate == null)
                throw new ArgumentNullException("certificate");

            m_RealCertificate = certificate;
            CertificateData = certificate.RawData;
        }

        /// <summary>
        /// Encrypts some data with this certificates public key
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            X509Certificate2 certificate = Certificate;
            RSACryptoServiceProvider key = certificate.PublicKey.Key as RSACryptoServiceProvider;
            byte[] encryptedData = key.Encrypt(data, false);
            return encryptedData;
        }

        /// <summary>
        /// Signs some data with this certificates private key
        /// Public key can be used to verify that certificate generated the signature
        /// </summary>
        public byte[] SignData(byte[] data)
        {
            if (!Certificate.HasPrivateKey)
                throw new InvalidOperationException("Certificate must have private key to generate signatures");

            X509Certificate2 certificate = Certificate;
            RSACryptoServiceProvider key = certificate.PrivateKey as RSACryptoServiceProvider;
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] signature = key.SignData(data, sha);
            return signature;
        }

        /// <summary>
        /// Validates a signature using this certificates public key
        /// </summary>
        public bool ValidateSignature(byte[] data, byte[] signature)
        {
            X509Certificate2 certificate = Certificate;
            RSACryptoServiceProvider key = certificate.PublicKey.Key as RSACryptoServiceProvider;
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            bool verify = key.VerifyData(data, sha, signature);
            return verify;
        }
    }
}
