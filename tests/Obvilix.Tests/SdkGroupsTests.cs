using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Xunit;

namespace Obvilix.Tests
{
    public class SdkGroupsTests
    {
        static readonly ProductId Product = new ProductId(new Guid("11111111-2222-3333-4444-555555555555"));
        static readonly StatusItemId Item = new StatusItemId(Product, "Flags");

        // The groups part's clauses and rules derive from these bases; these two only open up
        // what the bases give their subclasses.
        [Serializable]
        class EqualsClause : Clause
        {
            public EqualsClause(EClauseOperations operation, object value) : base(Item, operation, value) { }
            public bool Performs(EClauseOperations operation) => PerformOperation(operation);
            public object Value(WorkstationStatus status) => GetValue(status);
            public override bool Evaluate(WorkstationStatus status) => Equals(GetValue(status), CompareValue);
        }

        [Serializable]
        class AllClausesRule : Rule
        {
            readonly RuleId m_Id = new RuleId();
            public override RuleId Id => m_Id;
            public override bool Evaluate(WorkstationStatus status)
            {
                foreach (Clause clause in this)
                    if (!clause.Evaluate(status))
                        return false;
                return true;
            }
        }

        static WorkstationStatus Status(object flags)
        {
            var items = new List<StatusItem>();
            if (flags != null)
                items.Add(new StatusItem(Item, typeof(int), flags));
            return new WorkstationStatus(new WorkstationId(Guid.NewGuid()), items);
        }

        [Fact]
        public void ClausePerformsEveryPartOfItsOperationAndNoOther()
        {
            var atLeast = new EqualsClause(EClauseOperations.GreaterThanEqualTo, 1);
            Assert.True(atLeast.Performs(EClauseOperations.Equals));
            Assert.True(atLeast.Performs(EClauseOperations.GreaterThan));
            Assert.False(atLeast.Performs(EClauseOperations.LessThan));
            Assert.False(atLeast.Performs(EClauseOperations.NotEquals));

            var notEquals = new EqualsClause(EClauseOperations.NotEquals, 1);
            Assert.True(notEquals.Performs(EClauseOperations.NotEquals));
            Assert.False(notEquals.Performs(EClauseOperations.Equals));

            // The callers' other names for the operations perform the same parts.
            var notOlder = new EqualsClause(EClauseOperations.NotOlderThan, 1);
            Assert.True(notOlder.Performs(EClauseOperations.Equals) && notOlder.Performs(EClauseOperations.Greater));
            Assert.True(new EqualsClause(EClauseOperations.NotContains, 1).Performs(EClauseOperations.NotEquals));
            Assert.False(new EqualsClause(EClauseOperations.Contains, 1).Performs(EClauseOperations.NotEquals));
        }

        [Fact]
        public void ClauseReadsItsStatusItemAndNullWhenTheWorkstationHasNone()
        {
            var clause = new EqualsClause(EClauseOperations.Equals, 64);
            Assert.Equal(64, clause.Value(Status(64)));
            Assert.Null(clause.Value(Status(null)));
        }

        [Fact]
        public void RuleKeepsOnlyTheWorkstationsThatPassAllItsClauses()
        {
            var rule = new AllClausesRule();
            rule.Add(new EqualsClause(EClauseOperations.Equals, 64));
            var pass = Status(64);
            var fail = Status(8);
            var none = Status(null);

            Assert.Equal(new[] { pass }, rule.Evaluate(new[] { fail, pass, none }).ToArray());
            Assert.Empty(new EqualsClause(EClauseOperations.Equals, 64).Evaluate(new[] { fail, none }));
        }

        [Fact]
        public void RuleSerializesWithItsIdAndClauses()
        {
            var rule = new AllClausesRule();
            var clause = new EqualsClause(EClauseOperations.Equals, 64);
            rule.Add(clause);

            // Saved groups go through the binary formatter, groups sent over WCF through the
            // data contract serializer; both must bring back the rule's id and clauses.
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, rule);
            stream.Position = 0;
            var saved = (Rule)formatter.Deserialize(stream);
            Assert.Equal(rule.Id, saved.Id);
            Assert.Equal(1, saved.Count);
            Assert.True(saved.Evaluate(Status(64)));

            var contract = new DataContractSerializer(typeof(Rule), new[] { typeof(AllClausesRule), typeof(EqualsClause) });
            stream = new MemoryStream();
            contract.WriteObject(stream, rule);
            stream.Position = 0;
            var sent = (Rule)contract.ReadObject(stream);
            Assert.Equal(rule.Id, sent.Id);
            Assert.Equal(1, sent.Count);
            Assert.False(sent.Evaluate(Status(8)));
        }

        [Fact]
        public void StoreNotificationNamesMeetTheFiveChangesTheStoresDispatch()
        {
            // The proxy and filter stores dispatch only LKSInsertUpdate, LKSDelete,
            // LogEventsInsert, LogEventsDelete and WorkstationIdChanged; every name subscribers
            // use must be one of these.
            Assert.Equal(EnterpiseNotification.LKSInsertUpdate, EnterpiseNotification.STATUS_INSERT_UPDATE);
            Assert.Equal(EnterpiseNotification.LKSInsertUpdate, EnterpiseNotification.UpdateWorkStatus);
            Assert.Equal(EnterpiseNotification.LKSDelete, EnterpiseNotification.DeleteWorkstations);
            Assert.Equal(EnterpiseNotification.LKSDelete, EnterpiseNotification.WorkstationStructureChanged);
            Assert.Equal(EnterpiseNotification.LogEventsInsert, EnterpiseNotification.LOG_COLLECTION_INSERT);
            Assert.Equal(EnterpiseNotification.WorkstationIdChanged, EnterpiseNotification.Table);
            // The resync the client fires after a status change must not be a status change again.
            Assert.NotEqual(EnterpiseNotification.StatusChanged, EnterpiseNotification.StatusChangeSyncEvent);
        }
    }
}
