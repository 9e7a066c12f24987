/*
 * Encrypts and decrypts byte arrays with the legacy Windows CryptoAPI, called through P/Invoke,
 * using an RC4 key derived from an MD5 hash of a key string. Each constructor stores the key
 * string and runs SetupCryptoClient, which opens or creates the ANTIEXECUTABLE key container and
 * makes sure it holds signature and key-exchange keys; its result gates EncryptData and
 * DecryptData. Each of those opens its own context on the container, gets a fresh derived key from
 * GetCryptoKey, transforms the data and releases its handles in a finally block. Failed reports
 * CryptoAPI errors through the static tracer, which every constructor replaces.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class AECryptoHelper
    {
        /// <summary>
        /// Key string used by the parameterless constructor; because the RC4 key is derived from
        /// this text, data encrypted under one key string decrypts correctly only with the same
        /// string.
        /// </summary>
        private const string AE_ENCRYPTION_KEY = "<ENCRYPTION-KEY-PLACEHOLDER>";
        /// <summary>
        /// Every context acquisition names this container, so the container SetupCryptoClient
        /// creates is the one EncryptData and DecryptData later open.
        /// </summary>
        private const string CONTAINER = "ANTIEXECUTABLE";
        /// <summary>
        /// Result of the last SetupCryptoClient run; EncryptData retries setup when it is false,
        /// while DecryptData just returns null.
        /// </summary>
        private bool m_bInitOk = false;
        /// <summary>
        /// Static, so it is shared by all instances and overwritten by each constructor; the static
        /// Failed method depends on some constructor having set it first.
        /// </summary>
        private static Tracing m_tracer;
        private string m_strEncKey;
        

        /// <summary>
        /// ALG_ID values are built by OR-ing a class, a type and a sub-id: CALG_MD5 is (4 &lt;&lt;
        /// 13) | 0 | 3 = 32768 + 3 = 0x8003, and CALG_RC4 is (3 &lt;&lt; 13) | (4 &lt;&lt; 9) | 1 =
        /// 24576 + 2048 + 1 = 0x6801.
        /// </summary>
        class WinApi
        {
            public static readonly uint CALG_MD5 = (WinApi.ALG_CLASS_HASH | WinApi.ALG_TYPE_ANY | WinApi.ALG_SID_MD5);
            public static readonly uint CALG_DES = (WinApi.ALG_CLASS_DATA_ENCRYPT | WinApi.ALG_TYPE_BLOCK | WinApi.ALG_SID_DES);
            public static readonly uint CALG_RC2 = (WinApi.ALG_CLASS_DATA_ENCRYPT | WinApi.ALG_TYPE_BLOCK | WinApi.ALG_SID_RC2);
            public static readonly uint CALG_RC4 = (WinApi.ALG_CLASS_DATA_ENCRYPT | WinApi.ALG_TYPE_STREAM | WinApi.ALG_SID_RC4);

            private const uint ALG_CLASS_HASH = (4 << 13);
            private const uint ALG_TYPE_ANY = (0);
            private const uint ALG_CLASS_DATA_ENCRYPT = (3 << 13);
            private const uint ALG_TYPE_STREAM = (4 << 9);
            private const uint ALG_TYPE_BLOCK = (3 << 9);
            private const uint ALG_SID_DES = 1;
            private const uint ALG_SID_RC4 = 1;
            private const uint ALG_SID_RC2 = 2;
            private const uint ALG_SID_MD5 = 3;


            public const string MS_DEF_PROV = "Microsoft Base Cryptographic Provider v1.0";
            public const uint PROV_RSA_FULL = (1);
            public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
            public const uint CRYPT_EXPORTABLE = 0x00000001;
            public const uint CRYPT_NEWKEYSET = 0x00000008;
            public const uint AT_KEYEXCHANGE = 1;
            public const uint AT_SIGNATURE = 2;

            /// <summary>
            /// Declared as long; callers cast it to uint before comparing it with GetLastError, so
            /// 0x8009000D matches the unsigned error value.
            /// </summary>
            public const long NTE_NO_KEY = 0x8009000D;
            
            const string CryptDll = "Advapi32.dll";
            const string KernelDll = "Kernel32.dll";

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptGetUserKey(IntPtr phProv, uint dwKeySpec, ref IntPtr phUserKey);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptGenKey(IntPtr phProv, uint Algid, uint dwFlags, ref IntPtr phKey);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptAcquireContext(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptDeriveKey(IntPtr hProv, uint Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptEncrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen, uint dwBufLen);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref uint pdwDataLen);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptDestroyHash(IntPtr hHash);

            [System.Runtime.InteropServices.DllImport(CryptDll)]
            public static extern bool CryptDestroyKey(IntPtr hKey);

            [System.Runtime.InteropServices.DllImport(KernelDll)]
            public static extern uint GetLastError();

            [System.Runtime.InteropServices.DllImport(KernelDll)]
            public static extern uint FormatMessage(uint dwFlags, string lpSource, uint dwMessageId, uint dwLanguageId, StringBuilder lpBuffer, uint nSize, string[] Arguments);

            public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;
        }

        /// <summary>
        /// Uses the built-in key string; if setup fails here, EncryptData tries it again on first
        /// use.
        /// </summary>
        public AECryptoHelper()
        {

            m_tracer = new Tracing("AntiExecutableLoadin", "AECryptoHelper");
            m_bInitOk = false;
            m_strEncKey = AE_ENCRYPTION_KEY;
            m_bInitOk = SetupCryptoClient();
            
        }

        /// <summary>
        /// Same as the parameterless constructor, except that the caller chooses the key string,
        /// which must match the string used to encrypt any data this instance will decrypt.
        /// </summary>
        public AECryptoHelper(string i_strEncKey)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "AECryptoHelper");
            m_bInitOk = false;
            m_strEncKey = i_strEncKey;
            m_bInitOk = SetupCryptoClient();
        }

        /// <summary>
        /// Returns the ciphertext, or null when setup fails even after a retry. Calls CryptEncrypt
        /// twice: first with a null buffer, so the API reports the required output size in dwsize,
        /// then on a buffer of that size holding a copy of the plaintext, which it encrypts in
        /// place. For a stream cipher such as RC4 the size equals the input length, for example 16
        /// bytes in and 16 out. A null input throws when its Length is read.
        /// </summary>
        public byte[] EncryptData(byte[] i_byteData)
        {
            if (!m_bInitOk && !SetupCryptoClient())
            {
                return null;
            }

            byte[] encryptedData = null;

            IntPtr hProv = IntPtr.Zero;
            IntPtr hCryptKey = IntPtr.Zero;
            IntPtr hHash = IntPtr.Zero;

            try
            {
                if (!WinApi.CryptAcquireContext(ref hProv, CONTAINER, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0))
                {
                   // Failed only writes a trace; it neither throws nor returns, so execution
                   // continues to GetCryptoKey with whatever handle hProv holds.
                   Failed("CryptAcquireContext");
                }

                hCryptKey = GetCryptoKey(hProv);

                uint dwsize = (uint)i_byteData.Length;
                uint bufflen = (uint)i_byteData.Length;

                if (!WinApi.CryptEncrypt(hCryptKey, (IntPtr)0, true, 0, null, ref dwsize, bufflen))
                {
                    Failed("CryptEncrypt");
                }


                // allocate memory into the ENCRYPTED array
                encryptedData = new byte[dwsize];
                Buffer.BlockCopy(i_byteData, 0, encryptedData, 0, i_byteData.Length);
                
                // The size query overwrote dwsize with the required size, so it is reset to the
                // plaintext length; bufflen carries the capacity of the buffer.
                dwsize = (uint)i_byteData.Length;
                bufflen = (uint)encryptedData.Length;

                if (!WinApi.CryptEncrypt(hCryptKey, (IntPtr)0, true, 0, encryptedData, ref dwsize, bufflen))
                {
                    Failed("CryptEncrypt");
                    return null;
                }

            }
            finally
            {
                //release everything
                if (hCryptKey != IntPtr.Zero)
                    WinApi.CryptDestroyKey(hCryptKey);


                if (hProv != IntPtr.Zero)
                    WinApi.CryptReleaseContext(hProv, 0);


                if (hHash != IntPtr.Zero)
                    WinApi.CryptDestroyHash(hHash);

            }

            return encryptedData;
        }

        /// <summary>
        /// Returns the plaintext, or null when setup did not succeed or a CryptoAPI step fails;
        /// unlike EncryptData it does not retry setup. The input is cloned because CryptDecrypt
        /// works in place, so the caller's ciphertext stays unchanged; a null input throws at
        /// Clone.
        /// </summary>
        public byte[] DecryptData(byte[] i_byteData)
        {
            if (!m_bInitOk)
            {
                return null;
            }

            byte[] decryptedData = null;

            uint length;
            byte[] PlainData = (byte[])i_byteData.Clone();

            IntPtr hProv = IntPtr.Zero;
            IntPtr hCryptKey = IntPtr.Zero;
            IntPtr hHash = IntPtr.Zero;

            try
            {
                if (!WinApi.CryptAcquireContext(ref hProv, CONTAINER, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0))
                {
                    Failed("CryptAcquireContext");
                    return null;
                }


                hCryptKey = GetCryptoKey(hProv);

                // If the final parameter is true, the cipher text is decrypted and the result is returned to the plaintext buffer.
                length = (uint)PlainData.Length;
                // On success length is rewritten to the plaintext byte count, and only that many
                // bytes are copied into the result.
                if (!WinApi.CryptDecrypt(hCryptKey, (IntPtr)0, true, 0, PlainData, ref length))
                {
                    Failed("CryptDecrypt");
                    return null;
                }

                decryptedData = new byte[length];
                Buffer.BlockCopy(PlainData, 0, decryptedData, 0, (int)length);

            }
            finally
            {
                if (hCryptKey != IntPtr.Zero)
                    WinApi.CryptDestroyKey(hCryptKey);


                if (hProv != IntPtr.Zero)
                    WinApi.CryptReleaseContext(hProv, 0);

                if (hHash != IntPtr.Zero)
                    WinApi.CryptDestroyHash(hHash);

            }
            return decryptedData;
        }

        /// <summary>
        /// Hashes the UTF-16 little-endian bytes of m_strEncKey with MD5 and derives an RC4 session
        /// key from that hash; for example, the key string "ab" is hashed as the four bytes 61 00
        /// 62 00. The flag 0x00000000 + 1 evaluates to 1, the value of CRYPT_EXPORTABLE. The hash
        /// is destroyed here once the key exists, while the returned key handle belongs to the
        /// caller, which destroys it in its own finally block.
        /// </summary>
        private IntPtr GetCryptoKey(IntPtr hProv)
        {
            IntPtr hHash = IntPtr.Zero;
            IntPtr hCryptKey = IntPtr.Zero;

            try
            {
                // create the hash state
                if (!WinApi.CryptCreateHash(hProv, WinApi.CALG_MD5, (IntPtr)0, 0, ref hHash))
                {
                    Failed("CryptCreateHash");
                }


                UnicodeEncoding uEncode = new UnicodeEncoding();
                byte[] passwordData = uEncode.GetBytes(m_strEncKey);

                // start the hash
                if (!WinApi.CryptHashData(hHash, passwordData, (uint)passwordData.Length, 0))
                {
                    Failed("CryptHashData");
                }

                if (!WinApi.CryptDeriveKey(hProv, WinApi.CALG_RC4, hHash, 0x00000000 + 1, ref hCryptKey))
                {
                    Failed("CryptDeriveKey");
                }



            }
            finally
            {

                if (hHash != IntPtr.Zero)
                    WinApi.CryptDestroyHash(hHash);

            }

            return hCryptKey;
        }

        /// <summary>
        /// Reads the thread's last Win32 error, asks FormatMessage for the system text into a
        /// 500-character buffer, and traces the failing API name, the error in hex and that text;
        /// if FormatMessage throws, a fixed note is appended instead.
        /// </summary>
        private static void Failed(string command)
        {
            uint error = WinApi.GetLastError();

            StringBuilder buf = new StringBuilder(500);
            try
            {
                WinApi.FormatMessage(WinApi.FORMAT_MESSAGE_FROM_SYSTEM,
                    null,
                    error,
                    0,
                    buf,
                    500,
                    null);
            }
            catch
            {
                buf.Append("Error calling FormatMessage");
            }

            m_tracer.Trace(String.Format("{0} failed." +
                "Last error - 0x{1:x}." +
                "Error message - {2}",
                command, error, buf.ToString()));

        }

        /// <summary>
        /// Returns true only when the container could be opened, or created with CRYPT_NEWKEYSET
        /// after opening fails, and both its signature and key-exchange key pairs exist or could be
        /// generated. Each key is first looked up with CryptGetUserKey and generated only when the
        /// lookup fails with NTE_NO_KEY; any other error leaves retVal false. Handles are released
        /// before returning, except that a failed creation returns at once with no handle to
        /// release.
        /// </summary>
        private bool SetupCryptoClient()
        {
            bool retVal = false;
            IntPtr hProv = IntPtr.Zero;
            IntPtr hUserKey = IntPtr.Zero;

            if (!WinApi.CryptAcquireContext(ref hProv, CONTAINER, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, 0))
            {
                if (!WinApi.CryptAcquireContext(ref hProv, CONTAINER, WinApi.MS_DEF_PROV, WinApi.PROV_RSA_FULL, WinApi.CRYPT_NEWKEYSET))
                {
                    return retVal;
                }
            }

            // lets see if another app has instantiated this key
            if (WinApi.CryptGetUserKey(hProv, WinApi.AT_SIGNATURE, ref hUserKey) ||
                ((WinApi.GetLastError() == (uint)WinApi.NTE_NO_KEY) &&
                  WinApi.CryptGenKey(hProv, WinApi.AT_SIGNATURE, 0, ref hUserKey)))
            {

                // just in case we need to cleanup
                if (hUserKey != IntPtr.Zero)
                {
                    // The signature key handle is freed and cleared so hUserKey can be reused for
                    // the key-exchange lookup without holding the first handle.
                    WinApi.CryptDestroyKey(hUserKey);
                    hUserKey = IntPtr.Zero;
                }


                // we can safely continue as we now have the key setup

                // (Re)generate key exchange key if missing
                if (WinApi.CryptGetUserKey(hProv, WinApi.AT_KEYEXCHANGE, ref hUserKey) ||
                    ((WinApi.GetLastError() == (uint)WinApi.NTE_NO_KEY) &&
                  WinApi.CryptGenKey(hProv, WinApi.AT_KEYEXCHANGE, 0, ref hUserKey)))
                {

                    retVal = true;
                }
            }

            if (hUserKey != IntPtr.Zero)
            {
                WinApi.CryptDestroyKey(hUserKey);
            }

            if (hProv != IntPtr.Zero)
                WinApi.CryptReleaseContext(hProv, 0);

            return retVal;
        }

    }
}
