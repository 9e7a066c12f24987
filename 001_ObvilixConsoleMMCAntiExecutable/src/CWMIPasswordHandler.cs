/*
 * Adds a password argument to a remote-call parameter list when the workstation's recorded version
 * calls for one. PrepareInputParam first checks the version held in status data. It then asks the
 * workstation for an invocation id and encrypts that id with a key built from the last three bytes
 * of the first adapter's MAC address. The hex text of the result is appended as a name/type/value
 * triple. The handler keeps only the task info and communication object it is given, and callers
 * create a fresh one at each use.
 */
using System;
using System.Text;
using Obvilix.Console.SDK;
using System.Management;

namespace Obvilix.Console.MMC.AntiExecutable
{
    internal class CWMIPasswordHandler
    {
        ActionThreadProcInfo m_info;
        INetworkCommunication m_NetComm;

        public CWMIPasswordHandler(ActionThreadProcInfo i_info, INetworkCommunication i_NetComm)
        {
            m_info = i_info;
            m_NetComm = i_NetComm;
        }

        /// <summary>
        /// Returns false only when the invocation-id call itself fails, and result then holds that
        /// communication failure. On true, the caller's array has either been grown in place or
        /// left untouched when no password is needed.
        /// </summary>
        public Boolean PrepareInputParam(ref TaskActionResult result, ref Object[] InputParam)
        {
            if (WMIAuthRequired() == true)
            {
                String i_Password;
                if (GetWMIPassword(ref result, out i_Password) == false)
                {
                    return false;
                }
                // Three slots are added after the existing entries. For example, {"Mode","int",m}
                // of length 3 becomes length 6, ending with "Password","string",password. A null
                // array becomes a new 3-element array, because Array.Resize allocates one for a
                // null reference.
                int paraCount = (InputParam != null) ? InputParam.Length + 3 : 3;
                Array.Resize<Object>(ref InputParam, paraCount);
                InputParam[--paraCount] = i_Password;
                InputParam[--paraCount] = "string";
                InputParam[--paraCount] = "Password";
            }

            return true;
        }


        /// <summary>
        /// Compares by Major and Minor, so 4.1 or 5.0 give true and 4.0 gives false. An empty
        /// version or the literal "1700" always gives false.
        /// </summary>
        private Boolean WMIAuthRequired()
        {
            String version = WksInfoHelper.GetWorkstationVersion(m_info.DataStoreAccessHelper, m_info.WorkstationId);
            if (string.IsNullOrEmpty(version) == false && version.Equals("1700") == false)
            {
                VersionNumber remoteVersion = new VersionNumber(version);
                if (remoteVersion.Major > 4 || (remoteVersion.Major == 4 && remoteVersion.Minor >= 1))
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// result is reset to no_failure first. A true return means only that the remote call went
        /// through: SetResultCodeAndPsw may still store WMIGetInvocationId_Failed and leave the
        /// password empty.
        /// </summary>
        private Boolean GetWMIPassword(ref TaskActionResult result, out String o_strWmiPassword)
        {
            o_strWmiPassword = "";
            Boolean i_bReturn = false;
            result = new AELoadinActionResult(EAELoadinActionFailureCode.no_failure);

            //Get the WMI InvocationId
            Object[] objResultArray;
            CommunicationResult crInvokeRemoteMethod = m_NetComm.InvokeRemoteMethod(m_info.WorkstationId, m_info.ConnectionInfo, "root\\Obvilix|AntiExecutable_v2|", "GetInvocationId", null, out objResultArray);

            // Verify the results
            if (crInvokeRemoteMethod.Failed)
            {
                result = TaskActionResult.CreateTaskCommunicationResult(crInvokeRemoteMethod);
            }
            else
            {
                SetResultCodeAndPsw(m_NetComm, ref result, objResultArray, ref o_strWmiPassword, m_info);
                i_bReturn = true;
            }

            return i_bReturn;
        }
        /// <summary>
        /// A positive ReturnValue is needed to build the password. Zero or a negative value records
        /// WMIGetInvocationId_Failed and leaves o_strWmiPassword as it was.
        /// </summary>
        private static void SetResultCodeAndPsw(INetworkCommunication i_NetComm, ref TaskActionResult result, Object[] objOutArray, ref String o_strWmiPassword, ActionThreadProcInfo i_info)
        {
            int iReturnValue = -1;

            iReturnValue = (int)i_NetComm.RetrieveParamValue(objOutArray, "ReturnValue");
            if (iReturnValue > 0)
            {
                int iWmiResult = (int)i_NetComm.RetrieveParamValue(objOutArray, "InvocationId");
                // Needs at least one adapter with six or more MAC bytes. For 00-1A-2B-3C-4D-5E the
                // key text is "3c-4d-5e".
                byte[] macArray = i_info.ConnectionInfo.IpAdapters[0].MACAddress.MacBytes;
                String sz = macArray[3].ToString("x2") + "-" + macArray[4].ToString("x2") + "-" + macArray[5].ToString("x2");
                AECryptoHelper helper = new AECryptoHelper(sz);
                UnicodeEncoding encoding = new UnicodeEncoding();

                // The id is encrypted as its decimal text in UTF-16, so 42 gives the four bytes of
                // "42".
                byte[] encryptedData = helper.EncryptData(encoding.GetBytes(iWmiResult.ToString()));

                String szEncpwd = "";
                // Each encrypted byte becomes two lowercase hex digits, so 0x0A,0xFF gives "0aff".
                foreach (byte b in encryptedData)
                {
                    szEncpwd += b.ToString("x2");
                }

                o_strWmiPassword = szEncpwd;

            }
            else
            {
                result = new AELoadinActionResult(EAELoadinActionFailureCode.WMIGetInvocationId_Failed);
            }

        }
    }
}
