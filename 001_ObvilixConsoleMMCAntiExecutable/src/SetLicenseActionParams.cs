/*
 * Carries the parameters for a task action that sets licenses: an action id, an enterprise and a
 * server license key string, and a timeout value. The copy constructor backs Clone, so each clone
 * has its own field values and changing them does not alter the source.
 */
namespace Obvilix.Console.MMC.AntiExecutable
{
    using Obvilix.Console.SDK;
    using System;

    [Serializable]
    internal class SetLicenseActionParams : TaskActionParams
    {
        /// <summary>
        /// This field is filled from the constructor argument, and the copy reads it from
        /// src.ActionId rather than from this field.
        /// </summary>
        private ActionId m_actionId;
        private string m_strEntLicenseKey;
        private string m_strServerLicenseKey;
        private double m_TaskTimeOutPeriod;
        // Methods
        public SetLicenseActionParams(ActionId action, string i_strEntLicenseKey, string i_strServerLicenseKey, double i_taskTimeOutPeriod):base(action)
        {
            this.m_actionId = action;
            this.m_strEntLicenseKey = i_strEntLicenseKey;
            this.m_strServerLicenseKey = i_strServerLicenseKey;
            this.m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        /// <summary>
        /// base(src) copies the inherited state first; this constructor then copies the keys
        /// through the source's properties and the timeout through its field.
        /// </summary>
        public SetLicenseActionParams(SetLicenseActionParams src) : base(src)
        {
            this.m_actionId = src.ActionId;
            this.m_strEntLicenseKey = src.EntLicenseKey;
            this.m_strServerLicenseKey = src.ServerLicenseKey;
            this.m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        /// <summary>
        /// Strings are immutable, so copying the key references is enough for the clone to be
        /// independent of the original.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new SetLicenseActionParams(this);
        }

        // Properties
        public string EntLicenseKey
        {
            get
            {
                return this.m_strEntLicenseKey;
            }
            set
            {
                this.m_strEntLicenseKey = value;
            }
        }

        public string ServerLicenseKey
        {
            get
            {
                return this.m_strServerLicenseKey;
            }
            set
            {
                this.m_strServerLicenseKey = value;
            }
        }

        public double TaskTimeOutPeriod
        {
            get
            {
                return this.m_TaskTimeOutPeriod;
            }
            set
            {
                this.m_TaskTimeOutPeriod = value;
            }
        }
    }

}
