using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zip;
using Obvilix.Console.Common;
using Obvilix.Console.MMC;
using Obvilix.Console.SDK;
using Obvilix.Core.Console;
using Xunit;

namespace Obvilix.Tests
{
    public class ConsoleMmcTests
    {
        /// <summary>The console's alert cache (AlertsManagerClient's private AlertsCache), through its own members.</summary>
        private sealed class AlertCache
        {
            private readonly object m_Cache = Activator.CreateInstance(
                typeof(CoreServiceClient).Assembly.GetType("Obvilix.Console.MMC.AlertsManagerClient+AlertsCache", true));

            private object Call(string method, object arg)
            {
                return m_Cache.GetType().GetMethod(method).Invoke(m_Cache, new[] { arg });
            }

            public void Add(Alert alert) { Call("CacheAlert", alert); }
            public Alert Get(long id) { return (Alert)Call("GetAlert", new AlertId(id)); }
            public List<AlertId> Update(AlertEvent e) { return ((IEnumerable<AlertId>)Call("Update", e)).ToList(); }
        }

        private static Alert NewAlert(long id, params WorkstationId[] workstations)
        {
            var info = new AlertInfo(new AlertModelId(ObvilixCoreConstants.CoreLoadinProductId, 1), workstations.ToList(), "alert");
            return new Alert(new AlertId(id), info, DateTime.Now);
        }

        [Fact]
        public void DeletedWorkstationsShrinkCachedAlertsOrDropThem()
        {
            WorkstationId a = new WorkstationId(), b = new WorkstationId(), c = new WorkstationId();
            var cache = new AlertCache();
            Alert shared = NewAlert(1, a, b, c);
            shared.Status = Alert.EStatus.Acknowledged;
            cache.Add(shared);
            cache.Add(NewAlert(2, b));

            var updated = cache.Update(new AlertEvent(AlertEvent.EAlertEventType.DeletedWorkstations, new List<WorkstationId> { b }));

            Assert.Equal(new[] { new AlertId(1) }, updated);
            Assert.Equal(new[] { a, c }, cache.Get(1).Info.WorkstationIds);
            Assert.Equal(Alert.EStatus.Acknowledged, cache.Get(1).Status);
            Assert.Null(cache.Get(2));
        }

        [Fact]
        public void StatusEventsChangeOnlyCachedAlertsOtherEventsDropThem()
        {
            var cache = new AlertCache();
            cache.Add(NewAlert(1, new WorkstationId()));
            cache.Add(NewAlert(2, new WorkstationId()));

            var updated = cache.Update(new AlertEvent(AlertEvent.EAlertEventType.Status,
                new List<AlertId> { new AlertId(1), new AlertId(9) }, null, Alert.EStatus.Closed));
            Assert.Equal(new[] { new AlertId(1) }, updated);
            Assert.Equal(Alert.EStatus.Closed, cache.Get(1).Status);
            Assert.Null(cache.Get(9));

            Assert.Empty(cache.Update(new AlertEvent(AlertEvent.EAlertEventType.DeleteAlert, new List<AlertId> { new AlertId(2) }, null, null)));
            Assert.Null(cache.Get(2));
            Assert.NotNull(cache.Get(1));
        }

        [Fact]
        public void ConnectStatusFoldsInTheLoadinShareAndRejectsOvercompletion()
        {
            var status = new CoreServiceConnectStatus();
            status.AddWork(3);
            status.LoadinStatus.AddWork(2);
            status.Message = "Connecting";
            Assert.Equal("Connecting", status.Message);
            status.LoadinStatus.Message = "Core";

            Assert.Equal(5, status.TotalWork);
            Assert.Equal("Connecting: Core", status.Message);
            status.CompleteWork(3);
            Assert.Equal(2, status.WorkRemaining);
            status.LoadinStatus.Cancel();
            Assert.True(status.Cancelled);
            Assert.ThrowsAny<Exception>(() => status.CompleteWork(3));
        }

        [Fact]
        public void LoadinVersionMismatchTellsWhichSideIsBehind()
        {
            var mismatch = new LoadinVersionMismatchException();
            Assert.False(mismatch.ShouldThrow);

            // Cached (console) version 3.2 against 3.1 on the server: the server is behind.
            mismatch.Add(null, new VersionNumber(3, 2, 0, 0, 0), new VersionNumber(3, 1, 0, 0, 0));
            Assert.True(mismatch.ShouldThrow);
            Assert.True(mismatch.ServerNeedsUpgrade);
            Assert.False(mismatch.ConsoleNeedsUpgrade);
        }

        [Fact]
        public void ReportNamesMapReadsOnlyAPlainStringDictionary()
        {
            // The names map in an extracted report's folder, as ExtractReport reads it.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                var manager = FormatterServices.GetUninitializedObject(typeof(ReportManager));
                MethodInfo read = typeof(ReportManager).GetMethod("GetFileNamesMap", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                Func<Dictionary<string, string>, Dictionary<string, string>> roundTrip = map =>
                {
                    using (var file = File.Create(Path.Combine(dir, "FileNamesMap.bin")))
                        new BinaryFormatter().Serialize(file, map);
                    return (Dictionary<string, string>)read.Invoke(manager, new object[] { dir });
                };

                Assert.Equal("a b.htm", roundTrip(new Dictionary<string, string> { { "1F.htm", "a b.htm" } })["1F.htm"]);
                // Any type beyond the map's own, here its comparer, is refused.
                Assert.Null(roundTrip(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) { { "1F.htm", "a b.htm" } }));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileAddedToAReportWhoseNamesMapIsUnreadableGetsANewMap()
        {
            // AddFile's step for a file whose name is escaped in the report's archive.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            try
            {
                var manager = FormatterServices.GetUninitializedObject(typeof(ReportManager));
                typeof(ReportManager).GetField("m_Tracer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, new Tracing("CoreConsole", "ReportManager"));
                string report = Path.Combine(dir, "report.zip");
                using (var zip = new ZipFile())
                {
                    zip.AddEntry("FileNamesMap.bin", new byte[] { 1, 2, 3 });
                    zip.Save(report);
                }
                using (var zip = ZipFile.Read(report))
                {
                    var updated = typeof(ReportManager).GetMethod("UpdateFileNamesMap", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(manager, new object[] { "2A.htm", "a b.htm", zip, dir });
                    Assert.True((bool)updated);
                    zip.Save();
                }
                using (var zip = ZipFile.Read(report))
                {
                    var map = new MemoryStream();
                    zip["FileNamesMap.bin"].Extract(map);
                    map.Position = 0;
                    Assert.Equal("a b.htm", ((Dictionary<string, string>)new BinaryFormatter().Deserialize(map))["2A.htm"]);
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
