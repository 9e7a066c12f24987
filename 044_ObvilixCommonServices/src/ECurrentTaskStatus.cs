/*
 * Lists the stages of a startup sequence in their running order, numbered implicitly from
 * StartedInitialization (0) to FinishedInitialization (9). A Description attribute ties each stage
 * to a tag string. The members after FinishedInitialization are aliases that take both the number
 * and the tag of the entry they name.
 */
using System.ComponentModel;

namespace Obvilix.Common.Services
{
    public enum ECurrentTaskStatus
    {
        /// <summary>
        /// A Description with no argument holds an empty string, so the first and last stages carry
        /// no tag.
        /// </summary>
        [Description]
        StartedInitialization,

        [Description("tag_sniex_InitializingDatabase")]
        InitializingDatabase,

        [Description("tag_sniex_InitializingCoreServices")]
        StartingTcpServices,

        /// <summary>
        /// This failure value sits inside the sequence as 3, so comparing stage numbers places it
        /// before InitializingLoadins (4), not after every stage.
        /// </summary>
        [Description("tag_sniex_FailedToStartCoreServices")]
        FailedToStartTcpServices,

        [Description("tag_sniex_InitializingLoadins")]
        InitializingLoadins,

        [Description("tag_sniex_InitializingAlertsManager")]
        InitializingAlertsManager,
		
        [Description("tag_sniex_InitializingGroupsManager")]
        InitializingGroupsManager,

        [Description("tag_sniex_InitializingTaskProcessor")]
        InitializingTasksProcessor,

        [Description("tag_sniex_InitializingEventNotificationManager")]
        InitializingEventNotificationManager,

		[Description]
		FinishedInitialization,

        /// <summary>
        /// The names the core host uses for the entries above, each with its entry's tag.
        /// </summary>
        [Description]
        TS_NONE = StartedInitialization,

        /// <summary>
        /// An alias shares its target's number, so ToString on such a value may print either name;
        /// the repeated tag makes the Description read from either field the same.
        /// </summary>
        [Description("tag_sniex_InitializingDatabase")]
        InitializingDataStore = InitializingDatabase,

        [Description("tag_sniex_InitializingCoreServices")]
        InitializingTcpServices = StartingTcpServices,

        [Description("tag_sniex_FailedToStartCoreServices")]
        InitializingTcpServicesFailed = FailedToStartTcpServices,

        /// <summary>
        /// RestoringRecurringTasks has value 7, the same as InitializingTasksProcessor.
        /// </summary>
        [Description("tag_sniex_InitializingTaskProcessor")]
        RestoringRecurringTasks = InitializingTasksProcessor,

        [Description]
        Started = FinishedInitialization
	}
}
