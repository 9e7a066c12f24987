/*
 * Base for workstation channels that leaves each service call to subclasses and supplies the watch
 * operations. Watch is the blocking form: it starts a WorkstationInvokeAsyncResult through
 * BeginWatch with no callback and takes its result through EndWatch. When no parameters are given,
 * it uses DefaultParameters built from configuration.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.Common;
using Obvilix.Server.Common;
using Obvilix.CoreWorkstation;
using Obvilix.CoreServer.Communication.Enum;
using Obvilix.CoreCommon;
using Obvilix.Server.Common.Logging;
using System.ServiceModel;
using System.Security.Cryptography;

namespace Obvilix.CoreServer.Communication
{
    abstract class WorkstationCommunicationChannel : IWorkstationChannel
    {
        public abstract void Using<TService>(Action<TService> action);
        protected WorkstationSession Session { get; private set; }

        #region Initialize
        public WorkstationCommunicationChannel(WorkstationSession session)
        {
            Session = session;
        }
        #endregion

        public IAsyncResult BeginWatch(UniqueId id, WatchParameters parameters, AsyncCallback callback, object state)
        {
            // The as-cast yields null for a null id, so the null check below still reports it
            // first. A non-null id of another UniqueId type is rejected with both type names in
            // the message.
            AsyncToken asyncToken = id as AsyncToken;
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            if (asyncToken == null)
            {
                // Check if UniqueId is a AsyncToken that we can understand
                string errorMessage = string.Format(
                    "Invalid UniqueId, expected type {0}, actually got {1}",
                    typeof(AsyncToken),
                    id.GetType());

                throw new ArgumentException(errorMessage);
            }

            IAsyncResult ar = new WorkstationInvokeAsyncResult(this, asyncToken, parameters, callback, state);
            return ar;

        }

        public object EndWatch(IAsyncResult async)
        {
            if (async == null)
            {
                throw new ArgumentNullException("async");
            }

            // Only WorkstationInvokeAsyncResult objects, the type BeginWatch returns, are
            // accepted, because GetResult exists only on that type.
            WorkstationInvokeAsyncResult workstationAR = async as WorkstationInvokeAsyncResult;
            if (workstationAR == null)
            {
                throw new ArgumentException("Invalid async result object " + async.GetType());
            }

            object result = workstationAR.GetResult();
            return result;

        }
        public object Watch(UniqueId id)
        {
            WatchParameters parameters = CreateWatchParameters();
            return Watch(id, parameters);
        }

        public object Watch(UniqueId id, WatchParameters parameters)
        {
            // No callback or state is needed because EndWatch is called straight away on the same
            // result.
            IAsyncResult asyncResult = BeginWatch(id, parameters, null, null);
            object result = EndWatch(asyncResult);
            return result;
        }

        public WatchParameters CreateWatchParameters()
        {
            // A new instance is made on each call because DefaultParameters keeps its own
            // consecutive-error count.
            DefaultParameters parameters = new DefaultParameters();
            return parameters;
        }
    }
}
