/*
 * Flags choosing which destination addresses a wake-on-LAN send tries, and serializable settings
 * carrying them with resend count and ports.
 */
namespace Obvilix.Core
{
    [System.Flags]
    public enum EWolTechnique
    {
        None = 0,
        Basic_0 = 0x0002,
        Basic_255 = 0x0004,
        SendToTargetIP = 0x0008,
        SendToIPs = 0x0010,
        UseLocalNetmask = 0x0020,
        UseTargetNetmask = 0x0040,
        // Every technique above (ConsoleConstants.DefaultWolTechniquesToUse).
        All = Basic_0 | Basic_255 | SendToTargetIP | SendToIPs | UseLocalNetmask | UseTargetNetmask
    }

    [System.Serializable]
    public struct SWolConfig
    {
        public EWolTechnique m_WolTechniquesToUse;
        public int m_WolResends;
        public int[] m_WolPorts;
        /// <summary>
        /// Final IPv4 octets that SendToIPs substitutes into each target address.
        /// </summary>
        public int[] m_WolIps;
    }
}
