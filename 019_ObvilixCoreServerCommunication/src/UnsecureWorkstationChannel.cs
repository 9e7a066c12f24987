/*
 * Opens an unsecured channel for each call: settings are refreshed from the session, a new factory
 * is built from them, and the action runs on the channel while the address passed back is ignored.
 */
using System;
using System.ServiceModel;
using Obvilix.CoreCommon;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;

namespace Obvilix.CoreServer.Communication
{
    class UnsecureWorkstationChannel : WorkstationCommunicationChannel
    {
        #region Constructor
        public UnsecureWorkstationChannel(WorkstationSession session)
            : base(session)
        {
        }
        #endregion

        public override void Using<TService>(Action<TService> action)
        {
            Session.RetrieveCommunicationSettings();
            UnsecureCommunicationFactory cf = new UnsecureCommunicationFactory(Session.UnsecureSettings);
            Session.UseChannel<TService>(cf, (address, channel) =>
            {
                action(channel);
            });
        }
    }
}
