using System;

namespace Obvilix.Server.Core
{
    /// <summary>
    /// The database event provider of a running host: while the services run, the data store's
    /// notifications and the computed status changes are published through HandleServiceEvent.
    /// </summary>
    partial class WcfServiceHost
    {
        /// <summary>
        /// The status provider exists only once the core has started; a host started before that
        /// (the named pipes during the update manager) runs without the provider.
        /// </summary>
        private void StartEventProvider()
        {
            if (CoreServer.AdvancedWorkstationStatus == null)
            {
                Tracer.Trace(string.Format("{0} services start without database events: the core is not started", Name));
                return;
            }
            try
            {
                m_EventProvider = new DatabaseEventService(CoreServer.CreateDataStoreAccessHelper(true), CoreServer.AdvancedWorkstationStatus);
                m_EventProvider.OnEvent += HandleServiceEvent;
                m_EventProvider.Subscribe();
            }
            catch (Exception ex)
            {
                Tracer.Error(string.Format("Error starting the database events of the {0} services", Name), ex);
                ClearEventProvider();
            }
        }

        private void ClearEventProvider()
        {
            if (m_EventProvider != null)
            {
                m_EventProvider.OnEvent -= HandleServiceEvent;
                m_EventProvider.Dispose();
                m_EventProvider = null;
            }
        }
    }
}
