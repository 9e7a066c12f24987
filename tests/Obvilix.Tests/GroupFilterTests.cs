using System;
using System.Collections.Generic;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// Group filters (036) on a set of workstations: the rules of a filter are alternatives, the
    /// clauses of a rule must all hold, and preconditions narrow the set first.
    /// </summary>
    public class GroupFilterTests
    {
        static readonly ProductId Product = new ProductId(Guid.NewGuid());
        static readonly StatusItemId Count = new StatusItemId(Product, "Count", true);
        static readonly StatusItemId Name = new StatusItemId(Product, "Name", true);
        static readonly GroupManagerFactoryBase Factory = new GroupManagerFactoryBase(null, null, null);

        static WorkstationStatus Workstation(long? count, string name)
        {
            var items = new List<StatusItem>();
            if (count.HasValue)
                items.Add(new StatusItem(Count, StatusItemType._Int64, count.Value));
            if (name != null)
                items.Add(new StatusItem(Name, StatusItemType._String, name));
            return new WorkstationStatus(new WorkstationId(), items);
        }

        static Rule RuleOf(params Clause[] clauses)
        {
            Rule rule = Factory.CreateRule();
            foreach (Clause clause in clauses)
                rule.Add(clause);
            return rule;
        }

        [Fact]
        public void RulesAreAlternativesAndTheClausesOfARuleMustAllHold()
        {
            WorkstationStatus alpha = Workstation(7, "ALPHA-1"), beta = Workstation(7, "beta"), one = Workstation(1, null), none = Workstation(null, "alpha");
            WorkstationFilter filter = Factory.CreateFilter();
            filter.AddRule(RuleOf(Factory.CreateIntClause(Count, EClauseOperations.GreaterThan, 5),
                                  Factory.CreateStringClause(Name, EClauseOperations.Equals, "alpha", EStringCompareOptions.IgnoreCase)));
            filter.AddRule(RuleOf(Factory.CreateIntClause(Count, EClauseOperations.Equals, 1)));

            List<WorkstationStatus> members = filter.Evaluate(new[] { alpha, beta, one, none });

            Assert.True(new HashSet<WorkstationStatus> { alpha, one }.SetEquals(members));
            Assert.Equal(FilterMatchReason.MatchesDynamically, filter.GetMatchReason(alpha.WorkstationId));
            Assert.Equal(FilterMatchReason.None, filter.GetMatchReason(beta.WorkstationId));
        }

        [Fact]
        public void PreconditionsNarrowTheWorkstationsBeforeTheRules()
        {
            WorkstationStatus alpha = Workstation(7, "alpha"), beta = Workstation(7, "beta");
            WorkstationFilter filter = Factory.CreateFilter();
            filter.AddPrecondition(RuleOf(Factory.CreateStringClause(Name, EClauseOperations.NotEquals, "beta", EStringCompareOptions.MatchWholeWord)));
            filter.AddRule(RuleOf(Factory.CreateIntClause(Count, EClauseOperations.GreaterThanEqualTo, 7)));

            Assert.Equal(new[] { alpha }, filter.Evaluate(new[] { alpha, beta }));
            Assert.False(filter.Evaluate(beta));
        }

        [Fact]
        public void AFilterWithoutRulesHasNoMembers()
        {
            Assert.Empty(Factory.CreateFilter().Evaluate(new[] { Workstation(7, "alpha") }));
        }
    }
}
