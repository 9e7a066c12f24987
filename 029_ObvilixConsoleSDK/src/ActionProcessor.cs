using System;
using System.Threading;
using System.Management;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK
{
    /// <summary>
    /// Defines a base action processor, that third party implementors need to implement for any new functionality they wish to add to the Console.
    /// </summary>
    public abstract class ActionProcessor
	{
        private INetworkCommunication m_netComm;

        /// <summary>
        /// Constructs the ActionProcessor
        /// </summary>
        /// <param name="netComm"></param>
        public ActionProcessor(INetworkCommunication netComm)
        {
            // The value is stored without a null check.
            m_netComm = netComm;
        }

        // Construction without a network communication object is not allowed
        private ActionProcessor()
        {
        }

        /// <summary>
        /// Gets the network communication object that was used to construct this processor
        /// </summary>
        protected INetworkCommunication NetComm
        {
            get { return m_netComm; }
        }

		#region Public Interface
        /// <summary>
        /// Defines the ActionId for this action processor.
        /// </summary>
		public abstract ActionId ActionId
		{
			get;
		}

		/// <summary>
        /// The ProcessActionThreadProc() function defines the action execution logic.
        /// This function is called by the action processing thread in the Console SDK when an action needs to be executed.
        /// This is the only function in the ActionProcessor that does the actual work and must be overridden.
        /// </summary>
        /// <param name="actionThreadProcInfo">Information required to process this action.</param>
        public virtual void ProcessActionThreadProc(Object actionThreadProcInfo)
        {
            // Processors deriving directly from this class must override this method, or every run
            // throws.
            throw new NotSupportedException();
        }
		#endregion
	}

    /// <summary>
	/// Defines a base action processor version 2, that third party implementors need to implement for any new functionality they wish to add to the Console.
	/// The ProcessActionThreadProc()function is implemented by Action Processor framework and should not be overriden.
	/// This base class provides support for the Workstation task queue when implementing a "YES"-operation. The queueing occurs only if the
	/// CheckPreconditions()-method is implemeted. 
	/// </summary>
	public abstract class ActionProcessor2 : ActionProcessor
	{
		/// <summary>
		///  This default constructor calls the ActionProcessor's constructor.
		/// </summary>
		/// <param name="netComm"></param>
		protected ActionProcessor2 (INetworkCommunication netComm) : base(netComm)
		{
        }
        
        /// <summary>
        /// The ProcessActionThreadProc() implements ProcessActionThreadProcEx handling and should not be overriden.
		/// The ProcessActionThreadProc is sealed in order to enforce ProcessActionThreadProcEx
		/// </summary>
        public sealed override void ProcessActionThreadProc(Object actionThreadProcInfo)
        {
		    // The argument must be an ActionThreadProcInfo, or the cast throws
		    // InvalidCastException before Execute runs.
		    ActionThreadProcInfo threadInfo = (ActionThreadProcInfo)actionThreadProcInfo;			
			TaskActionLogEntry result = Execute( (ActionThreadProcInfo)threadInfo );
			// report results to the framework
			threadInfo.Done(result);
        }

		/// <summary>
		/// This method is for checking the preconditions before invoking the "Execute"-method. If the implementation returns a result
		/// object, the execution of the action i skipped and the result is returned to the console server.
		/// The default implementation returns null, which allows the execution to continue.
		/// </summary>
		/// <param name="data"></param>
		/// <param name="workstation"></param>
		/// <returns>TaskActionLogEntry or null if execution should continue</returns>
		public virtual TaskActionLogEntry CheckPreconditions(TaskActionData data, WorkstationStatus workstation)
		{
			// Returning a non-null entry means execution is skipped and that entry is the reported
			// result.
			return null;
		}

		/// <summary>
		/// This method is invoked by the ProcessActionTheadProc-method
		/// </summary>
		/// <param name="threadInfo"></param>
		/// <returns></returns>
		public abstract TaskActionLogEntry Execute( ActionThreadProcInfo threadInfo );
	}

    /// <summary>
    /// Defines the ActionThreadProcInfo object that is passed to the action processor while invoking the ProcessActionThreadProc() function defined by the ActionProcessor.
    /// All required parameters for executing an action are defined in this object.
    /// </summary>
    public abstract class ActionThreadProcInfo
    {     
        #region Class Methods
        /// <summary>
        /// Reports the action progress while action is executing. This method posts a task log entry back to the console.
        /// The logentry should have ActionId and LogEntryType fields set when using this method.
        /// For examples the action processors for Messaging are calling this method.
        /// </summary>
        /// <param name="entry">The log entry containing the progress information.</param>
        abstract public void ReportProgress(TaskActionLogEntry entry);

        /// <summary>
        /// Reports that the action has finished execution and should not be required to be run any further. The log entry object returned by
        /// the function provides a way to report to the console the results of the action execution.
        /// </summary>
        /// <param name="result">the result of the action execution.</param>
        abstract public void Done( TaskActionResult result );
        #endregion // Class Methods

        #region Properties
        /// <summary>
        /// Properties can return null until the action function has been called.
        /// Returns the Destination WorkstationId of the workstation that is the target of this action. A WorkstationId encapsulates the host URL (exporter) and unique agent ID.
        /// </summary>
        abstract public WorkstationId WorkstationId
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the Task Action Parameters. The parameters are in the form of an array of objects, each group of three array elements represents the Name, Type (as Type object) and Value of a parameter.
        /// Since each group of three array elements comprise a single parameter, we can retrieve any parameter simply by counting through the groups.
        /// For example, string value = (string)ActionParameters.GetValue(3); // retrieves the value of the Second parameter only.
        /// </summary>
        abstract public TaskActionParams TaskActionParams
        {
            get;
            set;
        }

        /// <summary>
        /// Connection information that contains username and password and you can connect to the workstation.
        /// Also available is the TaskActionParams object that contains the task action params.
        /// These parameters are specified by the action processor when constructing a task on the Server side.
        /// </summary>
        abstract public ConnectionInfo ConnectionInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Properties can return null until the action function has been called.
        /// The SecureChannel.
        /// </summary>
        abstract public IWorkstationChannel SecureChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Properties can return null until the action function has been called.
        /// The UnsecureChannel.
        /// </summary>
        abstract public IWorkstationChannel UnsecureChannel
        {
            get;
            set;
        }

        /// <summary>
        /// Properties can return null until the action function has been called.
        /// The AbortFlag.
        /// </summary>
        abstract public bool abortFlag
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the result reported for the thread procedure.
        /// </summary>
        abstract public TaskActionResult ThreadProcResult
        {
            get;
            set;
        }

        /// <summary>
        /// Thread done event. This object will be signaled when the execution of the thread has completed.
        /// This object is set by the action processing framework. It should not be set by the action processor.
        /// </summary>
        abstract public AutoResetEvent ThreadDoneEvent
        {
            // Read-only to processors; the framework owns and signals it.
            get;
        }

        /// <summary>
        /// This is an access helper object that can be used by an action processor to get mappings to the 
        /// StoreItems and StoreBase in the DataStore of the product to which this action processor belongs.
        /// Both these classes provide API to get and set individual data items.
        /// </summary>
        abstract public Datastore.DataStoreAccessHelper DataStoreAccessHelper
        {
            get;
        }
        
        /// <summary>
        /// Gets and sets a boolean value indicating whether this ActionThreadProc relates to a managed workstation.
        /// </summary>
        abstract public bool IsManagedWks
        {
            get;
            set;
        }
        #endregion // Properties
    }
}
