using System.Collections.Generic;
using Obvilix.Console.SDK;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// Sends notifications to subscribers whenever new status values arrive for some workstations, or when
	/// statuses of some workstations are removed.
	/// </summary>
	public interface IPartialWorkstationStatusProvider : IWorkstationStatusProvider, IWorkstationStatusUpdater
	{
		/// <summary>
		/// The event to which all remove handlers register.
		///
		/// The data that is passed to this call is a subset of the values passed to Remove() for better performance.
		/// The data passed to this event are the workstations for which statuses are actually removed.
		/// </summary>
		event System.Action<IEnumerable<Console.Common.WorkstationId>> StatusRemoved;

		/// <summary>
		/// Removes all statuses for the specified workstations.
		/// </summary>
		/// <param name="workstations">Workstations to remove information for.</param>
		/// <returns>Workstations that were actually removed.</returns>
		IEnumerable<Console.Common.WorkstationId> Remove( IEnumerable<Console.Common.WorkstationId> workstations );
	}
}
