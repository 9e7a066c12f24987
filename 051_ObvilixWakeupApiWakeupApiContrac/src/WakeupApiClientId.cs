/*
 * Wraps a Guid as a client identifier compared by value: Equals, == and != compare the wrapped
 * Guid, and the hash code comes from that Guid, so equal ids hash alike.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace Obvilix.WakeupApi.WakeupApiContract
{
    [Serializable]
	public sealed class WakeupApiClientId 
	{
		private Guid m_ClientGuid;
		[DataMember()]
        public WakeupApiClientId OpenWolClientId
		{
			get 
			{
                // Returns a new instance holding the same Guid, never this one.
                return new WakeupApiClientId(m_ClientGuid);
			}
			set
			{
			}
		}

		public WakeupApiClientId()
		{
		}

        public WakeupApiClientId (Guid initialVal) 
		{
			m_ClientGuid = initialVal;
		}

        public WakeupApiClientId(string initialValueGuidString)
		{
			// Null or empty input yields Guid.Empty instead of reaching the Guid constructor,
			// which rejects both.
			if (initialValueGuidString == null || initialValueGuidString.Length == 0)
			{
				m_ClientGuid = Guid.Empty;
				return;
			}

			m_ClientGuid = new Guid (initialValueGuidString);
		}

        public WakeupApiClientId(WakeupApiClientId src)
		{
			m_ClientGuid = src.m_ClientGuid;
		}

		public Guid Guid
		{
			get
			{
				return m_ClientGuid;
			}
		}

		public override bool Equals(Object obj)
		{
			WakeupApiClientId other = obj as WakeupApiClientId;
			// The cast to object keeps this null test off the overloaded == operator.
			if ((object)other == null)
				return false;

			return m_ClientGuid.Equals (other.m_ClientGuid);
		}

		public override int GetHashCode()
		{
			// XORs the four 32-bit words at byte offsets 0, 4, 8 and 12 of the 16-byte Guid.
			byte [] bytes = m_ClientGuid.ToByteArray ();
			int primaryInt = BitConverter.ToInt32 (bytes, 0);
			int secondInt = BitConverter.ToInt32 (bytes, 4);
			int thirdInt = BitConverter.ToInt32 (bytes, 8);
			int fourthInt = BitConverter.ToInt32 (bytes, 12);
			
			int hashValue = primaryInt ^ secondInt ^ thirdInt ^ fourthInt;
			return hashValue;
		}

        public override string ToString()
		{
			// The "B" format wraps the hyphenated hex digits in braces.
			return m_ClientGuid.ToString ("B");
		}

        public static WakeupApiClientId Parse(string clientIdString)
		{
            // Unlike the string constructor, null or empty input goes straight to new Guid and
            // throws.
            WakeupApiClientId retval = new WakeupApiClientId(new Guid(clientIdString));			
			return retval;
		}

        public static bool operator ==(WakeupApiClientId openWOLClientId1, WakeupApiClientId openWOLClientId2)
		{
			// Two null references also count as equal here.
			if (object.ReferenceEquals (openWOLClientId1, openWOLClientId2))
				return true;

			if ((object)openWOLClientId1 == null || (object)openWOLClientId2 == null)
				return false;

			return openWOLClientId1.Equals (openWOLClientId2);
		}

        public static bool operator !=(WakeupApiClientId openWOLClientId1, WakeupApiClientId openWOLClientId2)
		{
			return !(openWOLClientId1 == openWOLClientId2);
		}
	}
}
