using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web.UI.WebControls;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.WakeupApi.WakeupApiService;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The Wake-on-LAN page's search filters (053 with the data store it queries, 026): the page's
    /// own check of an IP range, and the data store's checks that refuse a bad range or name before
    /// any SQL is sent.
    /// </summary>
    public class WebWakeupFilterTests
    {
        static bool PageAcceptsRange(string from, string to)
        {
            var page = new WebWOL._Default();
            SetField(page, "TextBoxMultiPurpose1", new TextBox { Text = from });
            SetField(page, "TextBoxMultiPurpose2", new TextBox { Text = to });
            MethodInfo check = typeof(WebWOL._Default).GetMethod("IPAddessesAreValid", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)check.Invoke(page, null);
        }

        static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        /// <summary>
        /// The data store's constructor opens the database, which is not here; the filter rules
        /// tested run before any connection, so the store is taken without it.
        /// </summary>
        static WebWakeupDataStoreAccess StoreWithoutDatabase()
        {
            var store = (WebWakeupDataStoreAccess)FormatterServices.GetUninitializedObject(typeof(WebWakeupDataStoreAccess));
            SetField(store, "m_tracing", new Tracing("CoreConsole", "WebWakeupDataStoreAccess"));
            return store;
        }

        [Fact]
        public void PageSearchesAnIpRangeOnlyWithinOneSixteenBitPrefix()
        {
            Assert.True(PageAcceptsRange("10.1.0.1", "10.1.3.200"));
            Assert.False(PageAcceptsRange("10.1.0.1", "10.2.0.1"));
            Assert.False(PageAcceptsRange("10.1.0", "10.1.0.9"));
        }

        [Fact]
        public void PageRefusesAnEmptyIpRangeSearch()
        {
            Assert.False(PageAcceptsRange("", ""));
            Assert.False(PageAcceptsRange("10.1.0.1", ""));
        }

        [Fact]
        public void StoreRefusesAReversedOrOutOfRangeIpRangeBeforeQuerying()
        {
            WebWakeupDataStoreAccess store = StoreWithoutDatabase();

            var reversed = Assert.Throws<DataStoreException>(() => store.GetManagedWorkstations(ManagedWksFiler.IPRange, "10.1.5.1", "10.1.4.1"));
            Assert.IsType<ArgumentException>(reversed.InnerException);
            var octet = Assert.Throws<DataStoreException>(() => store.GetManagedWorkstations(ManagedWksFiler.IPRange, "10.1.0.1", "10.1.0.256"));
            Assert.IsType<ArgumentException>(octet.InnerException);
        }

        [Fact]
        public void StoreRefusesANameLongerThan300CharactersBeforeQuerying()
        {
            var error = Assert.Throws<DataStoreException>(() => StoreWithoutDatabase().GetManagedWorkstations(ManagedWksFiler.WksName, new string('a', 301)));

            Assert.IsType<ArgumentException>(error.InnerException);
        }
    }

    /// <summary>
    /// The Wakeup API service (033 over 050) with its store unreachable: SQL Server is not here.
    /// </summary>
    public class WakeupApiStoreTests
    {
        [Fact]
        public void ServiceFindsNoWorkstationsWhenItsStoreCannotBeReached()
        {
            // The store reaches the database at its first use, not when the service is made; the
            // lookup takes the failed query as no workstations.
            Assert.Null(new WakeupApiService().GetAllWorkstations());
        }
    }
}
