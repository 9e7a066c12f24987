/*
 * Extends a product event with its log id, source workstation and server-side log time, all set
 * once in the constructor.
 */
using System;
using System.Xml;

using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    public class WorkstationProductEvent : ProductEvent
    {
        /// <summary>
        /// The extra data reaches the base as its InnerXml string, so a null xmlExtraData throws
        /// before this body runs.
        /// </summary>
        public WorkstationProductEvent(
            long logEventId,
            WorkstationId workstation,
            ProductEventId productEventId,
            DateTime wksLogTime,
            DateTime serverLogTime,
            XmlDocument xmlExtraData)
            : base(productEventId, wksLogTime, xmlExtraData.InnerXml)
        {
            LogEventId = logEventId;
            Workstation = workstation;
            ServerLogTime = serverLogTime;
        }

        public long LogEventId { get; private set; } 
        public WorkstationId Workstation { get; private set; }
        public DateTime ServerLogTime { get; private set; }
    }
}
