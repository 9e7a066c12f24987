/*
 * Exposes workstation lookups and wake-up requests as a duplex WCF service, passing each call to
 * one static WakeupApiImpl and relaying task results to clients over their callback channels. A
 * client calls Subscribe first so that its channel is stored under its client id. A wake-up
 * request from a subscribed channel then maps the returned task to that channel. When the manager
 * raises its task event, OnWakeup passes through the delegate to OnWakeupTaskComplete, which sends
 * the result to the mapped channel and drops the mapping.
 */
using Obvilix.Console.SDK;
using Obvilix.WakeupApi.WakeupApi;
using Obvilix.WakeupApi.WakeupApiContract;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

namespace Obvilix.WakeupApi.WakeupApiService
{
	public delegate void DelegateOnWakeupTaskComplete(bool success, TaskId taskId, string statusMessage);

	/// <summary>
	/// With a single instance, every client shares the dictionaries below, and Reentrant lets new
	/// calls arrive while a callback is being sent.
	/// </summary>
	[ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.Single)]
	public class WakeupApiService : IWakeupApi
	{
		static WakeupApiService()
		{
			m_OpenWakeUpManager = new WakeupApiImpl();
		}

		DelegateOnWakeupTaskComplete DelegateOnWakeupTaskComplete;

		public WakeupApiService()
		{
			DelegateOnWakeupTaskComplete = new DelegateOnWakeupTaskComplete(OnWakeupTaskComplete);
		}

		#region implementation of IWakeupApi members

		public string[] GetWorkstations(string wksName)
		{
			return m_OpenWakeUpManager.GetWorkstations(wksName);
		}

		public string[] GetAllWorkstations()
		{
			// On failure the caller receives a one-element array holding the exception message in
			// place of a fault; the other lookups let exceptions propagate.
			var errorResult = new string[1];
			try
			{
				return m_OpenWakeUpManager.GetAllWorkstations();
			}
			catch (Exception ex)
			{
				errorResult[0] = ex.Message;
				return errorResult;
			}
		}

		public string GetWorkstationByIP(string ip)
		{
			return m_OpenWakeUpManager.GetWorkstationByIP(ip);
		}

		public string[] GetWorkstationsBySubnet(string ip, byte subMin, byte subMax)
		{
			return m_OpenWakeUpManager.GetWorkstationsBySubnet(ip, subMin, subMax);
		}

		public string[] GetWorkstationsInGroup(string groupName)
		{
			return m_OpenWakeUpManager.GetWorkstationsInGroup(groupName);
		}

		public string[] GetWorkstationGroups()
		{
			return m_OpenWakeUpManager.GetWorkstationGroups();
		}

		public void WakeUpWorkstations(string[] wksNames)
		{
			var callback = OperationContext.Current.GetCallbackChannel<IWakeupApiCallback>();
			// The handler is detached before it is attached again, so the static manager's event
			// holds it at most once and a single completion invokes OnWakeup once.
			m_OpenWakeUpManager.OpenWolTaskEvent -= OnWakeup;
			m_OpenWakeUpManager.OpenWolTaskEvent += OnWakeup;
			var task = m_OpenWakeUpManager.WakeUpWorkstations(wksNames);

			// Only channels that subscribed earlier get a result; otherwise the task runs but its
			// completion reaches no client. Add throws if the same task is already mapped.
			if (m_SubscribersList.ContainsValue(callback) && task != null)
			{
				m_SubscribersWithTaskIdDict.Add(task, callback);
			}
		}

		public void WakeUpWorkstationsFromGroup(string wksGroupName)
		{
			var callback = OperationContext.Current.GetCallbackChannel<IWakeupApiCallback>();
			m_OpenWakeUpManager.OpenWolTaskEvent -= OnWakeup;
			m_OpenWakeUpManager.OpenWolTaskEvent += OnWakeup;
			var task = m_OpenWakeUpManager.WakeUpWorkstationsFromGroup(wksGroupName);
			if (m_SubscribersList.ContainsValue(callback) && task != null)
			{
				m_SubscribersWithTaskIdDict.Add(task, callback);
			}
		}
		#endregion

		#region Event handler implementation of async task completion

		private void OnWakeupTaskComplete(bool success, TaskId taskId, string statusMessage)
		{
			try
			{
				IWakeupApiCallback callbackChannel = null;
				// Results for unmapped tasks are dropped. If the callback throws, Remove is
				// skipped and the exception is swallowed, so the mapping stays.
				if (m_SubscribersWithTaskIdDict.TryGetValue(taskId, out callbackChannel))
				{
					callbackChannel.OnOpenWolResult(success, statusMessage);
					m_SubscribersWithTaskIdDict.Remove(taskId);
				}
			}
			catch (Exception){ }
		}

		private void OnWakeup(bool success, TaskId taskId, string statusMessage)
		{
			try
			{
				if (DelegateOnWakeupTaskComplete != null)
				{
					DelegateOnWakeupTaskComplete(success, taskId, statusMessage);
				}
			}
			catch (Exception) { }
		}

		#endregion

		#region Callback registration implementation

		public void Subscribe(WakeupApiClientId clientId)
		{
			lock (m_SubscriberLock)
			{
				IWakeupApiCallback callback = OperationContext.Current.GetCallbackChannel<IWakeupApiCallback>();
				if (callback != null)
				{
					// Dictionary.Add throws if this client id is already subscribed.
					m_SubscribersList.Add(clientId, callback);
				}
			}
		}

		public void Unsubscribe(WakeupApiClientId clientId)
		{
			// First throws when no stored id matches, so unsubscribing an unknown client raises an
			// exception to the caller.
			var clientIdList = m_SubscribersList.Keys.Where(openWOLClientId => openWOLClientId == clientId);
			m_SubscribersList.Remove(clientIdList.First());
		}
		private object m_SubscriberLock = new object();

		private static WakeupApiImpl m_OpenWakeUpManager;

		private Dictionary<WakeupApiClientId, IWakeupApiCallback> m_SubscribersList = new Dictionary<WakeupApiClientId, IWakeupApiCallback>();

		/// <summary>
		/// Keys are the tasks returned by the manager's wake-up methods; each entry is removed once
		/// its result is delivered.
		/// </summary>
		private Dictionary<TaskId, IWakeupApiCallback> m_SubscribersWithTaskIdDict = new Dictionary<TaskId, IWakeupApiCallback>();
		#endregion
	}
}
