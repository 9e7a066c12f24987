/*
 * Makes the SDK's abstract group factory concrete by returning this library's clause, rule and
 * filter types. It also injects the services those objects need. String and regex clauses get the
 * display-string delegate, action and task clauses get the task processor, and log event clauses
 * get the data store. Product clauses are routed to a specialised clause type, chosen from the
 * product id. Group creation gets a fresh id, or the internal overload can take an existing one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    /// <summary>
    /// Factory Base Role
    /// Handles internal implementation of classes to pass to SDK so specific implementations are hidden from
    /// external users of the SDK
    /// 
    /// Most methods are duplicated from the SDK, but this prevents other internal classes from being accessed
    /// to the SDK users.
    /// </summary>
    public class GroupManagerFactoryBase : GroupManagerFactory
    {
        /// <summary>
        /// The function to query for the get a display Name for a workstationStatus, or a string value of a workstationStatus is not specified
        /// </summary>
        protected GetDisplayStringDelegate DisplayStringHandler { get; set; }

        /// <summary>
        /// The task processor is given to every action and task clause this factory builds.
        /// </summary>
        public ITaskProcessor TaskProcessor { get; private set; }

        /// <summary>
        /// The data store is given to every log event clause this factory builds.
        /// </summary>
        internal Obvilix.Console.SDK.Datastore.DataStoreAccessHelper DataStore { get; private set; }

        public GroupManagerFactoryBase(GetDisplayStringDelegate displayStringHandler, ITaskProcessor taskProcessor, DataStoreAccessHelper dataStore)
        {
            this.DisplayStringHandler = displayStringHandler;
            this.TaskProcessor = taskProcessor;
            this.DataStore = dataStore;
        }

        /// <summary>
        /// Gives each new group a freshly generated GroupId.
        /// </summary>
        public GroupInfo CreateGroup(GroupId parent, String name, WorkstationFilter filter)
        {
            return base.CreateGroup(new GroupId(), parent, name, filter);
        }
        /// <summary>
        /// Lets code in this assembly, such as the upgrade path, recreate a group under the id it
        /// already had.
        /// </summary>
        internal GroupInfo CreateGroup(GroupId groupId, GroupId parent, String name, WorkstationFilter filter)
        {
            return base.CreateGroup(groupId, parent, name, filter);
        }

        public override Clause CreateBoolClause(StatusItemId statusItem, EClauseOperations operation, bool comparisonValue)
        {
            Clause returnValue = new BoolClause(statusItem, operation, comparisonValue);
            return returnValue;
        }

        public override Clause CreateStringClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options)
        {
            // Only string-type clauses get DisplayStringHandler. With it they compare against
            // display text instead of the raw status value.
            Clause returnValue = new StringClause(statusItem, operation, comparisonValue, options) { DisplayStringHandler = this.DisplayStringHandler };
            return returnValue;
        }

        public override Clause CreateRegExpClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options)
        {
            // RegExpClause derives from StringClause, so it gets the same display handler and
            // matches against the same text.
            StringClause returnValue = new RegExpClause(statusItem, operation, comparisonValue, options);
            returnValue.DisplayStringHandler = this.DisplayStringHandler;
            return returnValue;
        }

        public override Clause CreateDateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime comparisonValue)
        {
            Clause returnValue = new DateTimeClause(statusItem, operation, comparisonValue);
            return returnValue;
        }

        /// <summary>
        /// Uses the same DateTimeClause type as the absolute form, but through its TimeSpan
        /// constructor instead of a fixed DateTime.
        /// </summary>
        public override Clause CreateDateTimeRelativeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeRange)
        {
            Clause returnValue = new DateTimeClause(statusItem, operation, relativeRange);
            return returnValue;
        }

        public override Clause CreateIntClause(StatusItemId statusItem, EClauseOperations operation, long comparisonValue)
        {
            Clause returnValue = new IntClause(statusItem, operation, comparisonValue);
            return returnValue;
        }

        public override Clause CreateDecimalClause(StatusItemId statusItem, EClauseOperations operation, double comparisonValue)
        {
            Clause returnValue = new DecimalClause(statusItem, operation, comparisonValue);
            return returnValue;
        }

        public override Clause CreateVersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue)
        {
            Clause returnValue = new VersionClause(statusItem, operation, comparisonValue);
            return returnValue;
        }

        //This is the Power Save product ID.
        static ProductId PowerSaveProductId = new ProductId("{93b64489-596e-4822-9c53-c072becb3085}");

        public override Clause CreateProductClause(ProductId product, EClauseOperations operation)
        {
            // Every product clause tests that product's StatusFlags status item, and only the
            // clause type changes.
            StatusItemId statusItem = new StatusItemId(product, "StatusFlags", true);
            // The core product is matched first, so it always gets CoreProductClause. Power Save
            // gets PowerSaveProductClause, and any other product gets the general ProductClause.
            if (product == ObvilixCoreConstants.CoreLoadinProductId)//Add exception for "Old" power save while specific products still update the status
            {
                Clause returnValue = new CoreProductClause(statusItem, operation);
                return returnValue;
            }
            else if (product == PowerSaveProductId)
            {
                Clause returnValue = new PowerSaveProductClause(statusItem, operation);
                return returnValue;
            }
            else
            {
                Clause returnValue = new ProductClause(statusItem, operation);
                return returnValue;
            }
        }

        /// <summary>
        /// Builds a two-level clause. The ActionIdClause picks out the action within the time
        /// range, and the WorkstationTaskStateClause wrapping it checks the workstation state.
        /// TaskProcessor is assigned to the wrapper that is returned.
        /// </summary>
        public override Clause CreateActionClause(ActionId action, TimeSpan timeRange, EWksState workstationState)
        {
            TaskProcessorClause actionId = new ActionIdClause(action, timeRange);
            TaskProcessorClause returnValue = new WorkstationTaskStateClause(actionId, workstationState);
            returnValue.TaskProcessor = this.TaskProcessor;
            return returnValue;
        }

        public override Clause CreateActionClause(ActionId action, TimeSpan timeRange)
        {
            TaskProcessorClause returnValue = new ActionIdClause(action, timeRange);
            returnValue.TaskProcessor = this.TaskProcessor;
            return returnValue;
        }

        /// <summary>
        /// Uses the same wrapping as the state-based action clause, with a TaskIdClause as the
        /// inner clause.
        /// </summary>
        public override Clause CreateTaskClause(TaskId task, EWksState workstationState)
        {
            TaskProcessorClause taskId = new TaskIdClause(task);
            TaskProcessorClause returnValue = new WorkstationTaskStateClause(taskId, workstationState);
            returnValue.TaskProcessor = this.TaskProcessor;
            return returnValue;
        }

        public override Clause CreateTaskClause(TaskId task)
        {
            TaskProcessorClause returnValue = new TaskIdClause(task);
            returnValue.TaskProcessor = this.TaskProcessor;
            return returnValue;
        }

        /// <summary>
        /// The log event list is handed to the clause as given. The clause queries DataStore when
        /// it evaluates.
        /// </summary>
        public override Clause CreateLogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange)
        {
            LogEventClause returnValue = new LogEventClause(logEvents, timeRange);
            returnValue.DataStore = this.DataStore;
            return returnValue;
        }
        public override Clause CreateNotClause(Clause clause)
        {
            return new NotClause(clause);
        }
        public override PublicRule CreatePublicRule()
        {
            return new PublicRuleBase();
        }
        public override Rule CreateRule()
        {
            return new RuleDefinition();
        }
        /// <summary>
        /// Each call returns a new, empty WorkstationListFilter.
        /// </summary>
        public override WorkstationFilter CreateFilter()
        {
            return new WorkstationListFilter();
        }
    }
}
