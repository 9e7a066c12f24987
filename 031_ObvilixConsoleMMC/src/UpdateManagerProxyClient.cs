/*
 * Calls the remote UpdateManager.svc service to list pending product installs, start one and poll
 * its status, tracing each step. The queries fall back to an empty list or
 * InstallationStatus.Unknown on error. Argument and invalid-operation faults from an install
 * request are rethrown as the matching local exception types.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Obvilix.Common.Services;
using Obvilix.Common.ServiceInfrastructure;

namespace Obvilix.Console.MMC
{
    /// <summary>
    /// This class is thread-safe.
    /// </summary>
    public class UpdateManagerProxyClient : WcfClient<IUpdateManagerContract>
    {
        public UpdateManagerProxyClient (WcfObjectFactory serviceFactory) :
            base (serviceFactory, "UpdateManager.svc")
        {
        }

        public List<UpdateManagerProduct> GetProducts()
        {
            return RemoteCall <List<UpdateManagerProduct>> (service => {
                Tracer.Trace ("Getting all pending product installs");
                List<UpdateManagerProduct> results = service.GetProducts ();
                Tracer.Trace (string.Format ("Got {0} pending product install", results.Count));
                return results;
            }).OnError (() => {
                // A new empty list is returned on failure, so callers can iterate without a null
                // check.
                return new List<UpdateManagerProduct> ();
            }).Execute ();
        }

        public void InstallProduct (UpdateManagerProduct product)
        {
            RemoteCall (service => {

                Tracer.Trace (string.Format ("Launching product install: {0}", product.Name));
                service.InstallProduct (product);

            }).Catch <FaultException<ArgumentException>>(ex => {
                // Only the fault's Message is carried over; the server-side detail is not passed
                // into the new exception.
                throw new ArgumentException (ex.Message);
            }).Catch <FaultException<InvalidOperationException>>(ex => {
                throw new InvalidOperationException (ex.Message);
            }).Execute();
        }

        public InstallationStatus GetInstallStatus (UpdateManagerProduct product)
        {
            return RemoteCall <InstallationStatus> (service => {
                Tracer.Trace (string.Format ("GetInstallStatus for {0}", product.Name));

                InstallationStatus status = service.GetInstallStatus (product);

                // The placeholders are swapped, so {0} is the product name and {1} the status.
                Tracer.Trace (string.Format ("Got Install status {1} for {0}", product.Name, status));

                return status;
            }).OnError (() => {
                return InstallationStatus.Unknown;
            }).Catch <FaultException<ArgumentException>>(ex => {
                throw new ArgumentException (ex.Message);
            }).Execute ();
        }

        /// <summary>
        /// The override has an empty body, so a server error reported to this hook triggers no
        /// further action in this client.
        /// </summary>
        protected override void OnServerError (Exception exception)
        {
        }
    }
}
