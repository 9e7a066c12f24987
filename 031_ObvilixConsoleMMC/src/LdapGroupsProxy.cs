/*
 * Console-side client of the LDAP groups manager service. Blocking calls go through the inherited
 * RemoteCall pipeline, and the Begin/End pairs go through a separate async client on the same
 * endpoint. Server events published under "LdapManager" are decoded and raised again as Notify.
 * Faults whose detail is an LdapConnectionResult are rethrown as CoreLdapException. Lock keys
 * obtained here are handed to a RemoteLockClient built with a keep-alive interval, and removed
 * from it on Unlock.
 */
using System;
using System.Collections.Generic;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Exceptions;
using Obvilix.Common.Services;
using System.ServiceModel;
using Obvilix.Common.Logging;
using Obvilix.Console.SDK.LdapGroups;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC
{
	public class LdapGroupsProxy : WcfDuplexClient<ILdapGroupsManagerContract>, IRemoteLock
	{
		public delegate void OnNotify(ELdapGroupsEvents eventMask, LdapGroupId group, LdapConnectionResult result);
		/// <summary>
		/// Raised through SynchronizedInvoke from HandleLdapEvent for each server event received
		/// under LdapManager.
		/// </summary>
		public event OnNotify Notify;

		private RemoteLockClient LockClient { get; set; }
		private WcfClientAsync<ILdapGroupsManagerContract> AsyncClient { get; set; }

		/// <summary>
		/// The duplex base client and the async client both address LdapGroupsManager.svc, and the
		/// lock client receives this proxy as its IRemoteLock.
		/// </summary>
		internal LdapGroupsProxy(WcfObjectFactory serviceFactory) : base(serviceFactory, "LdapGroupsManager.svc")
		{
			AsyncClient = new WcfClientAsync<ILdapGroupsManagerContract>(serviceFactory, "LdapGroupsManager.svc");
			LockClient = new RemoteLockClient(ConsoleConstants.LockKeepAliveInterval, this);
			serviceFactory.ServiceEvents.Subscribe("LdapManager", HandleLdapEvent);
		}

		public IEnumerable<LdapGroupId> GetAllConnections()
		{
			return RemoteCall(service => service.GetConnectionRoots()).Execute();
		}

		public LdapGroupData GetGroupData(LdapGroupId group)
		{
			return RemoteCall(service => service.GetGroupData(group)).Execute();
		}

		/// <summary>
		/// Any result other than Success is thrown as CoreLdapException. A failed call gets the
		/// ServiceNotAvailable fallback from the private RemoteCall overload, so it is thrown as
		/// well.
		/// </summary>
		public void TestConnection(LdapGroupData group)
		{
			var result = RemoteCall(service => service.TestConnection(group)).Execute();
			if (result.Result != ELdapFailureCode.Success)
			{
				throw new CoreLdapException(result);
			}
		}

		/// <summary>
		/// A service fault carrying an LdapConnectionResult is rethrown as CoreLdapException;
		/// DeleteGroup and RefreshGroup do no such translation.
		/// </summary>
		public void AddGroup(LdapGroupData group)
		{
			RemoteCall(service => service.AddConnectionRoot(group))
				.Catch<FaultException<LdapConnectionResult>>( ex => HandleLdapConnectionError(ex) )
				.Execute();
		}

		public void UpdateGroup(LockId key, LdapGroupData group)
		{
			RemoteCall(service => service.UpdateConnectionRoot(key, group))
				.Catch<FaultException<LdapConnectionResult>>( ex => HandleLdapConnectionError(ex) )
				.Execute();
		}

		public void DeleteGroup(LockId key, LdapGroupData group)
		{
			RemoteCall(service => service.DeleteConnectionRoot(key, group))
				.Execute();
		}

		public void RefreshGroup(LdapGroupId id)
		{
			RemoteCall(service => service.ClearCachedData(id))
				.Execute();
		}

		/// <summary>
		/// The caller's callback receives an AsyncRequestResult built in HandleAsyncComplete, not
		/// the IAsyncResult returned here; data travels along as the service call's state.
		/// </summary>
		public IAsyncResult BeginGetChildren(LdapGroupData group, AsyncCallback callback, object state)
		{
			var data = new AsyncRequestData<List<LdapGroupData>>(callback, state);

			lock (data)
			{
				data.AsyncResult = AsyncClient.RemoteBegin(service => service.BeginGetChildren(group, HandleAsyncComplete<List<LdapGroupData>>, data))
					               .Execute();
			}
			// The inner service result is passed because its AsyncState is data, which
			// HandleAsyncComplete casts back to AsyncRequestData.
			if (data.AsyncResult != null && data.AsyncResult.CompletedSynchronously)
				HandleAsyncComplete<List<LdapGroupData>>(((ClientAsyncResult<ILdapGroupsManagerContract>)data.AsyncResult).Inner);
			
			return data.AsyncResult;
		}

		/// <summary>
		/// Expects the AsyncRequestResult handed to the callback. A connection fault becomes
		/// CoreLdapException, and other failures fall back to an empty list.
		/// </summary>
		public IEnumerable<LdapGroupData> EndGetChildren(IAsyncResult asyncResult)
		{
			var result = (AsyncRequestResult<List<LdapGroupData>>) asyncResult;

			var results = AsyncClient.RemoteEnd(result.Data.AsyncResult, service => service.EndGetChildren(result.AsyncResult))
				.Catch<FaultException<LdapConnectionResult>>( ex => HandleLdapConnectionError(ex) )
				.OnError( () => new List<LdapGroupData>() ).Execute();
			
			return results;
		}

		public IAsyncResult BeginGetContents(LdapGroupData group, AsyncCallback callback, object state)
		{
			var data = new AsyncRequestData<List<SerializedWorkstationData>>(callback, state);

			lock (data)
			{
				data.AsyncResult = AsyncClient.RemoteBegin(service => service.BeginGetContents(group, HandleAsyncComplete<List<SerializedWorkstationData>>, data))
								   .Execute();
			}
			if (data.AsyncResult != null && data.AsyncResult.CompletedSynchronously)
				HandleAsyncComplete<List<SerializedWorkstationData>>(((ClientAsyncResult<ILdapGroupsManagerContract>)data.AsyncResult).Inner);

			return data.AsyncResult;
		}

		public IEnumerable<SerializedWorkstationData> EndGetContents(IAsyncResult asyncResult)
		{
			var result = (AsyncRequestResult<List<SerializedWorkstationData>>)asyncResult;

			var results = AsyncClient.RemoteEnd(result.Data.AsyncResult, service => service.EndGetContents(result.AsyncResult))
				.Catch<FaultException<LdapConnectionResult>>(ex => HandleLdapConnectionError(ex))
				.OnError(() => new List<SerializedWorkstationData>()).Execute();

			return results;
		}

		/// <summary>
		/// MonitorKey runs inside the remote call, so a key is monitored only after the service has
		/// returned it.
		/// </summary>
		public LockId Lock(LdapGroupId group)
		{
			return RemoteCall(service => {
				var result = service.Lock(group);

				LockClient.MonitorKey(result);

				return result;
			})
			.Execute();
		}

		public bool IsLocked(LdapGroupId group)
		{
			return RemoteCall(service => service.IsLocked(group)).OnError(() => false).Execute();
		}

		/// <summary>
		/// The monitor is removed first, so keep-alive stops for this key even when the unlock call
		/// fails and false comes back.
		/// </summary>
		public bool Unlock(LockId key, LdapGroupId group)
		{
			LockClient.RemoveMonitor(key);

			return RemoteCall(service => service.Unlock(key, group)).OnError(() => false).Execute();
		}

		/// <summary>
		/// Used for delegates returning LdapConnectionResult; it supplies a result marked
		/// ServiceNotAvailable as the error fallback.
		/// </summary>
		private IRemoteCall<LdapConnectionResult> RemoteCall(Func<ILdapGroupsManagerContract, LdapConnectionResult> function)
		{
			return RemoteCall<LdapConnectionResult>(function).OnError(() => new LdapConnectionResult { Result = ELdapFailureCode.ServiceNotAvailable });
		}

		private class LdapGroupCallbackData
		{
			public LdapGroupId group;
			public ELdapGroupsEvents eLdapGroupsEvents;
			public LdapConnectionResult ldapConnectionResult;

			public LdapGroupCallbackData(LdapGroupId group, ELdapGroupsEvents eLdapGroupsEvents, LdapConnectionResult ldapConnectionResult)
			{
				this.group = group;
				this.eLdapGroupsEvents = eLdapGroupsEvents;
				this.ldapConnectionResult = ldapConnectionResult;
			}
		}

		/// <summary>
		/// Reads the string stored under name in the event details and builds a group id from it.
		/// </summary>
		private LdapGroupId RetrieveLdapGroup(ServerEventInfo details, string name)
		{
			string groupString = details.Get<string>(name);
			LdapGroupId group = new LdapGroupId(groupString);
			return group;
		}

		/// <summary>
		/// Notify is copied first, so a handler removed between the null check and the call cannot
		/// leave a null delegate; with no handlers the payload is not decoded. The payload holds
		/// group, type and a nested result with its own group, errorCode and result.
		/// </summary>
		private void HandleLdapEvent(object sender, PublishedEventArgs args)
		{
			var callback = Notify;
			if (callback != null)
			{
				// PREPARE THE GROUP
				LdapGroupId group = RetrieveLdapGroup(args.Details, "group");

				//PREPARE THE EVENT TYPE
				var eventType = args.Details.Get<ELdapGroupsEvents>("type");

				//PREPARE THE CONNECTION RESULT
				var ldapResultDetails = args.Details.Get<ServerEventInfo>("result");
				LdapGroupId ldapResultGroup = RetrieveLdapGroup(ldapResultDetails, "group");
				var ldapResult = new LdapConnectionResult(ldapResultGroup);
				ldapResult.ErrorCode = ldapResultDetails.Get<int>("errorCode");
				ldapResult.Result = ldapResultDetails.Get<ELdapFailureCode>("result");

				SynchronizedInvoke(() => callback(eventType, group, ldapResult));
			}
		}

		/// <summary>
		/// Generic over the list type so one handler serves both Begin calls; the caller's callback
		/// gets the service result paired with its request data.
		/// </summary>
		private void HandleAsyncComplete<T>(IAsyncResult asyncResult)
		{
			var data = (AsyncRequestData<T>) asyncResult.AsyncState;
			// A completion waits until its Begin has stored the Begin result; one that came
			// synchronously, inside the Begin, is handed on by the Begin afterwards.
			lock (data)
			{
				if (data.AsyncResult == null)
					return;
			}
			if (data.Callback != null)
			{
				var result = new AsyncRequestResult<T>(asyncResult, data);
				data.Callback(result);
			}
		}

		/// <summary>
		/// Gives callers the same exception type that TestConnection throws.
		/// </summary>
		private void HandleLdapConnectionError(FaultException<LdapConnectionResult> ex)
		{
			throw new CoreLdapException(ex.Detail);
		}

		/// <summary>
		/// Returns true whenever Execute returns; the service's reply is not inspected.
		/// </summary>
		public bool RefreshLock(LockId key)
		{
			RemoteCall(service => service.RefreshLock(key)).Execute();

			return true;
		}
	}
}
