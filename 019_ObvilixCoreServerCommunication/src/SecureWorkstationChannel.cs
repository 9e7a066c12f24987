/*
 * Runs service calls over a workstation's secure session and recovers from a session the router no
 * longer accepts. When the call throws a communication or cryptographic error, the router at the
 * same address is asked whether the session id is still valid. If it is, or if that check itself
 * fails, the original exception is rethrown. Otherwise the session is renegotiated and the call is
 * repeated once on a plain channel from the same factory. Any error from that repeat propagates
 * unchanged.
 */
using System;
using Obvilix.Server.Common;
using Obvilix.CoreCommon;
using Obvilix.CoreServer.Communication.Enum;
using Obvilix.Server.Common.Logging;
using System.ServiceModel;
using System.Security.Cryptography;

namespace Obvilix.CoreServer.Communication
{
    class SecureWorkstationChannel : WorkstationCommunicationChannel
    {
        #region Constructor
        public SecureWorkstationChannel(WorkstationSession session)
            : base(session)
        {
        }
        #endregion

        public override void Using<TService>(Action<TService> action)
        {
            Session.UseSecureChannel<TService>((factory, address, channel) =>
            {
                try
                {
                    action(channel);
                }
                catch (CommunicationException)
                {
                    // A bare throw rethrows the original exception with its stack trace when the
                    // session is still accepted. Other exception types, including
                    // TimeoutException, are not caught here.
                    if (IsSessionValid(address))
                    {
                        throw;
                    }
                    ReNegotiateSession(factory, address, action);
                }
                catch (CryptographicException)
                {
                    if (IsSessionValid(address))
                    {
                        throw;
                    }
                    ReNegotiateSession(factory, address, action);
                }
            });
        }

        /// <summary>
        /// Same recovery as Using, but the action also receives the address the secure channel was
        /// opened on. The retry passes that same address.
        /// </summary>
        public void UsingWithAddress<TService>(Action<TService, string> action)
        {
            Session.UseSecureChannel<TService>((factory, address, channel) =>
            {
                try
                {
                    action(channel, address);
                }
                catch (CommunicationException)
                {
                    if (IsSessionValid(address))
                    {
                        throw;
                    }
                    ReNegotiateSession<TService>(factory, address, c => action(c, address));
                }
                catch (CryptographicException)
                {
                    if (IsSessionValid(address))
                    {
                        throw;
                    }
                    ReNegotiateSession<TService>(factory, address, c => action(c, address));
                }
            });
        }

        private bool IsSessionValid(string address)
        {
            // Starts true, so an unreachable router or a timed-out check counts as valid, which
            // makes callers rethrow rather than renegotiate.
            bool sessionOk = true;
            NegotiateCommunicationFactory factory = new NegotiateCommunicationFactory(Session.SecureSettings);
            Session.UseChannel<IRouterSecurityContract>(factory, address, (router) =>
            {
                try
                {
                    sessionOk = router.IsValid(Session.SecureSessionId);
                }
                catch (CommunicationException)
                {
                    sessionOk = true;
                }
                catch (TimeoutException)
                {
                    sessionOk = true;
                }
            });
            return sessionOk;
        }

        private void ReNegotiateSession<TService>(CommunicationFactory factory, string address, Action<TService> action)
        {
            Session.NegotiateSession(address);
            // The repeat goes through UseChannel, not UseSecureChannel, so a second failure is not
            // caught by the recovery blocks above.
            Session.UseChannel(factory, address, action);
        }
    }
}
