using System;

namespace Obvilix.Common.Server.Security
{
    // Holds data about each session state
    struct SessionStateData
    {
        public bool bSessionDataIsInitialized;
        public System.Guid hHandleOfSession;
        public bool bTimeExpired;
        public SessionState sessionState;
    }
} // namespace Obvilix.Common.Server.Security
