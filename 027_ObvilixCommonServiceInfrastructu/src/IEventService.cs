/*
 * WCF contract for reading server events: GetTip, a List<int> from the async GetRecentEvents pair,
 * and one ServerEventInfo by id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    [ServiceContract( Namespace = "Obvilix.Services.Events", Name = "Contract" )]
    public interface IEventService {
        [OperationContract( IsOneWay = false )]
        int GetTip();

        /// <summary>
        /// AsyncPattern makes the Begin/End pair a single GetRecentEvents operation on the wire, so
        /// EndGetRecentEvents needs no attribute of its own.
        /// </summary>
        [OperationContract(AsyncPattern = true)] 
        IAsyncResult BeginGetRecentEvents(int start, int max, AsyncCallback callback, object state);
        List<int> EndGetRecentEvents( IAsyncResult ar );

        [OperationContract( IsOneWay = false )]
        ServerEventInfo Get(int id);
    }
}
