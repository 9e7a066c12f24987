/*
 * Contracts for fluent remote calls: IRemoteCallState supplies a service's name, factory, tracer
 * and channel open and close. IRemoteCall<T> chains error, catch, trace and finally handlers, each
 * returning the call, before Execute yields a T.
 */
using System;
using System.ServiceModel;
using Obvilix.Console.Common;

namespace Obvilix.Common.ServiceInfrastructure {
    public interface IRemoteCallState<I> {
        string ServiceName { get; }
        WcfObjectFactory ServiceFactory { get; }
        Tracing Tracer { get; }
        I GetChannel();
        void CloseChannel( ICommunicationObject co );
    }

    public interface IRemoteCall<T> {
        IRemoteCall<T> OnError( Func<T> func );
        IRemoteCall<T> Finally( Action action );
        IRemoteCall<T> Throws<E>() where E : Exception;
        IRemoteCall<T> Catch<E>( Func<E, T> func ) where E : Exception;
        IRemoteCall<T> Catch<E>( Action<E> func ) where  E : Exception;
        IRemoteCall<T> TraceException( Action<Exception> action );
        T Execute();
    }
}
