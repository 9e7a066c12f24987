using System.Data;
using System.Reflection;
using Obvilix.WakeupApi.WakeupApi;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The Wake-on-LAN API's lookups (050) filter the managed-workstation table with the caller's
    /// text inside quoted filter literals: that text must match as itself, never as filter syntax.
    /// </summary>
    public class WakeupApiFilterTests
    {
        static string Escape(string value, bool isLikePattern)
        {
            MethodInfo escape = typeof(WakeupApiImpl).GetMethod("EscapeFilterValue", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)escape.Invoke(null, new object[] { value, isLikePattern });
        }

        static DataTable Names(params string[] names)
        {
            var table = new DataTable();
            table.Columns.Add("MachineName", typeof(string));
            foreach (string name in names)
            {
                table.Rows.Add(name);
            }
            return table;
        }

        [Fact]
        public void AQuoteInANameMatchesItselfInAnEqualityFilter()
        {
            DataRow[] rows = Names("O'Brien", "Brien").Select("MachineName = '" + Escape("O'Brien", false) + "'");

            Assert.Equal(new object[] { "O'Brien" }, System.Array.ConvertAll(rows, r => r[0]));
        }

        [Fact]
        public void WildcardsInAPrefixMatchOnlyThemselves()
        {
            DataTable table = Names("PC%1-lab", "PC21-lab", "PC*1", "PCX1", "PC[1]");

            Assert.Equal(new object[] { "PC%1-lab" }, System.Array.ConvertAll(table.Select("MachineName like '" + Escape("PC%1", true) + "%'"), r => r[0]));
            Assert.Equal(new object[] { "PC*1" }, System.Array.ConvertAll(table.Select("MachineName like '" + Escape("PC*", true) + "%'"), r => r[0]));
            Assert.Equal(new object[] { "PC[1]" }, System.Array.ConvertAll(table.Select("MachineName like '" + Escape("PC[", true) + "%'"), r => r[0]));
        }
    }
}
