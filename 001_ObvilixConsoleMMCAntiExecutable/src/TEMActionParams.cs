/*
 * Serializable task parameters carrying a duration and a timeout, with the action id, and so
 * whether it enables or disables, chosen by the caller.
 */
using System;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    class TEMActionParams : TaskActionParams
    {
        private Tracing m_tracer = null;
        private double m_TaskTimeOutPeriod;
        private int m_iTEMDuration;

        /// <summary>
        /// Copy constructor used by Clone; a field added to this class must be copied here too or
        /// clones lose it.
        /// </summary>
        public TEMActionParams(TEMActionParams src)
            : base(src)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "EnableTEMActionParams");
            this.m_iTEMDuration = src.TEMDuration;
            m_TaskTimeOutPeriod = src.m_TaskTimeOutPeriod;
        }

        /// <summary>
        /// The enableOrDisable action id is passed to the base class and decides which action these
        /// parameters belong to.
        /// </summary>
        public TEMActionParams(int i_iTEMDuration, ActionId enableOrDisable, double i_taskTimeOutPeriod)
            : base(enableOrDisable)
        {
            m_tracer = new Tracing("AntiExecutableLoadin", "EnableTEMActionParams");
            this.m_iTEMDuration = i_iTEMDuration;
            m_TaskTimeOutPeriod = i_taskTimeOutPeriod;
        }

        /// <summary>
        /// Goes through the copy constructor, so the clone gets the same duration and timeout.
        /// </summary>
        public override TaskActionParams Clone()
        {
            return new TEMActionParams(this);
        }

        public int TEMDuration
        {
            get { return m_iTEMDuration; }
            set { m_iTEMDuration = value; }
        }

        public double TaskTimeOutPeriod
        {
            get { return m_TaskTimeOutPeriod; }
            set { m_TaskTimeOutPeriod = value; }
        }
    }           
}
