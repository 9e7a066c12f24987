/*
 * Keeps a live subset of workstations from a wrapped status provider, namely those the current
 * filter accepts, and serves status queries and change events for that subset only.
 * RefreshMatchingWorkstations rebuilds the subset from the provider's full workstation list.
 * HandleStatusChange and ForceRefresh update it incrementally for the workstations involved.
 * EvaluateChanges is the single place that mutates MatchingWorkstations under m_SyncLock and
 * reports the difference, which NotifyRefresh raises as ResultsUpdated. Readers take a locked copy
 * through GetMatchingWorkstations.
 */
namespace Obvilix.Console.DataStore
{
	using Obvilix.Console.Common;
	using Obvilix.Console.SDK;
	using Obvilix.Console.SDK.Groups;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	// This type wraps an existing workstation status provider (such as
	// DataStore) based on a filter. The filter is queried periodically as the
	// status updates change environment instead of waiting for a filter event
	// to fire.
	public class FilteredWorkstationStatusProvider
		: IWorkstationStatusProvider
	{
		private IWorkstationStatusProvider Provider
		{
			get;
			set;
		}
		private WorkstationFilter m_Filter;
		/// <summary>
		/// Workstation ids the filter accepted at the last evaluation; read and written only while
		/// holding m_SyncLock.
		/// </summary>
		private HashSet<WorkstationId> MatchingWorkstations
		{
			get;
			set;
		}
		public WorkstationFilter Filter { get { return m_Filter; } }
		private object m_SyncLock;

		public FilteredWorkstationStatusProvider(IWorkstationStatusProvider provider, WorkstationFilter filter)
		{
			if (null == provider)
			{
				throw new ArgumentNullException("provider");
			}
			if (null == filter)
			{
				throw new ArgumentNullException("filter");
			}
			Provider = provider;
			m_Filter = filter;
			// The lock must exist before RefreshMatchingWorkstations runs, because that method and
			// EvaluateChanges lock on it. Nothing can be subscribed to ResultsUpdated yet, so the
			// initial notification reaches no handler.
			m_SyncLock = new object();

			RefreshMatchingWorkstations();
			Provider.StatusChanged += HandleStatusChange;
		}

		public void SetFilter(WorkstationFilter filter)
		{
			m_Filter = filter;
			RefreshMatchingWorkstations();
		}

		public event Action<IWorkstationStatusProvider, FilteredWorkstationsChangedArgs> ResultsUpdated;
		public void ForceRefresh(IEnumerable<WorkstationId> workstations)
		{
			var current = Provider.GetStatus(workstations);
			var currentMatching = Filter.Evaluate(current.Values);
			// Lazy sequence: EvaluateChanges enumerates it twice, and each pass reruns the
			// projection over currentMatching.
			var currentWorkstations = currentMatching.Select(workstation => workstation.WorkstationId);

			// Only the workstations passed in are diffed, so ids outside that list keep their
			// current membership.
			var results = EvaluateChanges(workstations, currentWorkstations);
			NotifyRefresh(results);
		}

		public IEnumerable<WorkstationId> GetWorkstations()
		{
			return GetMatchingWorkstations();
		}

		public event Action<IWorkstationStatusProvider, StatusChangedArgs> StatusChanged;
		public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations)
		{
			var currentWorkstations = GetMatchingWorkstations();
			// Drops requested ids that are not in the matching snapshot. The filter is then run
			// again on fresh status, so a workstation that stopped matching since the last diff is
			// also left out.
			var requested = workstations.Where(workstation => currentWorkstations.Contains(workstation));
			var currentMatching = Provider.GetStatus(requested);
			var filtered = Filter.Evaluate(currentMatching.Values);
			return filtered.ToDictionary(w => w.WorkstationId);
		}
		public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<StatusItemId> items)
		{
			var currentWorkstations = GetMatchingWorkstations();
			var currentMatching = Provider.GetStatus(currentWorkstations);
			var filtered = Filter.Evaluate(currentMatching.Values);
			var selectedItems = FilterStatusItems(filtered, new HashSet<StatusItemId>(items));
			return selectedItems.ToDictionary(w => w.WorkstationId);
		}
		public Dictionary<WorkstationId, WorkstationStatus> GetStatus(IEnumerable<WorkstationId> workstations, IEnumerable<StatusItemId> items)
		{
			// Unlike the other overloads, this one does not first narrow the request to the
			// matching snapshot; only the filter evaluation below restricts the result.
			var currentMatching = Provider.GetStatus(workstations);
			var filtered = Filter.Evaluate(currentMatching.Values);
			var selectedItems = FilterStatusItems(filtered, new HashSet<StatusItemId>(items));
			return selectedItems.ToDictionary(w => w.WorkstationId);
		}
		public Dictionary<WorkstationId, WorkstationStatus> GetStatus(ProductId productId, IEnumerable<WorkstationId> workstations)
		{
			var currentWorkstations = GetMatchingWorkstations();
			var requested = workstations.Where(workstation => currentWorkstations.Contains(workstation));
			var currentMatching = Provider.GetStatus(productId, requested);
			var filtered = Filter.Evaluate(currentMatching.Values);
			return filtered.ToDictionary(w => w.WorkstationId);
		}

		private void HandleStatusChange(IWorkstationStatusProvider provider, StatusChangedArgs args)
		{
			// Events with no workstations produce neither a diff nor a forwarded StatusChanged.
			if (args.Workstations.Any())
			{
				var wstatus = args.Status;
				var filtered = Filter.Evaluate(wstatus).ToList();
				// args.Workstations is the universe for the diff, so each listed workstation whose
				// status did not pass the filter is removed from the matching set.
				var evaluated = EvaluateChanges(args.Workstations, filtered.Select(i => i.WorkstationId));
				NotifyRefresh(evaluated);

				var handler = StatusChanged;
				if (null != handler)
				{
					// Subscribers receive only the statuses that passed the filter, not the full
					// change.
					handler(this, new StatusChangedArgs(filtered));
				}
			}
		}

		private IEnumerable<WorkstationStatus> FilterStatusItems(IEnumerable<WorkstationStatus> input, HashSet<StatusItemId> filter)
		{
			var result = new List<WorkstationStatus>();
			foreach (var original in input)
			{
				// The machine id item is kept even when the caller did not ask for it.
				var items = original.StatusItems.Where(item => filter.Contains(item.StatusItemId) || StatusItemIdConstants.MachineId.Equals(item.StatusItemId));
				var wstatus = new WorkstationStatus(original.WorkstationId, items.ToList());
				result.Add(wstatus);
			}
			return result;
		}
		private HashSet<WorkstationId> GetMatchingWorkstations()
		{
			lock (m_SyncLock)
			{
				// Returns a copy so callers can enumerate it without holding the lock while
				// EvaluateChanges mutates the set.
				var result = new HashSet<WorkstationId>(MatchingWorkstations);
				return result;
			}
		}
		private void RefreshMatchingWorkstations()
		{
			// An empty item list is used only to learn the full set of workstation ids (the keys);
			// full status is then fetched for those ids.
			var all = Provider.GetStatus(new List<StatusItemId>());
			var total = all.Keys;
			var current = Provider.GetStatus(total);
			var currentMatching = Filter.Evaluate(current.Values);
			var currentWorkstations = currentMatching.Select(workstation => workstation.WorkstationId); 

			lock (m_SyncLock)
			{
				// Clearing the set makes EvaluateChanges report every currently matching
				// workstation as Added and leaves Removed empty.
				MatchingWorkstations = new HashSet<WorkstationId>();
			}

			var results = EvaluateChanges(total, currentWorkstations);
			NotifyRefresh(results);
		}
		private void NotifyRefresh(FilteredWorkstationsChangedArgs args)
		{
			var handler = ResultsUpdated;
			if (null != handler)
			{
				handler(this, args);
			}
		}
		/// <summary>
		/// Example: total {A,B,C}, matching {B,C}, previous set {A,B}. Mismatched becomes {A}; A is
		/// in the set, so Removed is [A]. Matched is [B,C]; B is already present and C is not, so
		/// Added is [C]. The new set is {B,C}, and NotMatching is [A].
		/// </summary>
		private FilteredWorkstationsChangedArgs EvaluateChanges(IEnumerable<WorkstationId> total, IEnumerable<WorkstationId> matching)
		{
			var addedList = new List<WorkstationId>();
			var removedList = new List<WorkstationId>();
			var matchedList = new List<WorkstationId>();

			var mismatched = new HashSet<WorkstationId>(total);
			foreach (var match in matching)
			{
				mismatched.Remove(match);
			}
			FilteredWorkstationsChangedArgs results;
			lock (m_SyncLock)
			{
				foreach (var workstation in mismatched)
				{
					// HashSet.Remove returns true only when the id was present, so only real
					// transitions are reported.
					if (MatchingWorkstations.Remove(workstation))
					{
						removedList.Add(workstation);
					}
				}
				foreach (var workstation in matching)
				{
					matchedList.Add(workstation);
					if (MatchingWorkstations.Add(workstation))
					{
						addedList.Add(workstation);
					}
				}
				results = new FilteredWorkstationsChangedArgs(matchedList, mismatched, addedList, removedList);
			}

			return results;
		}
	}

	public class FilteredWorkstationsChangedArgs
		: EventArgs
	{
		private List<WorkstationId> m_Matching;
		private List<WorkstationId> m_NotMatching;
		private List<WorkstationId> m_Added;
		private List<WorkstationId> m_Removed;

		public IEnumerable<WorkstationId> Matching { get { return m_Matching; } }
		public IEnumerable<WorkstationId> NotMatching { get { return m_NotMatching; } }
		public IEnumerable<WorkstationId> Added { get { return m_Added; } }
		public IEnumerable<WorkstationId> Removed { get { return m_Removed; } }

		public FilteredWorkstationsChangedArgs(IEnumerable<WorkstationId> matching, IEnumerable<WorkstationId> notMatching, IEnumerable<WorkstationId> added, IEnumerable<WorkstationId> removed)
			: base() {
			// ToList materializes lazy inputs such as projected id sequences, fixing their
			// contents at the moment the event is built.
			m_Matching = matching.ToList();
			m_NotMatching = notMatching.ToList();
			m_Added = added.ToList();
			m_Removed = removed.ToList();
		}
	}
}
