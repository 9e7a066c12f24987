using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// This is the entity class used in Add Workstation & Get user credentials
    /// to get user credentials & pass to Add Workstation to add Workstation.
    /// </summary>
    [Serializable]
    public class WksConnectionInfo
    {
        #region Member Variable

        /// <summary>
        /// Serializable holder for the credentials chosen when adding a workstation; every field
        /// may be null or false until set.
        /// </summary>
        private bool    m_IsLocalAcc;
        private string  m_strDomainName;
        private string  m_strUserName;

        #endregion Member Variable

        #region Property

        /// <summary>
        /// Set Local Account flag.
        /// </summary>
        /// <returns> Local Account Flag </returns>
        public bool IsLocalAccount
        {
            get { return this.m_IsLocalAcc; }
            set { this.m_IsLocalAcc = value; }
        }

        /// <summary>
        /// Get & Set the Domain in case of domain account.
        /// If the client is not a domain client get Computer
        /// or Workgroup.
        /// </summary>
        /// <returns> Domain / Computer name / Workgroup </returns>
        public string DomainName
        {
            // For a local account this holds the computer or workgroup name, not a domain.
            get { return this.m_strDomainName; }
            set { this.m_strDomainName = value; }
        }


        /// <summary>
        /// Get & Set the workstation user name.
        /// </summary>
        /// <returns> Workstation User Name </returns>
        public string WksUserName
        {
            get { return this.m_strUserName; }
            set { this.m_strUserName = value; }
        }

        #endregion Property
    }
}
