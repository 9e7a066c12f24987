using System;
using System.Collections.Generic;
using Obvilix.Console.Common;

namespace Obvilix.Console.SDK.Groups
{
    /// <summary>
    /// Makes the groups, filters, rules and clauses of the groups manager, so its callers never
    /// see the classes that implement them.
    /// </summary>
    public abstract class GroupManagerFactory
    {
        protected GroupInfo CreateGroup(GroupId groupId, GroupId parent, String name, WorkstationFilter filter)
        {
            return new GroupInfo(groupId, parent, name, filter);
        }

        /// <summary>
        /// A new group under the group of the given product, whose id is the product's guid.
        /// </summary>
        public GroupInfo CreateProductGroup(ProductId product, String name, WorkstationFilter filter)
        {
            return CreateGroup(new GroupId(), new GroupId(product.Guid), name, filter);
        }

        public abstract Clause CreateBoolClause(StatusItemId statusItem, EClauseOperations operation, bool comparisonValue);
        public abstract Clause CreateStringClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options);
        public abstract Clause CreateRegExpClause(StatusItemId statusItem, EClauseOperations operation, string comparisonValue, EStringCompareOptions options);
        public abstract Clause CreateDateTimeClause(StatusItemId statusItem, EClauseOperations operation, DateTime comparisonValue);
        public abstract Clause CreateDateTimeRelativeClause(StatusItemId statusItem, EClauseOperations operation, TimeSpan relativeRange);
        public abstract Clause CreateIntClause(StatusItemId statusItem, EClauseOperations operation, long comparisonValue);
        public abstract Clause CreateDecimalClause(StatusItemId statusItem, EClauseOperations operation, double comparisonValue);
        public abstract Clause CreateVersionClause(StatusItemId statusItem, EClauseOperations operation, VersionNumber comparisonValue);
        public abstract Clause CreateProductClause(ProductId product, EClauseOperations operation);
        public abstract Clause CreateActionClause(ActionId action, TimeSpan timeRange, EWksState workstationState);
        public abstract Clause CreateActionClause(ActionId action, TimeSpan timeRange);
        public abstract Clause CreateTaskClause(TaskId task, EWksState workstationState);
        public abstract Clause CreateTaskClause(TaskId task);
        public abstract Clause CreateLogEventClause(List<ProductEventId> logEvents, TimeSpan timeRange);
        public abstract Clause CreateNotClause(Clause clause);
        public abstract PublicRule CreatePublicRule();
        public abstract Rule CreateRule();
        public abstract WorkstationFilter CreateFilter();
    }
}
