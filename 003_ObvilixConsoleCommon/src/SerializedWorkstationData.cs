/*
 * Plain holder for a workstation's name, text and network address. Any field that the chosen
 * constructor does not set stays null.
 */
using System;

namespace Obvilix.Console.Common
{
	/// <summary>
	/// This class holds information about a workstation
	/// </summary>
    [Serializable]
	public class SerializedWorkstationData
	{
        public SerializedWorkstationData(String sName, String sText, String sNetworkAddress)
		{
			m_sName = sName;
			m_sText = sText;
            m_sNetworkAddress = sNetworkAddress;
        }

        public SerializedWorkstationData(String sName, String sText)
		{
			m_sName = sName;
			m_sText = sText;
        }

        public SerializedWorkstationData(String sName)
		{
			m_sName = sName;
		}
		public String m_sName;
		public String m_sText;
        public String m_sNetworkAddress; 
        }
}
