/*
 * Manages local Windows user accounts through the ADSI WinNT provider of System.DirectoryServices:
 * it checks whether an account exists, creates one with a password and puts it in a built-in group
 * found by well-known SID, deletes accounts, and resolves account names to SIDs. It also derives a
 * repeatable password from a string, and grants or revokes logon-related permissions through a
 * native library. Most failures are caught and traced, then reported as RetErrorCode.Error, false,
 * null or an empty string rather than thrown. CreateNewUserAccount relies on GetLocalizedGroupName
 * so that the group lookup works whatever the system language.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Obvilix.Console.Common;

namespace Obvilix.Console.Utils
{
    /// <summary>
    /// Only two results exist, so callers test for OK and treat anything else as failure.
    /// </summary>
    public enum RetErrorCode
    {
        OK    = 0,
        Error = 254
    }

    /// <summary>
    /// Value type read field by field by CreateNewUserAccount, where domain is used as the computer
    /// part of the WinNT path.
    /// </summary>
    public struct UserCredentials
    {
        public string domain;
        public string userName;
        public string password;
        public bool pwNeverExpires;
    public string accountDescription;
    }

    public static class UserAccountMgr
    {
    private static Tracing m_tracer = new Tracing("Utils", "UserAccountMgr");

    /// <summary>
    /// Both native entry points return 0 on success, which is how the wrappers at the end of the
    /// class read them.
    /// </summary>
    [DllImport(@".\AccountPermissions.dll", EntryPoint = "AddPermission")]
    private static extern int AddPermission([MarshalAs(UnmanagedType.LPTStr)] string accountName);

    [DllImport(@".\AccountPermissions.dll", EntryPoint = "RemovePermission")]
    private static extern int RemovePermission([MarshalAs(UnmanagedType.LPTStr)] string accountName);

    public static bool AccountExists(string username)
    {
        bool accountExists  = false;
        string entryString  = String.Format("WinNT://{0}/{1},user", Environment.MachineName, username);

        try
        {
          accountExists  = DirectoryEntry.Exists(entryString);
        }
        catch (Exception exc)
        {
          m_tracer.Trace("AccountExists: Caught exception testing for account \"" + username + "\": ", exc);

          // A lookup that throws is reported the same way as an account that does not exist.
          return  false;
        }

        m_tracer.Trace("AccountExists: Returning: " + accountExists.ToString());

        return accountExists;
    }

    public static RetErrorCode CreateNewUserAccount(UserCredentials accountInfo,
                                                    WellKnownSidType groupSID)
    {
        try
        {
          string shortDomainName = accountInfo.domain;
          DirectoryEntry entry   = new DirectoryEntry("WinNT://" + shortDomainName + ",computer");
          DirectoryEntries users = entry.Children;

          DirectoryEntry  user_entry    = users.Add(accountInfo.userName, "user");

          if (!string.IsNullOrEmpty(accountInfo.accountDescription))
          {
            user_entry.Properties["Description"].Add(accountInfo.accountDescription);
          }

          // The new account's Description, PasswordAge and optional flags are queued on the entry
          // before the single CommitChanges below.
          user_entry.Properties["PasswordAge"].Add(0);
          if (accountInfo.pwNeverExpires)
          {
            user_entry.Properties["userFlags"].Add(0x10000); // DONT_EXPIRE_PASSWORD
          }

          user_entry.Invoke("SetPassword", accountInfo.password);
          user_entry.CommitChanges();

          // Group membership is added only after the commit, because the account must exist first.
          // If this step fails, the committed account is not removed.
          string userGroup = GetLocalizedGroupName(groupSID);
          DirectoryEntry aGroup = entry.Children.Find(userGroup, "group");
          if (null != aGroup)
          {
            m_tracer.Trace("Successfully found user group. Adding new account to it.");
            // The group's Add method takes the ADsPath of the new user entry.
            aGroup.Invoke("Add", new object[] { user_entry.Path.ToString() });

            return RetErrorCode.OK;
          }
          else
          {
            m_tracer.Error("Failed to find user group " + groupSID.ToString());

            return RetErrorCode.Error;
          }
        }
        catch (Exception e)
        {
          m_tracer.Error("Cannot create new account: " + e.Message);

            return RetErrorCode.Error;
        }
    }

  /// <summary>
  /// Unlike the two-argument overload, any failure here, including a missing user, is reported as
  /// an error and also goes through the tracer's assertion.
  /// </summary>
  public static RetErrorCode DeleteAccount(string machine, string name, string psw)
  {
    DirectoryEntry dir = new DirectoryEntry("WinNT://" + machine + ",computer");

    try
    {
      DirectoryEntry user = dir.Children.Find(name, "user");
      DirectoryEntries entries = dir.Children;
      entries.Remove(user);

      return RetErrorCode.OK;
    }
    catch (Exception e)
    {
      m_tracer.Error("Delete account failed.");
      m_tracer.Assert(false, e.Message);
      return RetErrorCode.Error;
    }
  }

    /// <summary>
    /// Shorthand for deleting from the local machine.
    /// </summary>
    public static RetErrorCode DeleteAccount(string username)
    {
      RetErrorCode retErrorCode = DeleteAccount(Environment.MachineName, username);

      return retErrorCode;
    }

    /// <summary>
    /// Deletes a specified user account.
    /// </summary>
    /// <param name="machine">Machine where the account resides.</param>
    /// <param name="username">Account to be deleted.</param>
    public static RetErrorCode DeleteAccount(string machine, string username)
    {
      // Deleting is idempotent: the not-found COM error code is mapped to OK. Only COMException is
      // caught, so other exception types reach the caller.
      try
      {
        DirectoryEntry machineEntry = new DirectoryEntry("WinNT://" + machine);
        DirectoryEntry childEntry = machineEntry.Children.Find(username, "User");
        if (null != childEntry)
        {
          machineEntry.Children.Remove(childEntry);
        }

        return RetErrorCode.OK;
      }
      catch (System.Runtime.InteropServices.COMException ce)
      {
        // The user was not found, so there is nothing to delete
        if (ce.ErrorCode != -2147022675)
        {
          m_tracer.Error(String.Format("DeleteAccount threw exception 0x{0:x}", ce.ErrorCode), ce);

          return RetErrorCode.Error;
        }

        return RetErrorCode.OK;
      }
    }

    /// <summary>
    /// Returns null both for a null name, where no lookup is made, and when translation to a SID
    /// fails.
    /// </summary>
    public static SecurityIdentifier GetAccSID(string userName)
    {
        SecurityIdentifier userSid = null;

        if (null != userName)
        {
          NTAccount account = new NTAccount(userName);
          m_tracer.Assert(null != account, "GetAccSID");
          m_tracer.Trace("value of NTAccount object is: " + account.Value);

          try
          {
            userSid = (SecurityIdentifier)account.Translate(typeof(SecurityIdentifier));
          }
          catch (Exception)
          {
            m_tracer.Error("Cannot obtain a SID for the account: " + userName);

            // userSid will be NULL from here...
          }
        }

        return  userSid;
    }

  /// <summary>
  /// The list always holds exactly one entry, and that entry is null if the fixed account name
  /// cannot be resolved.
  /// </summary>
  public static void GetCreatedAccounts
    (out List<SecurityIdentifier>    listCreatedUsersSids)
  {
    listCreatedUsersSids   = new List<SecurityIdentifier>();

    // ObvilixCoreNetEnum
    SecurityIdentifier  senseAccountSid    = GetAccSID("ObvilixCoreNetEnum");

    listCreatedUsersSids.Add(senseAccountSid);

    return;
  }

    /// <summary>
    /// For example, BuiltinUsersSid translates to "BUILTIN\Users" on an English system, and the
    /// part after the backslash, "Users", is returned. Any other number of parts, or an exception,
    /// yields an empty string.
    /// </summary>
    public static string GetLocalizedGroupName(WellKnownSidType builtinAccountSID)
    {
        string result = string.Empty;

        try
        {
          // create SID class object
          SecurityIdentifier sid      = new SecurityIdentifier(builtinAccountSID, null);
          NTAccount account           = (NTAccount)sid.Translate(typeof(NTAccount));
          string fullyQualifiedName   = account.Value;  // contains the complete name

          string[] slashSplit = fullyQualifiedName.Split('\\');
          m_tracer.Assert(2 == slashSplit.GetLength(0), "GetLocalizedGroupName");

          if (2 == slashSplit.GetLength(0))
          {
            result = slashSplit[1];

            m_tracer.Trace(String.Format("Will try to retrieve Users group using '{0}'", result));
          }
        }
        catch (Exception e)
        {
          m_tracer.Error("Error retrieving the localized account name for SID: " + builtinAccountSID.ToString(), e);
        }

        return  result;
    }

    /// <summary>
    /// Create a strong password from a string using SHA1.
    /// </summary>
    public static String ComputeStrongPasswordFromUniqueString(string uniqueString)
    {
      string   str  = string.Empty;

      // Trims every leading '{' and trailing '}' and then adds one pair, so "abc", "{abc}" and
      // "{{abc}}" all become "{abc}" and hash the same.
      string guidToUse = "{" + uniqueString.TrimStart(new char[] { '{' }).TrimEnd(new char[] { '}' }) + "}";
      string stringToUse   = guidToUse + "<PASSWORD_SALT>";
      byte[] stringBytes   = Encoding.UTF8.GetBytes(stringToUse);
      SHA1CryptoServiceProvider SHA1   = new SHA1CryptoServiceProvider();

      byte[] hashBytes     = SHA1.ComputeHash(stringBytes);
      // SHA-1 gives 20 bytes, which Base64 encodes as 28 characters ending in one '='.
      string hashString    = Convert.ToBase64String(hashBytes);

      string encodedHashString = hashString;

      StringBuilder odd       = new StringBuilder(encodedHashString.Length / 2);
      StringBuilder even      = new StringBuilder(encodedHashString.Length / 2);

      // Because count starts at 1, characters at 0-based even positions go to odd. "ABCDEF"
      // becomes odd "ACE" and even "BDF", and the result is "BDFACE". For the 28-character hash,
      // the trailing '=' lands at position 13 of the output.
      int count               = 1;
      foreach (char c in encodedHashString)
      {
        if (count++ % 2 == 1)
        {
          odd.Append(c);
        }
        else
        {
          even.Append(c);
        }
      }

      str = even.ToString() + odd.ToString();

      return  str;
    }
    
    public static bool AddUserPermissionsPertainingToLogon(string accountName)
    {
    // Returns true only when the native call returns 0.
    int     result      = AddPermission(accountName);
    bool    isSuccess   = (0 == result);

    return  isSuccess;
  }

    public static bool RemoveUserPermissionsPertainingToLogon(string accountSidString)
    {
    // The string is passed to the native call unchanged, and true means it returned 0.
    int     result      = RemovePermission(accountSidString);
    bool    isSuccess   = (0 == result);

    return  isSuccess;
  }
    }
}
