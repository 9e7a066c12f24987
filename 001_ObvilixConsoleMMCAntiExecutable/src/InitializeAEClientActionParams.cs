/*
 * Carries the settings for the client-initialize task action: an enterprise license key, a server
 * license key, a timeout period and a policy task GUID, with the action id fixed by the base
 * constructor call. The copy constructor and Clone give a new object whose four fields match the
 * source's, after the base class copies its own part.
 */
using System;
using System.Xml.Serialization;

using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    class InitializeAEClientActionParams : TaskActionParams
    {
        #region Constructors
        /// <summary>
        /// Sets the action to AELoadinConstants.InitializeAEClient; PolicyTaskGuid is not set here
        /// and stays null until it is assigned through its property.
        /// </summary>
        public InitializeAEClientActionParams(string i_strEntLicenseKey, string i_strServerLicenseKey, double i_taskTimeOutPeriod) : base(AELoadinConstants.InitializeAEClient)
        {
            m_strEntLicenseKey = i_strEntLicenseKey;
            m_strServerLicenseKey = i_strServerLicenseKey;
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        } 

        public InitializeAEClientActionParams(InitializeAEClientActionParams src)
            : base(src)
        {
            m_PolicyTaskGuid = src.PolicyTaskGuid;
            m_strEntLicenseKey = src.EntLicenseKey;
            m_strServerLicenseKey = src.ServerLicenseKey;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        /// <summary>
        /// Overrides the base Clone so the copy keeps this subclass type and its extra fields, not
        /// only the base part.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new InitializeAEClientActionParams(this);
        }
        #endregion

        #region Properties
        public string PolicyTaskGuid
        {
            get
            {
                return m_PolicyTaskGuid;
            }
            set
            {
                m_PolicyTaskGuid = value;
            }
        }

        public String EntLicenseKey
        {
            get
            {
                return m_strEntLicenseKey;
            }
            set
            {
                m_strEntLicenseKey = value;
            }
        }

        public String ServerLicenseKey
        {
            get
            {
                return m_strServerLicenseKey;
            }
            set
            {
                m_strServerLicenseKey = value;
            }
        }

        public double TaskTimeOutPeriod
        {
            get
            {
                return m_TaskTimeOutPeriod;
            }
            set
            {
                m_TaskTimeOutPeriod = value;
            }
        }

        #endregion

        #region Private and Protected members

        /// <summary>
        /// Protected, unlike the other three fields, so subclasses can read it directly.
        /// </summary>
        protected string      m_PolicyTaskGuid;
        private string           m_strEntLicenseKey;
        private string           m_strServerLicenseKey;
        private double           m_TaskTimeOutPeriod;

        #endregion
    }

}
