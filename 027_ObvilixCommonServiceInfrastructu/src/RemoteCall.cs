using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Obvilix.Common.ServiceInfrastructure {
    /// <summary>
    /// One call on a service channel, run by Execute. An exception is given to the Catch
    /// registered for its nearest type (the result is then the handler's value, or OnError's, or
    /// the default); one that no Catch takes goes to TraceException and yields OnError's value. An
    /// exception of a type named by Throws is rethrown after its Catch has run, as is an
    /// exception that nothing handles. The channel is closed and Finally runs in every case.
    /// </summary>
    public class RemoteCall<I, T> : IRemoteCall<T> {
        private readonly List<KeyValuePair<Type, Func<Exception, T>>> m_Catches = new List<KeyValuePair<Type, Func<Exception, T>>>();
        private readonly List<Type> m_Throws = new List<Type>();
        private Func<T> m_OnError;
        private Action m_Finally;
        private Action<Exception> m_TraceException;

        public RemoteCall( IRemoteCallState<I> state, Func<I, T> func ) {
            State = state;
            Func = func;
        }

        protected IRemoteCallState<I> State { get; private set; }
        protected Func<I, T> Func { get; private set; }

        public IRemoteCall<T> OnError( Func<T> func ) {
            m_OnError = func;
            return this;
        }

        public IRemoteCall<T> Finally( Action action ) {
            m_Finally += action;
            return this;
        }

        public IRemoteCall<T> Throws<E>() where E : Exception {
            m_Throws.Add(typeof(E));
            return this;
        }

        public IRemoteCall<T> Catch<E>( Func<E, T> func ) where E : Exception {
            m_Catches.Add(new KeyValuePair<Type, Func<Exception, T>>(typeof(E), ex => func((E)ex)));
            return this;
        }

        public IRemoteCall<T> Catch<E>( Action<E> func ) where E : Exception {
            m_Catches.Add(new KeyValuePair<Type, Func<Exception, T>>(typeof(E), ex => {
                func((E)ex);
                return ErrorValue();
            }));
            return this;
        }

        public IRemoteCall<T> TraceException( Action<Exception> action ) {
            m_TraceException += action;
            return this;
        }

        public T Execute() {
            I channel = default(I);
            bool closeChannel = true;
            try {
                channel = State.GetChannel();
                T result = Func(channel);
                return Complete(result, channel, ref closeChannel);
            } catch (Exception ex) {
                bool caught = false;
                T result = default(T);
                Func<Exception, T> handler = FindCatch(ex);
                if (handler != null) {
                    result = handler(ex);
                    caught = true;
                }
                if (!caught && m_TraceException != null)
                    m_TraceException(ex);
                if (m_Throws.Exists(type => type.IsInstanceOfType(ex)) || (!caught && m_OnError == null))
                    throw;
                return caught ? result : m_OnError();
            } finally {
                if (closeChannel)
                    State.CloseChannel(channel as ICommunicationObject);
                if (m_Finally != null)
                    m_Finally();
            }
        }

        /// <summary>
        /// Hands back the call's result; a subclass may keep the channel open for it.
        /// </summary>
        protected virtual T Complete( T result, I channel, ref bool closeChannel ) {
            return result;
        }

        /// <summary>
        /// The Catch registered for the exception's nearest type, so a caller's Catch of a fault
        /// goes before the default one of all communication errors.
        /// </summary>
        private Func<Exception, T> FindCatch( Exception ex ) {
            Func<Exception, T> found = null;
            int foundDepth = -1;
            foreach (KeyValuePair<Type, Func<Exception, T>> handler in m_Catches) {
                if (!handler.Key.IsInstanceOfType(ex))
                    continue;
                int depth = 0;
                for (Type type = handler.Key; type != null; type = type.BaseType)
                    depth++;
                if (depth > foundDepth) {
                    found = handler.Value;
                    foundDepth = depth;
                }
            }
            return found;
        }

        private T ErrorValue() {
            return m_OnError != null ? m_OnError() : default(T);
        }
    }
}
