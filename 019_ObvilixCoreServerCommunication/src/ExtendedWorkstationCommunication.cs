/*
 * Supplies watch parameters for polling a workstation. DefaultParameters takes its period, expiry
 * and error limit from the server configuration and decides which exceptions a watch may absorb.
 * BackoffParameters doubles its period after every wait and ignores errors until the period has
 * grown past a threshold.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.CoreWorkstation;
using System.ServiceModel;
using Obvilix.CoreCommon;
using Obvilix.Server.Common;
using Obvilix.CoreCommon.Logging;
using Obvilix.Server.Common.Logging;
using System.Security.Cryptography;
using Obvilix.Core;
using Obvilix.Core.Crypto;
using Obvilix.Core.WorkstationCommunication;
using System.ServiceModel.Configuration;

namespace Obvilix.CoreServer.Communication
{
    class DefaultParameters : WatchParameters
    {
        /// <summary>
        /// Counts consecutive communication or timeout failures; only the endpoint-not-found branch
        /// below resets it.
        /// </summary>
        private int m_ConsecutiveErrors;

        public DefaultParameters()
        {
            RefreshPeriod = ServerConfig.Instance.WorkstationCommunication.AsyncUpdatePeriod;
            Expiry = ServerConfig.Instance.WorkstationCommunication.DefaultAsyncCallExpiry;
            m_ConsecutiveErrors = 0;
            MaxConsecutiveHandledErrors = ServerConfig.Instance.WorkstationCommunication.DefaultConsecutiveHandledErrors;
        }

        public override void HandleError(Exception ex)
        {
            // EndpointNotFoundException derives from CommunicationException, so it must be tested
            // first; an unreachable endpoint is swallowed and clears the count instead of adding
            // to it.
            if (ex is EndpointNotFoundException)
            {
                m_ConsecutiveErrors = 0;
                return;
            }

            if (ex is CommunicationException || ex is TimeoutException)
            {
                m_ConsecutiveErrors++;
                // With a limit of 3, the first three failures are absorbed and the fourth is
                // rethrown.
                if (m_ConsecutiveErrors > MaxConsecutiveHandledErrors)
                {
                    throw ex;
                }
            }
            else //we do not handle other types of errors
            {
                throw ex;
            }
        }
    }

    class BackoffParameters : DefaultParameters
    {
        public TimeSpan MaxWait { get; set; }
        public TimeSpan HandleErrorTime { get; set; }

        public BackoffParameters(TimeSpan initialWait)
        {
            // The base constructor has already loaded expiry and error limit from configuration;
            // only the period is replaced here.
            RefreshPeriod = initialWait;
            MaxWait = TimeSpan.FromMinutes(2);
            HandleErrorTime = TimeSpan.FromSeconds(30);
        }

        public override void HandleError(Exception ex)
        {
            // Errors are ignored while the period is at or below HandleErrorTime: starting from 5
            // s, errors seen at 5, 10 or 20 s are dropped, and from 40 s they reach the base
            // count.
            if (RefreshPeriod > HandleErrorTime)
            {
                base.HandleError(ex);
            }
        }

        public override void Wait()
        {
            base.Wait();
            // Doubled after each wait and capped at MaxWait: 80 s becomes 160 s, which is cut to
            // 120 s.
            RefreshPeriod = new TimeSpan(RefreshPeriod.Ticks * 2);
            if (RefreshPeriod > MaxWait)
            {
                RefreshPeriod = MaxWait;
            }
        }
    }
}
