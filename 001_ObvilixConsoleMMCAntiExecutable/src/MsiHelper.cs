using System;
using System.Runtime.InteropServices;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Reads properties of the workstation installer packages, and encrypts the licence keys and
    /// passwords the loadin stores (AECryptoHelper with its default key over the UTF-16 text,
    /// written as two lowercase hex digits per byte, as CWMIPasswordHandler writes its password).
    /// </summary>
    public static class MsiHelper
    {
        private static Tracing m_Tracer = new Tracing("AntiExecutableLoadin", "MsiHelper");

        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_MORE_DATA = 234;
        private static readonly IntPtr MSIDBOPEN_READONLY = IntPtr.Zero;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabase(string szDatabasePath, IntPtr szPersist, out IntPtr phDatabase);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll")]
        private static extern uint MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetString(IntPtr hRecord, uint iField, StringBuilder szValueBuf, ref uint pcchValueBuf);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr hAny);

        [DllImport("msi.dll")]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordSetString(IntPtr hRecord, uint iField, string szValue);

        /// <summary>
        /// Reads one row of the package's Property table into o_strValue; leaves it unchanged and
        /// returns false when the package or the property cannot be read.
        /// </summary>
        public static bool GetMsiProperty(string i_strMsiPath, string i_strProperty, ref string o_strValue)
        {
            IntPtr hDatabase = IntPtr.Zero, hView = IntPtr.Zero, hRecord = IntPtr.Zero, hParams = IntPtr.Zero;
            try
            {
                if (MsiOpenDatabase(i_strMsiPath, MSIDBOPEN_READONLY, out hDatabase) != ERROR_SUCCESS)
                {
                    return false;
                }
                hParams = MsiCreateRecord(1);
                if (MsiRecordSetString(hParams, 1, i_strProperty) != ERROR_SUCCESS
                    || MsiDatabaseOpenView(hDatabase, "SELECT `Value` FROM `Property` WHERE `Property`=?", out hView) != ERROR_SUCCESS
                    || MsiViewExecute(hView, hParams) != ERROR_SUCCESS
                    || MsiViewFetch(hView, out hRecord) != ERROR_SUCCESS)
                {
                    return false;
                }
                uint length = 256;
                StringBuilder value = new StringBuilder((int)length);
                uint ret = MsiRecordGetString(hRecord, 1, value, ref length);
                if (ret == ERROR_MORE_DATA)
                {
                    length++;
                    value = new StringBuilder((int)length);
                    ret = MsiRecordGetString(hRecord, 1, value, ref length);
                }
                if (ret != ERROR_SUCCESS)
                {
                    return false;
                }
                o_strValue = value.ToString();
                return true;
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in MsiHelper::GetMsiProperty(). " + ex.Message);
                return false;
            }
            finally
            {
                if (hRecord != IntPtr.Zero) MsiCloseHandle(hRecord);
                if (hParams != IntPtr.Zero) MsiCloseHandle(hParams);
                if (hView != IntPtr.Zero) MsiCloseHandle(hView);
                if (hDatabase != IntPtr.Zero) MsiCloseHandle(hDatabase);
            }
        }

        public static bool EncryptString(string i_strText, out string o_strEncrypted)
        {
            o_strEncrypted = null;
            if (i_strText == null)
            {
                return false;
            }
            try
            {
                byte[] encrypted = new AECryptoHelper().EncryptData(Encoding.Unicode.GetBytes(i_strText));
                if (encrypted == null)
                {
                    return false;
                }
                StringBuilder hex = new StringBuilder(encrypted.Length * 2);
                foreach (byte b in encrypted)
                {
                    hex.Append(b.ToString("x2"));
                }
                o_strEncrypted = hex.ToString();
                return true;
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in MsiHelper::EncryptString(). " + ex.Message);
                return false;
            }
        }

        public static bool DecryptString(string i_strEncrypted, out string o_strText)
        {
            o_strText = null;
            if (string.IsNullOrEmpty(i_strEncrypted) || i_strEncrypted.Length % 2 != 0)
            {
                return false;
            }
            try
            {
                byte[] encrypted = new byte[i_strEncrypted.Length / 2];
                for (int i = 0; i < encrypted.Length; i++)
                {
                    encrypted[i] = Convert.ToByte(i_strEncrypted.Substring(i * 2, 2), 16);
                }
                byte[] decrypted = new AECryptoHelper().DecryptData(encrypted);
                if (decrypted == null)
                {
                    return false;
                }
                o_strText = Encoding.Unicode.GetString(decrypted);
                return true;
            }
            catch (Exception ex)
            {
                m_Tracer.Trace("Failed in MsiHelper::DecryptString(). " + ex.Message);
                return false;
            }
        }
    }
}
