using System;
using System.Runtime.Serialization;

namespace Obvilix.Common.Server.Security
{
    [Serializable]
    public class InvalidSessionException : Exception
    {
        public InvalidSessionException()
        {}

        public InvalidSessionException(string message)
            : base(message)
        {}

        public InvalidSessionException(string message, Exception innerException)
            : base(message, innerException)
        {}

        public InvalidSessionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {}
    }

    public class SessionState
    {
        //If private key/public key sizes ever change, this change will fail and will check for public private key pairs on init.
        //If these sizes do change, there will be some code that has to change to deal with strings of different sizes.
        //This version number is here, by default, because eventually it might change.
        public const int SESSIONSTATE_VERSION_NUMBER=101;
   
        //Same as above, except for Core 3.0
        public const int SESSIONSTATE_VERSION_NUMBER_CORE_30=100;

        private int m_sessionStateVersion;
        private UInt32 m_sessionId;
        private UInt32 m_keySizeBytes;
        private byte[] m_SessionKey;

        //This is taken verbatim from the struct used by the C code. 
        //This must match: Fix if in error.
        private DateTime m_sessionStartTime; //AKA sessionSetUpDate, but time_t in the C code
        private TimeSpan m_sessionLifeTime; //AKA lifetime or maxtime but time_t in the C code
        private int m_remainingUses;
        private DateTime m_lastCallerTime; //AKA CLockValue here, but lastCallerTime in the C code.

        public int VersionNumber
        {
            get
            {
                return m_sessionStateVersion;
            }
            set
            {
                m_sessionStateVersion = value;
            }
        }

        public UInt32 SessionId
        {
            get { return m_sessionId; }
            set { m_sessionId = value; }
        }

        // We use a 3DES key, which will be 24 bytes long. We can use any size that the key supports though.
        // Use SessionKey.KeySizeInBytes to find out the size of the key.
        public SymmetricKey SessionKey
        {
            get { return GetSymmetricKey(); }
            set
            {
                m_SessionKey = value.KeyBytes;
                m_keySizeBytes = value.KeySizeInBytes;
            }
        }

        public DateTime SessionStartTime
        {
            get { return m_sessionStartTime; }
            set { m_sessionStartTime = value; }
        }

        public TimeSpan SessionLifeTime
        {
            get { return m_sessionLifeTime; }
            set { m_sessionLifeTime = value; }
        }
        public int RemainingUses
        {
            get { return m_remainingUses; }
            set { m_remainingUses = value; }
        }

        public DateTime LastCallerTime
        {
            get { return m_lastCallerTime; }
            set { m_lastCallerTime = value; }
        }
        public SessionState()
        {
            m_sessionStateVersion = SESSIONSTATE_VERSION_NUMBER;
            m_sessionId = 0;
            m_keySizeBytes = 0;
            m_SessionKey = null;
            m_sessionStartTime = new DateTime(0).ToUniversalTime();
            m_sessionLifeTime = new TimeSpan(0);
            m_remainingUses = -1;
            m_lastCallerTime = new DateTime(0).ToUniversalTime();
        }

        public SessionState(SessionState sessionStateToClone)
        {
            m_sessionStateVersion = sessionStateToClone.m_sessionStateVersion;
            m_sessionId = sessionStateToClone.m_sessionId;
            m_keySizeBytes = sessionStateToClone.m_keySizeBytes;

            //We want a deep copy
            m_SessionKey = new byte[sessionStateToClone.m_keySizeBytes];
            for (int i = 0; i < sessionStateToClone.m_keySizeBytes; i++)
            {
                m_SessionKey[i] = sessionStateToClone.m_SessionKey[i];
            }

            m_sessionStartTime = sessionStateToClone.m_sessionStartTime;
            m_sessionLifeTime = sessionStateToClone.m_sessionLifeTime;
            m_remainingUses = sessionStateToClone.m_remainingUses;
            m_lastCallerTime = sessionStateToClone.m_lastCallerTime;
        }

        protected SymmetricKey GetSymmetricKey()
        {
            if (m_SessionKey == null)
                return null;

            if (m_keySizeBytes == 0)
                return null;

            // We could just return m_SessionKey, but the ctor makes a copy
            SymmetricKey key = new SymmetricKey(m_SessionKey);
            return key;
        }
    }
}
