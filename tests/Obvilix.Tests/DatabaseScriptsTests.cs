using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Obvilix.Server.DBMaintenance;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The create scripts of the operational and reporting databases (006 DBCommon, 007 DBCreate):
    /// found where DBCommon looks, and holding every table and column that the code's SQL names.
    /// With them, the upgrade (020) on a version query that fails.
    /// SQL Server can't run here, so the scripts are read, not run.
    /// </summary>
    public class DatabaseScriptsTests
    {
        static readonly RegexOptions I = RegexOptions.IgnoreCase;

        static string ScriptOf(string database)
        {
            // The list DBCreate runs: every .sql file of the folder for ObvilixCore, the first one
            // for ObvilixCoreReporting.
            List<string> files = DBCommon.GetScriptFiles(DBCommon.DBCreateScriptsPath + database);
            Assert.NotEmpty(files);
            return string.Join("\n", files.Take(database == "ReportingDatabase" ? 1 : files.Count).Select(File.ReadAllText));
        }

        [Fact]
        public void CreateScripts_StandWhereDBCreateLooks_AndMakeTheTableItChecks()
        {
            string core = ScriptOf("OperationalDatabase");
            Assert.Contains("tbl_Alerts", Tables(core).Keys);
            Assert.Matches(new Regex(@"USE \[ObvilixCore\]"), core);

            Assert.Matches(new Regex(@"CREATE DATABASE \[ObvilixCoreReporting\]"), ScriptOf("ReportingDatabase"));
        }

        [Fact]
        public void CreateScripts_HoldEveryTableAndColumnTheCodesSqlNames()
        {
            var scripts = new Dictionary<string, Dictionary<string, HashSet<string>>>
            {
                { "ObvilixCore", Tables(ScriptOf("OperationalDatabase")) },
                { "ObvilixCoreReporting", Tables(ScriptOf("ReportingDatabase")) },
            };
            var missing = new List<string>();
            int named = 0;
            foreach (string file in Directory.GetFiles(TestPaths.Root, "*.cs", SearchOption.AllDirectories))
            {
                string part = Regex.Match(file, @"[\\/](0\d\d_[^\\/]+)[\\/]src[\\/]").Groups[1].Value;
                if (part.Length == 0)
                    continue;
                // 025's procedures and 001's Anti-Executable SQL run on the reporting database,
                // the rest on ObvilixCore.
                var tables = scripts[part.StartsWith("025_") || part.StartsWith("001_") ? "ObvilixCoreReporting" : "ObvilixCore"];
                foreach (var use in SqlNames(File.ReadAllText(file)))
                {
                    named++;
                    if (!tables.ContainsKey(use.Key))
                        missing.Add(part + ": table " + use.Key);
                    else if (use.Value != null && !tables[use.Key].Contains(use.Value))
                        missing.Add(part + ": column " + use.Key + "." + use.Value);
                }
            }
            Assert.True(named > 100, "Too few SQL names found in the sources: " + named);
            Assert.True(missing.Count == 0, "Not in the create scripts: " + string.Join("; ", missing.Distinct()));
        }

        /// <summary>Notes the version an upgrade would start from instead of running its scripts.</summary>
        class RecordingUpgrade : DBUpgrade
        {
            public string From;
            public RecordingUpgrade(string connStr) : base(connStr) { }
            protected override void DoUpgrade(string fromVersion, string toVersion) { From = fromVersion; }
        }

        [Fact]
        public void AFailedVersionQuery_IsReported_AndRerunsNoUpgradeScripts()
        {
            // Nothing listens on port 1, so the version query fails with a SqlException, as it
            // would on a refused login or a timeout. Enlist=false: the pool does not look at the
            // test thread's ambient transaction, which Mono can leave behind completed.
            var upgrade = new RecordingUpgrade("Data Source=127.0.0.1,1;Connect Timeout=2;Enlist=false;User ID=sa;Password=x");
            Assert.Throws<SqlException>(() => upgrade.HandleUpgrades());
            Assert.Null(upgrade.From);
        }

        /// <summary>The tables a script creates, with their columns.</summary>
        static Dictionary<string, HashSet<string>> Tables(string script)
        {
            var tables = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (Match table in Regex.Matches(script, @"CREATE TABLE \[?(\w+)\]?\s*\((.*?)\n\);", RegexOptions.Singleline))
            {
                tables[table.Groups[1].Value] = new HashSet<string>(
                    from Match column in Regex.Matches(table.Groups[2].Value, @"^\s*\[?(\w+)\]?\s+\w", RegexOptions.Multiline)
                    where !column.Groups[1].Value.Equals("CONSTRAINT", StringComparison.OrdinalIgnoreCase)
                    select column.Groups[1].Value, StringComparer.OrdinalIgnoreCase);
            }
            return tables;
        }

        /// <summary>
        /// Table (column null) and table-column pairs named by the SQL in a source file's string
        /// literals: tables after FROM/JOIN/INTO/UPDATE/DELETE, INSERT column lists, columns
        /// qualified by a table or by its alias, and columns of statements on one table alone.
        /// The Anti-Executable's own tables (tbl_AE_) come from its own script.
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> SqlNames(string source)
        {
            List<string> literals = Literals(source).Select(l => Regex.Replace(l, @"'[^']*'", "''")).ToList();
            string all = string.Join(" ", literals);
            literals = literals.Where(l => Regex.IsMatch(l, @"\btbl_\w", I) && Regex.IsMatch(l, @"\b(SELECT|INSERT|UPDATE|DELETE|FROM|JOIN)\b", I)).ToList();
            Func<string, bool> ours = t => t.StartsWith("tbl_", StringComparison.OrdinalIgnoreCase) && !t.StartsWith("tbl_AE_", StringComparison.OrdinalIgnoreCase);
            const string Keywords = "^(WHERE|ON|INNER|LEFT|RIGHT|OUTER|FULL|JOIN|SET|VALUES|OUTPUT|ORDER|GROUP|WITH|AS|SELECT|UNION|DEFAULT|IN|AND|OR|GO|END|BEGIN|WHEN|THEN|ELSE|FROM|INTO|WHERE|IF|EXISTS|NOT|DROP|CASE)$";

            foreach (Match m in Regex.Matches(all, @"\b(?:FROM|JOIN|INTO|UPDATE|DELETE|INSERT)\s+(?:\[dbo\]\.)?\[?(tbl_\w+)\]?", I))
                if (ours(m.Groups[1].Value))
                    yield return new KeyValuePair<string, string>(m.Groups[1].Value, null);

            foreach (Match m in Regex.Matches(all, @"\bINSERT\s+(?:INTO\s+)?(?:\[dbo\]\.)?\[?(tbl_\w+)\]?\s*\(([^)]*)\)", I))
                if (ours(m.Groups[1].Value))
                    foreach (string column in m.Groups[2].Value.Split(','))
                        yield return new KeyValuePair<string, string>(m.Groups[1].Value, column.Trim().Trim('[', ']'));

            foreach (string literal in literals)
            {
                var aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match m in Regex.Matches(literal, @"\[?(tbl_\w+)\]?(?:\s+AS)?\s+([A-Za-z]\w*)\b", I))
                    if (!Regex.IsMatch(m.Groups[2].Value, Keywords, I))
                        aliases[m.Groups[2].Value] = m.Groups[1].Value;
                foreach (Match m in Regex.Matches(literal, @"\[?\b(\w+)\]?\.\[?(\w+)\b", I))
                {
                    string table = m.Groups[1].Value.StartsWith("tbl_", StringComparison.OrdinalIgnoreCase) ? m.Groups[1].Value
                                 : aliases.ContainsKey(m.Groups[1].Value) ? aliases[m.Groups[1].Value] : null;
                    if (table != null && ours(table))
                        yield return new KeyValuePair<string, string>(table, m.Groups[2].Value);
                }

                // A statement on one table alone: its select list and the columns it compares
                // with or sets to a parameter.
                var named = Regex.Matches(literal, @"\btbl_\w+", I).Cast<Match>().Select(m => m.Value).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                if (named.Count != 1 || !ours(named[0]) || Regex.IsMatch(literal, @"(FROM|JOIN|INTO|UPDATE)\s+[#@{(]|\bJOIN\b|\.", I))
                    continue;
                foreach (Match m in Regex.Matches(literal, @"(?<![@\w])\[?(\w+)\]?\s*(?:=|<>|<=|>=|<|>)\s*@", I))
                    yield return new KeyValuePair<string, string>(named[0], m.Groups[1].Value);
                foreach (Match m in Regex.Matches(literal, @"\bSELECT\s+(?:DISTINCT\s+)?([\w\s,\[\]]+?)\s+FROM\b", I))
                    foreach (string column in m.Groups[1].Value.Split(','))
                        if (Regex.IsMatch(column.Trim(), @"^\[?[A-Za-z]\w*\]?$"))
                            yield return new KeyValuePair<string, string>(named[0], column.Trim().Trim('[', ']'));
            }
        }

        /// <summary>The text of each C# string literal in a source, comments and chars left out.</summary>
        static IEnumerable<string> Literals(string source)
        {
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '/' && i + 1 < source.Length && source[i + 1] == '/')
                    i = source.IndexOf('\n', i) < 0 ? source.Length : source.IndexOf('\n', i);
                else if (c == '/' && i + 1 < source.Length && source[i + 1] == '*')
                    i = source.IndexOf("*/", i + 2, StringComparison.Ordinal) < 0 ? source.Length : source.IndexOf("*/", i + 2, StringComparison.Ordinal) + 2;
                else if (c == '\'')
                    i = source.IndexOf('\'', source[i + 1] == '\\' ? i + 3 : i + 2) + 1;
                else if (c == '"')
                {
                    bool verbatim = i > 0 && (source[i - 1] == '@' || (i > 1 && source[i - 2] == '@'));
                    var text = new StringBuilder();
                    for (i++; i < source.Length; i++)
                    {
                        if (verbatim && source[i] == '"' && i + 1 < source.Length && source[i + 1] == '"') { text.Append('"'); i++; }
                        else if (!verbatim && source[i] == '\\') { text.Append(source[++i] == 'n' ? '\n' : source[i]); }
                        else if (source[i] == '"') break;
                        else text.Append(source[i]);
                    }
                    i++;
                    yield return text.ToString();
                }
                else
                    i++;
            }
        }
    }
}
