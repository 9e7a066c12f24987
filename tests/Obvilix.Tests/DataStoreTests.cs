using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Obvilix.Common.Groups;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;
using Obvilix.Console.SDK.Groups;
using Obvilix.Server.DBMaintenance;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The data layer's rules that need no database: merging status results of the persisted and
    /// computed stores (026), the data store service's status-flags query (026), the notification
    /// delayer, the stores built without notifications and the filtered store's recent results (026),
    /// event filter equality (026), the data store's encryption round trip (026) and the order of
    /// the database scripts (006).
    /// </summary>
    public class DataStoreTests
    {
        static readonly ProductId Product = new ProductId(new Guid("6f0b2c1e-3a4d-4e5f-8a9b-0c1d2e3f4a5b"));
        static readonly StatusItemId NameItem = new StatusItemId(Product, "Name", true);
        static readonly StatusItemId CpuItem = new StatusItemId(Product, "Cpu", true);
        static readonly WorkstationId W1 = new WorkstationId(new Guid("11111111-1111-1111-1111-111111111111"));
        static readonly WorkstationId W2 = new WorkstationId(new Guid("22222222-2222-2222-2222-222222222222"));

        static ComputedStatusDataStoreAccess Store(params WorkstationStatus[] status)
        {
            var store = new ComputedStatusDataStoreAccess(false);
            foreach (var s in status)
                store.UpdateStatus(s);
            return store;
        }

        static WorkstationStatus Status(WorkstationId wks, StatusItemId item, object value)
        {
            return new WorkstationStatus(wks, new List<StatusItem> { new StatusItem(item, value.GetType(), value) });
        }

        static object Value(StatusDataResult result, WorkstationId wks, StatusItemId item)
        {
            return result.Data[wks].GetStatusItemValue(item);
        }

        static DataTable Table(params object[] machineIds)
        {
            var table = new DataTable();
            table.Columns.Add("MachineId");
            table.PrimaryKey = new[] { table.Columns[0] };
            foreach (var id in machineIds)
                table.Rows.Add(id);
            return table;
        }

        [Fact]
        public void RecentStatusMerger_WithNoPersistedChanges_TakesStoredStatusOfComputedWorkstations()
        {
            var persisted = Store(Status(W1, NameItem, "one"), Status(W2, NameItem, "two"));
            var computed = Store(Status(W1, CpuItem, 10));
            var merger = new RecentStatusMerger(persisted, computed);

            var result = merger.Merge(new DSAHStatusDataResult(Table()), computed.GetStatusData(new List<WorkstationId> { W1 }));

            Assert.Equal(new[] { W1 }, result.Data.Keys.ToArray());
            Assert.Equal("one", Value(result, W1, NameItem));
            Assert.Equal("10", Value(result, W1, CpuItem).ToString());
        }

        [Fact]
        public void RecentStatusMerger_WithBothChanged_AddsComputedStatusToEveryChangedWorkstation()
        {
            var persisted = Store(Status(W1, NameItem, "one"), Status(W2, NameItem, "two"));
            var computed = Store(Status(W1, CpuItem, 10), Status(W2, CpuItem, 20));
            var merger = new RecentStatusMerger(persisted, computed);

            var result = merger.Merge(persisted.GetStatusData(new List<WorkstationId> { W2 }),
                                      computed.GetStatusData(new List<WorkstationId> { W1 }));

            Assert.Equal(2, result.Data.Count);
            Assert.Equal("one", Value(result, W1, NameItem));
            Assert.Equal("10", Value(result, W1, CpuItem).ToString());
            Assert.Equal("two", Value(result, W2, NameItem));
            Assert.Equal("20", Value(result, W2, CpuItem).ToString());
        }

        [Fact]
        public void RecentStatusMerger_WithNoComputedChanges_DropsRowsWithoutId()
        {
            var merger = new RecentStatusMerger(Store(), Store());

            var persistedRows = new DataTable();
            persistedRows.Columns.Add("MachineId");
            persistedRows.Rows.Add(W1.ToString());
            persistedRows.Rows.Add(DBNull.Value);

            var result = merger.Merge(new DSAHStatusDataResult(persistedRows), new DSAHStatusDataResult(Table()));

            Assert.Equal(1, result.DataTable.Rows.Count);
            Assert.Equal(W1.ToString(), result.DataTable.Rows[0]["MachineId"]);
            Assert.Throws<ArgumentNullException>(() => merger.Merge(null, new DSAHStatusDataResult(Table())));
        }

        [Fact]
        public void RecentStatusMerger_WithBothChanged_KeepsTheComputedValueOfAnItemInBoth()
        {
            var persisted = Store(Status(W1, CpuItem, 5));
            var computed = Store(Status(W1, CpuItem, 10));
            var merger = new RecentStatusMerger(persisted, computed);

            var result = merger.Merge(persisted.GetStatusData(new List<WorkstationId> { W1 }),
                                      computed.GetStatusData(new List<WorkstationId> { W1 }));

            Assert.Equal("10", Value(result, W1, CpuItem).ToString());
        }

        [Fact]
        public void StatusResultMerger_ReturnsTheOtherTableWhenOneIsEmpty()
        {
            var merger = new StatusResultMerger();
            var empty = new DSAHStatusDataResult(Table());
            var full = new DSAHStatusDataResult(Table(W1.ToString()));

            Assert.Same(full.DataTable, merger.Merge(empty, full).DataTable);
            Assert.Same(full.DataTable, merger.Merge(full, empty).DataTable);
            Assert.Throws<ArgumentNullException>(() => merger.Merge(full, null));
        }

        [Fact]
        public void StatusResultMerger_SecondResultOverwritesRowsOfTheSameWorkstation()
        {
            var first = Table(W1.ToString(), W2.ToString());
            first.Columns.Add("Value");
            first.Rows[0]["Value"] = "old";
            var second = first.Clone();
            second.Rows.Add(W1.ToString(), "new");

            var result = new StatusResultMerger().Merge(new DSAHStatusDataResult(first), new DSAHStatusDataResult(second));

            Assert.Equal(2, result.DataTable.Rows.Count);
            Assert.Equal("new", result.DataTable.Rows.Find(W1.ToString())["Value"]);
        }

        /// <summary>A wrapped store that finds W1 for any status flags.</summary>
        class FlagsStore : ComputedStatusDataStoreAccess
        {
            public FlagsStore() : base(false) { }

            public override StatusDataResult GetWorkstationsByCoreStatusFlags(int flags)
            {
                return new DSAHStatusDataResult(Table(W1.ToString()));
            }
        }

        [Fact]
        public void DataStoreAccessServer_GivesTheWorkstationsOfTheWrappedStoreForStatusFlags()
        {
            var server = new DataStoreAccessServer(new FlagsStore());

            DataTable result = server.GetWorkstationsByCoreStatusFlags(1).DataTable;

            Assert.Equal(1, result.Rows.Count);
            Assert.Equal(W1.ToString(), result.Rows[0]["MachineId"]);
        }

        [Fact]
        public void NotificationDelayer_NotificationDuringTheCallback_IsDeliveredAfterIt()
        {
            Type delayer = typeof(StatusResultMerger).Assembly.GetType("Obvilix.Console.DataStore.ConsoleDataStoreAccessEx_Delay+NotificationDelayer", true);
            object instance = null;
            int calls = 0;
            var second = new ManualResetEvent(false);
            DataStoreAccessHelper.DBChanged callback = (sender, args) =>
            {
                // The first callback gets a database change while it runs.
                if (Interlocked.Increment(ref calls) == 1)
                    delayer.GetMethod("Notify").Invoke(instance, null);
                else
                    second.Set();
            };
            instance = Activator.CreateInstance(delayer, null, 50, callback, EnterpiseNotification.StatusInsertUpdate);
            try
            {
                delayer.GetMethod("Notify").Invoke(instance, null);

                Assert.True(second.WaitOne(TimeSpan.FromSeconds(5)));
            }
            finally
            {
                ((IDisposable)instance).Dispose();
            }
        }

        /// <summary>The filtered store over a computed store, with the filter of no rules.</summary>
        class Filtered : ConsoleDataStoreAccessEx_Filter
        {
            public Filtered(bool enableNotification)
                : base(enableNotification, new GroupManagerFactoryBase(null, null, null).CreateFilter(), Store()) { }

            public Filtered(WorkstationFilter filter, DataStoreAccessHelper store) : base(false, filter, store) { }
        }

        /// <summary>A computed store that has switched W2 and then W1 to new ids.</summary>
        class SwitchesStore : ComputedStatusDataStoreAccess
        {
            public SwitchesStore() : base(true) { }

            public override RecentSwitchesIdResult GetRecentSwitchesId()
            {
                var table = new DataTable();
                table.Columns.Add("NewId");
                table.Columns.Add("OldId");
                table.Rows.Add(W2.ToString(), DBNull.Value);
                table.Rows.Add(W1.ToString(), DBNull.Value);
                return new DSAHRecentSwitchesResult(table);
            }
        }

        [Fact]
        public void FilteredStore_GivesRecentStatusAndSwitchesOfMatchingWorkstationsOnly()
        {
            var store = new SwitchesStore();
            store.UpdateStatus(new WorkstationStatus(W1, new List<StatusItem> { new StatusItem(CpuItem, StatusItemType._Int64, 7L) }));
            store.UpdateStatus(new WorkstationStatus(W2, new List<StatusItem> { new StatusItem(CpuItem, StatusItemType._Int64, 1L) }));
            var factory = new GroupManagerFactoryBase(null, null, null);
            var rule = factory.CreateRule();
            rule.Add(factory.CreateIntClause(CpuItem, EClauseOperations.GreaterThan, 5));
            WorkstationFilter filter = factory.CreateFilter();
            filter.AddRule(rule);
            var filtered = new Filtered(filter, store);

            Assert.Equal(new[] { W1 }, filtered.GetStatusDataRecent2().Data.Keys.ToArray());
            RecentSwitchesIdResult switches = filtered.GetRecentSwitchesId();
            Assert.Equal(new[] { W1 }, switches.Data.Keys.ToArray());
            Assert.Equal(W1.ToString(), switches.DataTable.Rows.Cast<DataRow>().Single()["NewId"]);
        }

        [Fact]
        public void FilteredStore_WithNotificationsDisabled_TakesAndDropsSubscriptions()
        {
            var filtered = new Filtered(false);
            DataStoreAccessHelper.DBChanged handler = (sender, args) => { };

            filtered.SubscribeToLksNotifications(handler, EnterpiseNotification.StatusInsertUpdate);
            filtered.UnsubscribeFromNotifications(handler);
        }

        [Fact]
        public void DataStoreAccess_WithNotificationsDisabled_GivesNoRecentStatus()
        {
            // A client that holds no status cache yet.
            var client = (DataStoreAccessClient)FormatterServices.GetUninitializedObject(typeof(DataStoreAccessClient));
            var store = new DataStoreAccess(false, client);

            Assert.Empty(store.GetStatusDataRecent().Data);
        }

        [Fact]
        public void EventFilterClause_EqualityIgnoresClauseIdAndWorkstationOrder()
        {
            var clause = new EventFilterClause(1, Product, 7, new List<WorkstationId> { W2, W1 });

            Assert.Equal(clause, new EventFilterClause(2, Product, 7, new List<WorkstationId> { W1, W2 }));
            Assert.NotEqual(clause, new EventFilterClause(1, Product, 8, new List<WorkstationId> { W1, W2 }));
            Assert.NotEqual(clause, new EventFilterClause(1, Product, 7, new List<WorkstationId> { W1 }));
            Assert.NotEqual(clause, new EventFilterClause(1, Product, 7, new List<WorkstationId> { W1, W1 }));
            Assert.False(clause.Equals(null));
        }

        [Fact]
        public void BasicEventFilter_EqualityIgnoresFilterIdAndClauseOrder()
        {
            Func<int, EventFilterClause> clause = id => new EventFilterClause(0, Product, id, new List<WorkstationId> { W1 });
            var filter = new BasicEventFilter(1, new List<EventFilterClause> { clause(5), clause(3) });

            Assert.Equal(filter, new BasicEventFilter(9, new List<EventFilterClause> { clause(3), clause(5) }));
            Assert.NotEqual(filter, new BasicEventFilter(1, new List<EventFilterClause> { clause(3) }));
            Assert.NotEqual(filter, new BasicEventFilter(1, new List<EventFilterClause> { clause(3), clause(6) }));
            Assert.True(new BasicEventFilter().Equals(new BasicEventFilter(4, null)));
        }

        [Fact]
        public void DataStoreCryptoHelper_DecryptsWhatItEncryptedAndRejectsCorruptData()
        {
            // The key's entropy is this console's guid, which ConsoleConfig sets up.
            if (!ConsoleConfig.InitializeDone)
                ConsoleConfig.Initialize();
            Type helper = typeof(StatusResultMerger).Assembly.GetType("Obvilix.Console.DataStore.DataStoreCryptoHelper", true);
            MethodInfo encrypt = helper.GetMethod("GetEncrypted", BindingFlags.Public | BindingFlags.Static);
            MethodInfo decrypt = helper.GetMethod("GetDecrypted", BindingFlags.Public | BindingFlags.Static);

            var encrypted = (byte[])encrypt.Invoke(null, new object[] { "Server=db;Password=secret" });
            var args = new object[] { encrypted, null };
            Assert.True((bool)decrypt.Invoke(null, args));
            Assert.Equal("Server=db;Password=secret", args[1]);
            Assert.DoesNotContain("secret", System.Text.Encoding.ASCII.GetString(encrypted));

            encrypted[encrypted.Length / 2] ^= 0xFF;
            args = new object[] { encrypted, "x" };
            Assert.False((bool)decrypt.Invoke(null, args));
            Assert.Null(args[1]);
            Assert.Null(encrypt.Invoke(null, new object[] { null }));
        }

        [Fact]
        public void DiscoverServers_WaitHandleTakenAfterCompletion_IsSignalled()
        {
            var discovery = new DiscoverServersAsyncResult(null, null);
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!discovery.IsCompleted && DateTime.Now < end)
                System.Threading.Thread.Sleep(100);

            Assert.True(discovery.IsCompleted);
            Assert.True(discovery.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void DBCommon_ScriptFiles_AreTheSqlFilesInNameOrder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obvilix-scripts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (string name in new[] { "020_Data.sql", "001_Tables.sql", "010_Views.sql", "readme.txt", "005_Old.SQL" })
                    File.WriteAllText(Path.Combine(dir, name), "SELECT 1");

                List<string> scripts = DBCommon.GetScriptFiles(dir);

                Assert.Equal(new[] { "001_Tables.sql", "010_Views.sql", "020_Data.sql" }, scripts.Select(Path.GetFileName).ToArray());
                Assert.Throws<ArgumentException>(() => DBCommon.GetScriptFiles(Path.Combine(dir, "missing")));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
