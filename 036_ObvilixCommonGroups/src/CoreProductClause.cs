/*
 * Product clause whose evaluation ignores the workstation status and returns whatever the base
 * PerformOperation yields for EClauseOperations.None.
 */
using System;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;

namespace Obvilix.Common.Groups
{
    [Serializable]
    internal class CoreProductClause : ProductClause
    {
        internal CoreProductClause(StatusItemId statusItem, EClauseOperations operation)
            : base(statusItem, operation)
        {
        }

        protected override bool EvaluateProductStatusItems(Obvilix.Console.SDK.WorkstationStatus status)
        {
            // None is passed here instead of the operation given to the constructor.
            return PerformOperation(EClauseOperations.None);
        }
    }
}
