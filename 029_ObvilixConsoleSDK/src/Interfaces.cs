/*
 * Declares the contracts between the console and product action code: a string-keyed data bag for
 * action parameters, a per-product action handler, converters that turn action parameters into
 * task data and action results into log entries, and a status provider that joins reading and
 * updating workstation status with change events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using Obvilix.Console.Common;


namespace Obvilix.Console.SDK
{
    public delegate void ConfigurationChangedHandler(object sender, ConfigurationChangedEventArgs args);

    /// <summary>
    /// IActionDataMap
    /// </summary>
    public interface IActionDataMap : IEnumerable<KeyValuePair<String, Object>>
    {
        object this[string key] { get; set; }

        T Get<T>(string key);
        void Set<T>(string key, T value);

        bool TryGetValue<T>(string key, out T value);
    }

    /// <summary>
    /// IActionHandler
    /// </summary>
    public interface IActionHandler
    {
        ProductInfo ProductInfo { get; }
        void Initialize(CultureInfo localeInfo, INetworkCommunication netComm);

        string GetTaskResultMessage(int taskResultCode);

        ActionProcessor GetActionProcessor(ActionId actionId);

        bool OkToProcessAction(TaskActionParams taskActionParams, Obvilix.Console.Common.WorkstationId workstationId, WorkstationStatus workstationLKS, out TaskActionResult doNotProcessReason);
    }

    /// <summary>
    /// IActionParametersConverter
    /// </summary>
    public interface IActionParametersConverter
    {
        TaskActionData Convert();
    }

    /// <summary>
    /// IActionResultConverter
    /// </summary>
    public interface IActionResultConverter
    {
        TaskActionLogEntry Convert();
    }

    public interface IAdvancedWorkstationStatusProvider : IWorkstationStatusProvider, IWorkstationStatusUpdater
    {

        #region Events

        /// <summary>
        /// Computed and persisted status changes come through separate events, and both pass the
        /// provider itself as their first argument.
        /// </summary>
        event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> ComputedStatusChanged;
        event Action<IAdvancedWorkstationStatusProvider, StatusChangedArgs> PersistedStatusChanged;

        #endregion

    }
}
