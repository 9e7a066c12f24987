/*
 * Abstract base for clients that call a SOAP service over plain HTTP through WCF. The constructor
 * validates the endpoint parts and builds the service URI and a BasicHttpBinding. The channel
 * factory and the typed channel are then created lazily on first use of SoapChannelFactory and
 * SoapMethods, and the channel's Opened and Closed events keep ChannelOpened current. Subclasses
 * implement the Execute methods on top of SoapMethods and can hook into disposal through Disposing
 * and GCDisposing. Dispose closes the channel and then the factory; the finalizer path aborts the
 * channel instead and leaves the factory alone.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.CompilerServices;
using Obvilix.Console.Common;
using Obvilix.Common.Server.Security;

namespace Obvilix.Server.SoapComm
{
    public abstract class SoapHttpClient<I_ChannelType> : IDisposable
    {
        #region Private Variables

        /// <summary>
        /// Holds a reference to the soap services this client connects to. 
        /// </summary>
        private I_ChannelType m_SoapMethods = default(I_ChannelType);
        /// <summary>
        /// Taken only by CloseContract, so two threads cannot close the same channel at once.
        /// </summary>
        private object m_ClientObjectLock;
        /// <summary>
        /// Null until SoapChannelFactory is first read; closed during explicit disposal.
        /// </summary>
        private ChannelFactory<I_ChannelType> m_soapClientChannelFactory;
        private BasicHttpBinding m_binding;
        private string m_uriSoapServiceReceiver;
        private Tracing m_Tracer;
        private string m_ClientObjectName;
        /// <summary>
        /// Written only by the channel's Opened and Closed handlers, so it stays false until a
        /// channel exists and has opened.
        /// </summary>
        private bool m_isOpened = false;

        #endregion

        #region Public Variables

        /// <summary>
        /// Reflects the last Opened or Closed event seen, not a live query of the channel state.
        /// </summary>
        public bool ChannelOpened
        {
            get { return m_isOpened; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Makes Dispose(bool) run its cleanup at most once, whether reached from Dispose or the
        /// finalizer.
        /// </summary>
        private bool Disposed { get; set; }
        /// <summary>
        /// Provides an instantiated channel factory of SoapChannelType. The
        /// factory is created on first use and cached afterwards.
        /// </summary>
        protected ChannelFactory<I_ChannelType> SoapChannelFactory
        {
            get
            {
                if (this.m_soapClientChannelFactory == null)
                {
                    // Goes through the virtual CreateChannelFactory, so a subclass override
                    // decides how the factory is built; the cached factory then serves every later
                    // channel.
                    this.m_soapClientChannelFactory = this.CreateChannelFactory();
                }
                return this.m_soapClientChannelFactory;
            }
        }

        /// <summary>
        /// Provides a handle to the Soap Channel class associated with this Soap
        /// client. 
        /// </summary>
        protected I_ChannelType SoapMethods
        {
            get
            {
                // A null channel means none has been created yet or disposal cleared the field.
                if (this.m_SoapMethods == null)
                {
                    // Subscribing right after creation makes every new channel update m_isOpened;
                    // the casts rely on WCF channels implementing ICommunicationObject.
                    m_SoapMethods = this.SoapChannelFactory.CreateChannel();
                    ((ICommunicationObject)m_SoapMethods).Opened += new EventHandler(SoapHttpClient_Opened);
                    ((ICommunicationObject)m_SoapMethods).Closed += new EventHandler(SoapHttpClient_Closed);

                    m_Tracer.Trace("SoapHttpClient.Ctor():Subscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");
                }
                return this.m_SoapMethods;
            }
        }
        protected Tracing Tracer
        {
            get
            {
                return m_Tracer;
            }
        }
        /// <summary>
        /// The http address of the soap service receiver.
        /// </summary>
        protected string UriSoapServiceReceiver
        {
            get { return this.m_uriSoapServiceReceiver; }
        }
        protected System.ServiceModel.BasicHttpBinding Binding
        {
            get 
            {
                return m_binding;
            }
        }

        #endregion

        #region Constructors

        public SoapHttpClient(string address, int port, string soapObject, Tracing parentTracer)
        {
            Disposed = false;
            m_ClientObjectLock = new object();
            // Combines the runtime type and the contract type in angle brackets; this name labels
            // every trace message of the instance.
            m_ClientObjectName = this.GetType().ToString() + "<" + typeof(I_ChannelType).ToString() + ">";
            // Must be set before the next line, because the Tracer property just returns this
            // field.
            m_Tracer = parentTracer;
            string logMessage = "SoapHttpClient -- Constructing: " + m_ClientObjectName;
            Tracer.Trace(logMessage);
            // Ports 0 and 65535 are accepted; only values outside that range are rejected.
            if (port < 0 || port > 65535)
              throw new ArgumentOutOfRangeException("Port number must be between 0 and 65535 inclusive. ");
            if (address == null)
                throw new ArgumentNullException("Address cannot be null.");
            // Rejects whitespace-only addresses as well as empty ones; soapObject is only checked
            // for null, so an empty value gives a URI ending in a slash.
            if (address.Trim().Equals(string.Empty))
                throw new ArgumentException("Address cannot be empty.");
            if (soapObject == null)
                throw new ArgumentNullException("soapObject cannot be null.");

            m_binding = new BasicHttpBinding();

            m_uriSoapServiceReceiver = string.Format("http://{0}:{1}/{2}", address, port, soapObject);
        }

        void SoapHttpClient_Closed(object sender, EventArgs e)
        {
            m_Tracer.Trace("SoapHttpClient.SoapHttpClient_Closed() event handler: SoapHttpClient channel closed");
            m_isOpened = false;
        }

        void SoapHttpClient_Opened(object sender, EventArgs e)
        {
            m_Tracer.Trace("SoapHttpClient.SoapHttpClient_Opened() event handler: SoapHttpClient channel opened");
            m_isOpened = true;
        }

        [Obsolete("This method is dangerous, as it exposes all secure functions in unencrypted format. This has been replaced with ExecuteUnencryptedSoapFunction, which exposes a limited subset of features. ")]
        protected abstract EmbeddedSoapMethodResponse ExecuteSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription);

        /// <summary>
        /// Subclasses supply the actual calls; the encrypted variant also receives the caller's
        /// SessionState.
        /// </summary>
        protected abstract UnencryptedSoapMethodResponse ExecuteUnencryptedSoapFunction(UnencryptedSoapMethod unencryptedSoapMethodFunctionDescription);

        protected abstract EmbeddedSoapMethodResponse ExecuteEncryptedSoapFunction(EmbeddedSoapMethod embeddedSoapMethodFunctionDescription, SessionState sessionState);

        protected virtual ChannelFactory<I_ChannelType> CreateChannelFactory()
        {
            // Uses the binding and URI fixed by the constructor; overriding this is the way to
            // change either before the first channel is made.
            ChannelFactory<I_ChannelType> retVal = new ChannelFactory<I_ChannelType>(this.Binding, this.UriSoapServiceReceiver);
            return retVal;
        }
        #endregion

        #region Dispose

        ~SoapHttpClient()
        {
            // Passes false so Dispose(bool) takes the abort-only path.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
        private void Dispose(bool isExplicitlyDisposing)
        {
            if (this.Disposed)
            {
                return;
            }

            this.Tracer.Trace("Disposing: " + m_ClientObjectName);
            this.Disposed = true;
            if (isExplicitlyDisposing)
            {
                // The subclass hook runs first, while the channel and factory are still usable.
                this.Disposing();
                // The channel is closed before the factory that created it.
                this.CloseContract();
                ((ICommunicationObject)SoapMethods).Opened -= new EventHandler(SoapHttpClient_Opened);
                ((ICommunicationObject)SoapMethods).Closed -= new EventHandler(SoapHttpClient_Closed);
                m_Tracer.Trace("SoapHttpClient.Dispose():Explicit: Unsubscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");

                // The removals above use new delegates, which compare equal to the subscribed ones
                // because they wrap the same method on the same instance; clearing the field lets
                // a later SoapMethods read create a fresh channel.
                m_SoapMethods = default(I_ChannelType);
                this.Tracer.Trace(m_ClientObjectName + ": Closing object factory");
                // Going through CloseCommunicationObject means a faulted or failing factory is
                // aborted rather than throwing out of Dispose.
                this.CloseCommunicationObject(this.SoapChannelFactory);
            }
            else
            {
                // Subclass hook for the finalizer path; it runs before the channel is aborted.
                this.GCDisposing();
                // Clean up the abandoned proxy / channel
                try
                {
                    if (this.SoapMethods != null)
                    {
                        ICommunicationObject proxy = this.SoapMethods as ICommunicationObject;
                        // Abort ends the channel at once without the graceful close exchange; any
                        // exception here is only traced, so this path does not throw.
                        proxy.Abort();
                        proxy.Opened -= new EventHandler(SoapHttpClient_Opened);
                        proxy.Closed -= new EventHandler(SoapHttpClient_Closed);
                        m_Tracer.Trace("SoapHttpClient.Dispose():GC: Unsubscribed listeners to the ICommunicationObject.Opened and ICommunicationobject.Closed events. ");

                        m_SoapMethods = default(I_ChannelType);
                    }
                }
                catch (Exception e)
                {
                    this.Tracer.Trace("Error aborting channel for " + m_ClientObjectName + ": " + e.Message);
                }
            }

            // Runs on both paths, so after an explicit Dispose the finalizer is not called.
            GC.SuppressFinalize(this);
        }

        protected virtual void CloseContract()
        {
            // An override replaces this method entirely, including the lock.
            lock (m_ClientObjectLock)
            {
                if (this.SoapMethods != null)
                {
                    ICommunicationObject c = this.SoapMethods as ICommunicationObject;
                    CommunicationState oldState = c.State;
                    this.CloseCommunicationObject(c);
                }
            }
        }
        protected virtual void Disposing() { }
        protected virtual void GCDisposing() { }

        private void CloseCommunicationObject(ICommunicationObject commObj)
        {
            if (commObj == null)
            {
                return;
            }

            try
            {
                // A faulted object cannot be closed gracefully, so it is aborted directly;
                // otherwise Close is tried first.
                if (commObj.State != CommunicationState.Faulted)
                    commObj.Close();
                else
                    commObj.Abort();
            }
            catch (TimeoutException te)
            {
                // Every failure path ends in Abort, so the object is torn down even when Close
                // fails; timeouts and communication errors are traced as plain messages, and
                // anything else goes to Tracer.Error with the exception.
                this.Tracer.Trace(this.m_ClientObjectName + " timed out while closing: " + te.Message);
                commObj.Abort();
            }
            catch (CommunicationException ce)
            {
                this.Tracer.Trace(this.m_ClientObjectName + " faulted while closing: " + ce.Message);
                commObj.Abort();
            }
            catch (Exception e)
            {
                this.Tracer.Error("Error while closing " + this.m_ClientObjectName, e);
                commObj.Abort();
            }
        }
        #endregion
    }
}
