/*
 * Holds one X509Certificate2 and offers ways to get it: by common name (and optionally thumbprint)
 * from the local machine's personal store, from a file, or directly from the caller. Every
 * constructor sets Certificate, which all the properties and export/store methods read. The
 * store-based constructors leave an empty certificate when nothing matches, while the file
 * constructor leaves Certificate null when the file does not exist. The export methods write the
 * raw certificate as PEM-style text or a password-protected PFX, sending target paths through
 * ProcessFilePath to force the extension. GetCertificateFromStore and RemoveCertificate work on
 * any store and do not change Certificate.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Obvilix.Console.Common;
using System.Security.Cryptography;
using System.IO;

namespace Obvilix.Common.CertificateManager
{
    public class CertificateManager
    {
        #region Constructors

        public CertificateManager(string certificateName)
        {
            // Starting with an empty certificate keeps Certificate non-null when no store entry
            // matches.
            Certificate = new X509Certificate2();
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            // The first certificate whose simple name equals certificateName wins, and later ones
            // with the same name are ignored; the comparison is case-sensitive.
            foreach (X509Certificate2 c in store.Certificates)
            {
                string commonName = c.GetNameInfo(X509NameType.SimpleName, false);
                if (commonName.Equals(certificateName, StringComparison.CurrentCulture ))
                {
                    Certificate = c;
                    break;
                }
            }
            store.Close();
        }

        public CertificateManager(string certificateName, string thumbPrint)
        {
            Certificate = new X509Certificate2();
            X509Store store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            // A null or empty thumbprint ends the search with the empty certificate; there is no
            // fallback to matching by name alone.
            if (string.IsNullOrEmpty(thumbPrint))
            {
                store.Close();
                return;
            }
                
            // Spaces are removed and letters upper-cased on both sides, so an input of "ab cd 12"
            // matches a store thumbprint "ABCD12".
            string thumbPrintFormatted = thumbPrint.Replace(" ", "").ToUpperInvariant();

            foreach (X509Certificate2 c in store.Certificates)
            {
                string commonName = c.GetNameInfo(X509NameType.SimpleName, false);
                string certThumbPrint = c.Thumbprint.Replace(" ", "").ToUpperInvariant();

                bool changeThumbPrint = certThumbPrint.Equals(thumbPrintFormatted, StringComparison.CurrentCulture);
                // A certificate is taken only when both its thumbprint and its common name match.
                if (changeThumbPrint && commonName.Equals(certificateName, StringComparison.CurrentCulture) )
                {
                    Certificate = c;
                    break;
                }
            }
            store.Close();
        }

        public CertificateManager(string filePath, string password, bool testForKey)
        {
            try
            {
                // A missing file is not treated as an error: nothing is assigned and Certificate
                // stays null.
                if (File.Exists(filePath))
                {
                    X509Certificate2 cert;

                    // With a password, the key goes into the machine key set, is persisted and
                    // marked exportable, which ExportPrivateKey needs later for its PFX export;
                    // without one, the file is opened with default flags.
                    if (!string.IsNullOrEmpty(password))
                    {
                        cert = new X509Certificate2(filePath, password, X509KeyStorageFlags.MachineKeySet |
                                                                        X509KeyStorageFlags.Exportable |
                                                                        X509KeyStorageFlags.PersistKeySet);
                    }
                    else
                    {
                        cert = new X509Certificate2(filePath);
                    }

                    // When testForKey is set, a certificate without a private key is rejected;
                    // that exception is caught below, logged and rethrown.
                    if (testForKey && !HasPublicPrivateKey(cert))
                    {
                        throw new Exception("The provided file doesn't contain a public/private key pair.");
                    }

                    Certificate = cert;
                }
            }
            catch (CryptographicException ex)
            {
                m_tracer.Error("Can't create a certificate", ex);
                throw;
            }
            catch (Exception ex)
            {
                m_tracer.Error("Can't create a certificate", ex);
                throw;
            }
        }

        public CertificateManager(X509Certificate2 cert, bool testForKey)
        {
            try
            {
                // A null cert with testForKey true fails inside HasPublicPrivateKey and is logged
                // and rethrown; with testForKey false it is stored as given.
                if (testForKey && !HasPublicPrivateKey(cert))
                {
                    throw new Exception("Certificate doesn't contain a public/private key pair.");
                }

                Certificate = cert;
            }
            catch (Exception ex)
            {
                m_tracer.Error("Got exception in CertificateManager", ex);
                throw;
            }
        }
        #endregion

        #region Public Properties

        public X509Certificate2 Certificate { get; private set; }

        public string CertificateName
        {
            get { return Certificate.GetNameInfo(X509NameType.SimpleName, false); }
        }

        public string CertificateThumbPrint
        {
            get { return Certificate.Thumbprint; }
        }

        /// <summary>
        /// A certificate always carries its public key, so only HasPrivateKey is checked; the
        /// method reads the cert argument, not Certificate.
        /// </summary>
        public bool HasPublicPrivateKey(X509Certificate2 cert)
        {
            bool hasPublicPrivateKey = cert.HasPrivateKey;
            return hasPublicPrivateKey;
        }

        public AsymmetricAlgorithm CertificatePrivateKey
        {
            get { return Certificate.PrivateKey; }
        }
        #endregion

        #region Public Methods

        public void StoreCertificate(StoreName storeName, StoreLocation location)
        {
            X509Store store = new X509Store(storeName, location);

            // The store is opened read-write because Add changes it; the held certificate is added
            // as is.
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
            store.Close();
        }

        public string ExportPublicKey()
        {
            // RawData is the DER encoding of the whole certificate, not only its key, so the
            // result is a PEM certificate block; the Base64 is written on a single line, and null
            // is returned when there are no raw bytes.
            if (Certificate.RawData != null && Certificate.RawData.Length > 0)
            {
                byte[] publicKey = Certificate.RawData;
                string base64Str = Convert.ToBase64String(publicKey);

                StringWriter publicKeyStringWriter = new StringWriter();
                publicKeyStringWriter.WriteLine("-----BEGIN CERTIFICATE-----");
                publicKeyStringWriter.WriteLine(base64Str);
                publicKeyStringWriter.WriteLine("-----END CERTIFICATE-----");
                publicKeyStringWriter.Close();
                string pubkeyString = publicKeyStringWriter.ToString();
                return pubkeyString;
            }
            return null;
        }

        public void ExportPublicKey(string destFilePath)
        {
            // The same PEM text as the string overload is written, but to a file whose extension
            // is forced to .cer, and without the raw-data length check.
            string finalDestFilePath = ProcessFilePath( destFilePath, "cer" );
            byte[] publicKey = Certificate.RawData;
            string base64Str = Convert.ToBase64String(publicKey);
            using (StreamWriter publicKeyStringWriter = File.CreateText(finalDestFilePath))
            {
                publicKeyStringWriter.WriteLine("-----BEGIN CERTIFICATE-----");
                publicKeyStringWriter.WriteLine(base64Str);
                publicKeyStringWriter.WriteLine("-----END CERTIFICATE-----");

                publicKeyStringWriter.Close();
            }
        }

        public void ExportPrivateKey(string destFilePath, string password)
        {
            string finalDestFilePath = ProcessFilePath(destFilePath, "pfx" );

            // A PFX export includes the private key protected by password, so the key must be
            // exportable, as the password-loading constructor makes it.
            byte[] certBytesWithPrivateKey = Certificate.Export(X509ContentType.Pfx, password);

            File.WriteAllBytes(finalDestFilePath, certBytesWithPrivateKey);
        }

        public X509Certificate2 GetCertificateFromStore(string certName, string thumbPrint, StoreName storeName, StoreLocation location)
        {
            X509Store store = new X509Store(storeName, location);

            store.Open(OpenFlags.ReadOnly);

            // A copy of the collection is taken before the store is closed (Mono's Close empties
            // the store's own), so the loop still works on the certificates already read.
            X509Certificate2Collection certsInStore = new X509Certificate2Collection(store.Certificates);
            store.Close();
            foreach (X509Certificate2 c in certsInStore)
            {
                // Unlike the constructors, the name is compared with ==, which is ordinal and
                // case-sensitive.
                bool commonNameMatched = c.GetNameInfo(X509NameType.SimpleName, false) == certName;
                bool thumbPrintMatched;

                // Only a null thumbPrint matches any certificate; an empty string normalizes to ""
                // and matches none.
                if (thumbPrint == null)
                {
                    thumbPrintMatched = true;
                }
                else
                {
                    string certThumbPrint = c.Thumbprint.Replace(" ", "").ToUpperInvariant();
                    string thumbPrintFormatted = thumbPrint.Replace(" ", "").ToUpperInvariant();
                    thumbPrintMatched = certThumbPrint.Equals(thumbPrintFormatted, StringComparison.CurrentCulture);
                }

                if (commonNameMatched && thumbPrintMatched)
                {
                    return c;
                }
            }
            // Null means no certificate in that store matched both conditions.
            return null;
        }

        public void RemoveCertificate(X509Certificate2 cert, StoreName storeName, StoreLocation storeLocation)
        {
            // Any failure while opening the store or removing is logged and swallowed, so the
            // caller cannot tell whether the removal happened.
            try
            {
                X509Store store = new X509Store(storeName, storeLocation);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
            catch (Exception ex)
            {
                m_tracer.Error("In RemoveCertificate()", ex);
            }
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// For example, "out\key.txt" with "pfx" resolves the directory against the current
        /// directory, requires that directory to exist, keeps the name "key" and returns "&lt;full
        /// dir&gt;\key.pfx"; any extension the caller gave is replaced.
        /// </summary>
        private string ProcessFilePath(string filePath, string fileExtension)
        {
            m_tracer.Assert( !string.IsNullOrEmpty( fileExtension ), "!string.IsNullOrEmpty( fileExtension )" );

            if (string.IsNullOrEmpty(filePath))
            {
                m_tracer.Error("Destination file path is not provided.");
                throw new Exception("Destination file path is not provided.");
            }

            string fullFilePath = Path.GetFullPath(filePath);
            string destDir = Path.GetDirectoryName(fullFilePath);

            if (!Directory.Exists(destDir))
            {
                throw new Exception("Invalid destination folder.");
            }

            string fileName = Path.GetFileNameWithoutExtension(filePath);

            // A path ending in a separator, such as "C:\out\", has no file name and is rejected
            // here.
            if (string.IsNullOrEmpty(fileName))
            {
                m_tracer.Error("Destination file path doesn't contain a file name.");
                throw new Exception("Invalid destination file path.");
            }

            fileName = fileName + "." + fileExtension;

            string finalDestFilePath = Path.Combine(destDir, fileName);

            return finalDestFilePath;
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Each instance creates its own tracer, which every logged failure in this class goes
        /// through.
        /// </summary>
        private Tracing m_tracer = new Tracing("Common", "CertificateManager");

        #endregion
    }
}
