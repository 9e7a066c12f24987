using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests
{
    public class ConsoleCommonIdTests
    {
        [Fact]
        public void IdsOfOneKindCompareByGuidAndKindsStayApart()
        {
            var guid = Guid.NewGuid().ToString();
            var a = new LdapGroupId(guid);
            var b = new LdapGroupId(guid);

            Assert.True(a == b);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a == new LdapGroupId());
            Assert.False(a.Equals(new ServerId(guid)));
            Assert.NotEqual(new LockId(), new LockId());
            Assert.Equal(guid, a.ToString());
        }

        [Fact]
        public void GuidSetThroughPrivateFieldIsTheIdsValue()
        {
            // Rule and file events fill an id this way (GetField("m_Guid") on UniqueId).
            var guid = Guid.NewGuid();
            var id = new LockId();
            typeof(UniqueId).GetField("m_Guid", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(id, guid);

            Assert.Equal(guid.ToString(), id.ToString());
        }

        [Fact]
        public void IdsSurviveBinaryAndDataContractSerialization()
        {
            var id = new LdapGroupId(Guid.NewGuid().ToString());
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, id);
            stream.Position = 0;
            Assert.Equal(id, new BinaryFormatter().Deserialize(stream));

            var serverId = new ServerId(Guid.NewGuid());
            var dcs = new DataContractSerializer(typeof(ServerId));
            stream = new MemoryStream();
            dcs.WriteObject(stream, serverId);
            stream.Position = 0;
            Assert.Equal(serverId, dcs.ReadObject(stream));
        }

        [Fact]
        public void NewServerIdIsEmptyUntilKnown()
        {
            Assert.True(new ServerId().Equals(Guid.Empty));
            Assert.False(new ServerId(Guid.NewGuid()).Equals(Guid.Empty));
        }
    }

    public class ConsoleCommonTracingTests : IDisposable
    {
        private const string TracingKey = "SOFTWARE\\Obvilix\\Core Console\\Tracing";
        private readonly StringWriter m_output = new StringWriter();
        private readonly TextWriterTraceListener m_listener;
        private readonly string m_product = "TestProduct" + Guid.NewGuid().ToString("N");

        public ConsoleCommonTracingTests()
        {
            m_listener = new TextWriterTraceListener(m_output);
            Trace.Listeners.Add(m_listener);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(m_listener);
            Registry.CurrentUser.DeleteSubKeyTree(TracingKey + "\\" + m_product, false);
        }

        private string Output
        {
            get { m_listener.Flush(); return m_output.ToString(); }
        }

        [Fact]
        public void WarningsAndErrorsAreWrittenEvenWithTracingOff()
        {
            var tracer = new Tracing(m_product, "Module");

            tracer.Trace("quiet {0}", 1);
            tracer.Warning("careful {0}", 2);
            tracer.Error("failed", new InvalidOperationException("boom"));
            tracer.Assert(false, "broken");

            Assert.DoesNotContain("quiet", Output);
            Assert.Contains("[Module  ] WARNING: careful 2", Output);
            Assert.Contains("ERROR: failed", Output);
            Assert.Contains("EXCEPTION MESSAGE: boom", Output);
            Assert.Contains("ASSERT FAILED", Output);
        }

        [Fact]
        public void DataStoreExceptionWithBracesIsLogged()
        {
            var ex = new DataStoreException("no row for {id}") { FILENAME = "{file}.cs" };

            new Tracing(m_product, "Module").Error("failed", ex);

            Assert.Contains("ERROR: failed", Output);
            Assert.Contains("DataStoreException.FILENAME: {file}.cs", Output);
            Assert.Contains("DataStoreException.ORIGINALDESCRIPTION: no row for {id}", Output);
        }

        [Fact]
        public void TraceIsWrittenWhenTheRegistryTurnsTheModuleOn()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(TracingKey))
            {
                key.SetValue("EnableTracing", "true");
            }
            using (var key = Registry.CurrentUser.CreateSubKey(TracingKey + "\\" + m_product))
            {
                key.SetValue("On", "True");
                key.SetValue("Off", "false");
            }

            new Tracing(m_product, "On").Trace("shown {0}", 1);
            new Tracing(m_product, "Off").Trace("hidden");

            Assert.Contains("[On      ] TRACE: shown 1", Output);
            Assert.DoesNotContain("hidden", Output);
        }
    }

    public class ConsoleCommonSettingsTests
    {
        public class TestSettings : XmlSerializerBase
        {
            public TimeSpan Period { get; set; }
            public Dictionary<string, string> LastFired { get; set; }
            public TestNested Nested { get; set; }
            public Dictionary<string, TestNested> Columns { get; set; }
            [XmlElement(ElementName = "Secret")]
            [NoEvaluate]
            public byte[] EncryptedSecret { get; set; }
            [XmlIgnore]
            public string Ignored { get; set; }

            public TestSettings()
            {
                LastFired = new Dictionary<string, string>();
                Columns = new Dictionary<string, TestNested>();
                Nested = new TestNested();
            }
        }

        public class TestNested : XmlSerializerBase
        {
            public bool Enabled { get; set; }
        }

        private static TestSettings RoundTrip(string xml)
        {
            return (TestSettings)new XmlSerializer(typeof(TestSettings)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void SettingsReadBackEqualAndSkipUnknownElements()
        {
            var settings = new TestSettings { Period = TimeSpan.FromMinutes(90), Ignored = "x" };
            settings.LastFired["alert"] = "2020-01-01";
            settings.Nested.Enabled = true;
            settings.Columns["Name"] = new TestNested { Enabled = true };
            settings.EncryptedSecret = new byte[] { 1, 2, 3 };

            var writer = new StringWriter();
            new XmlSerializer(typeof(TestSettings)).Serialize(writer, settings);
            string xml = writer.ToString();
            Assert.Contains("<Secret value=\"AQID\" />", xml);
            Assert.DoesNotContain("Ignored", xml);

            var read = RoundTrip(xml.Replace("<Period ", "<Dropped>old</Dropped><Period "));
            Assert.Equal(TimeSpan.FromMinutes(90), read.Period);
            Assert.Equal("2020-01-01", read.LastFired["alert"]);
            Assert.True(read.Nested.Enabled);
            Assert.True(read.Columns["Name"].Enabled);
            Assert.Null(read.Ignored);
        }

        [Fact]
        public void ComparisonLeavesOutNoEvaluateProperties()
        {
            var a = new TestSettings { EncryptedSecret = new byte[] { 1 } };
            var b = new TestSettings { EncryptedSecret = new byte[] { 2 } };
            Assert.Equal(a, b);

            b.Nested.Enabled = true;
            Assert.NotEqual(a, b);
        }
    }

    public class ConsoleCommonResourceTests
    {
        [Fact]
        public void CoreResourcesHoldTheFormatsCallersFill()
        {
            var resources = new ResourceMgr("Obvilix.Console.Common.CoreResources", typeof(ResourceMgr).Assembly,
                                            new Tracing("Test", "Resources"));

            string message = string.Format(resources.GetString("tag_sncex_InvalidServerId"), "host1");
            Assert.Contains("host1", message);
            Assert.Contains("{1}", resources.GetString("tag_csc_VersionMismatch_OldServer"));
            Assert.NotNull(resources.GetObject("Banner"));

            // Every task failure code shows the text its Description key names.
            foreach (FieldInfo field in typeof(ETaskManagerActionFailureCode).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var key = ((System.ComponentModel.DescriptionAttribute)field.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false)[0]).Description;
                Assert.False(string.IsNullOrEmpty(resources.GetString(key)), key);
            }
            Assert.NotNull(resources.GetIcon("Uninstall"));
        }
    }

    public class AutoFilterTests
    {
        [Fact]
        public void SearchHintIsNotTheSearchText()
        {
            var box = new DataGridViewAutoFilter.SearchTextBox { InactiveText = "Search here" };
            int changes = 0;
            box.TextChanged += (s, e) => changes++;

            Assert.Equal("", box.Text);
            box.Text = "abc";
            Assert.Equal("abc", box.Text);
            box.Text = "";
            Assert.Equal("", box.Text);
            Assert.Equal(2, changes);
        }

        [Fact]
        public void GridSearchKeepsRowsContainingTheTextInAnyTextColumn()
        {
            var table = new System.Data.DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Path");
            table.Rows.Add("calc.exe", "C:\\Windows");
            table.Rows.Add("notepad.exe", "C:\\Tools[1]");
            table.Rows.Add("other", "D:\\");
            var source = new System.Windows.Forms.BindingSource { DataSource = table };
            var grid = new System.Windows.Forms.DataGridView { DataSource = source };

            DataGridViewAutoFilter.ExtensionMethods.FilterRows(grid, "EXE");
            Assert.Equal(2, source.Count);
            DataGridViewAutoFilter.ExtensionMethods.FilterRows(grid, "[1]");
            Assert.Equal(1, source.Count);
            DataGridViewAutoFilter.ExtensionMethods.FilterRows(grid, "");
            Assert.Equal(3, source.Count);
        }
    }
}
