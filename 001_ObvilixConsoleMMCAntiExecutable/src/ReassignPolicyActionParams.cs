/*
 * Carries the settings for a policy reassignment task action: a policy name, a policy task GUID
 * string, a task timeout and an alert icon flag. The constructor sets only the timeout and the
 * flag, so the name and GUID stay null until they are assigned through their properties. Clone
 * goes through the copy constructor, so the base class copies its own state from src and this
 * class copies its four fields.
 */
namespace Obvilix.Console.MMC.AntiExecutable {
    using System;
    using Obvilix.Console.SDK;
    using Obvilix.Console.SDK.CoreLib;

    /// <summary>
    /// Serializable, so the private fields also travel with the object when a formatter that
    /// honours this attribute serializes it.
    /// </summary>
    [Serializable]
    class ReassignPolicyActionParams : TaskActionParams {
        protected string m_PolicyName;
        protected string m_PolicyTaskGuid;
        private double m_TaskTimeOutPeriod;
        private bool _CustomAlertIconModified;
        public ReassignPolicyActionParams(ActionId actionId, double i_taskTimeOutPeriod, bool i_bAlertIconModified)
            : base(actionId) {
                m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
                _CustomAlertIconModified = i_bAlertIconModified;
        }
         // deep copy constructor
        public ReassignPolicyActionParams (ReassignPolicyActionParams src) : base(src) {
            // Strings are immutable, so sharing these references has the same effect as copying
            // them.
            m_PolicyName = src.PolicyName;
            m_PolicyTaskGuid = src.PolicyTaskGuid;
            _CustomAlertIconModified = src._CustomAlertIconModified;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }
        //creates deep copy
        public override TaskActionParams Clone() {
            return new ReassignPolicyActionParams (this);
        }
        public string PolicyName {
            set { 
                m_PolicyName = value; 
            }
            get {
                return m_PolicyName;
            }
        }
        public string PolicyTaskGuid {
            set {
                m_PolicyTaskGuid = value;
            }
            get {
                return m_PolicyTaskGuid;
            }
        }
        public double TaskTimeOutPeriod {
            set {
                m_TaskTimeOutPeriod = value;
            }
            get {
                return m_TaskTimeOutPeriod;
            }
        }
        /// <summary>
        /// Reads and writes the same field that the constructor's i_bAlertIconModified argument
        /// sets.
        /// </summary>
        public bool AlertIconModified{
            set{
                _CustomAlertIconModified = value;
            }
            get{
                return _CustomAlertIconModified;
            }
        }
	}
}
