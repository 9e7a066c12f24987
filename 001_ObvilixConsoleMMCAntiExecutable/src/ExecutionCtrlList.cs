using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Serializable so both lists are saved with the object; every stored ConfigECLItem must be
    /// serializable too.
    /// </summary>
    [Serializable]
    public class ExecutionCtrlList
    {
        private System.Collections.Generic.List<ConfigECLItem> m_ECLItems;
        private System.Collections.Generic.List<ConfigECLItem> m_ECLDLLItems;

        /// <summary>
        /// Both lists start empty, not null, until a setter replaces them.
        /// </summary>
        internal ExecutionCtrlList()
        {
            m_ECLItems = new System.Collections.Generic.List<ConfigECLItem>();
            m_ECLDLLItems = new System.Collections.Generic.List<ConfigECLItem>();
        }

        public System.Collections.Generic.List<ConfigECLItem> ECLItems
        {
            get { return m_ECLItems; }
            // Stores the given reference itself, null included; the ECLDLLItems setter works the
            // same way.
            set { m_ECLItems = value; }
        }

        public System.Collections.Generic.List<ConfigECLItem> ECLDLLItems
        {
            get { return m_ECLDLLItems; }
            set { m_ECLDLLItems = value; }
        }
    }
}
