using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Xml.Linq;
using Obvilix.Console.MMC.AntiExecutable;
using Xunit;

namespace Obvilix.Tests
{
    public class AntiExecutableTests
    {
        // The central list's Add jobs turn the scanner's ECL output into items.
        [Fact]
        public void EclScanOutput_GivesOneItemPerItemElement_NamedAfterItsPath()
        {
            MethodInfo parse = typeof(CentralListPublishersDlg).GetMethod("GetECLItemsFromXML", BindingFlags.NonPublic | BindingFlags.Static);
            string ecl = "<ECL><ITEMS>"
                       + "<ITEM><TRUSTED>1</TRUSTED><SIGNATURE>AB12</SIGNATURE><PATHNAME>C:\\Tools\\run.exe</PATHNAME><DATE>03/04/2020 10:11:12</DATE><PUBLISHER>Acme</PUBLISHER></ITEM>"
                       + "<ITEM><SIGNATURE>CD34</SIGNATURE><PATHNAME>lib.dll</PATHNAME></ITEM>"
                       + "</ITEMS></ECL>";

            var items = (List<ECLItem>)parse.Invoke(null, new object[] { ecl });
            var empty = (List<ECLItem>)parse.Invoke(null, new object[] { "" });

            Assert.Equal(2, items.Count);
            Assert.True(items[0].Trusted);
            Assert.Equal("AB12", items[0].Signature);
            Assert.Equal(new DateTime(2020, 3, 4, 10, 11, 12), items[0].DateAdded);
            Assert.Equal("Acme", items[0].Publisher);
            Assert.False(items[1].Trusted);
            Assert.Equal("lib.dll", items[1].FileName);
            Assert.Empty(empty);
        }

        // The maintenance-mode import reads the agent's XML through these rules.
        [Fact]
        public void ElementValue_FollowsPaths_ReadsAgentFormats_AndDefaultsOnFailure()
        {
            XElement root = XElement.Parse("<R><A><B>7</B></A><F>0</F><D>12/31/2021 23:59:58</D><X>not a number</X></R>");

            Assert.Equal(7, root.ElementValue<int>("A/B"));
            Assert.False(root.ElementValue<bool>("F"));
            Assert.Equal(new DateTime(2021, 12, 31, 23, 59, 58), root.ElementValue<DateTime>("D"));
            Assert.Equal(0, root.ElementValue<int>("X"));
            Assert.Null(root.ElementValue<string>("A/Missing"));
        }

        // Rules get their file or publisher by this classification when they are loaded.
        [Fact]
        public void PolicyRule_PatternsBetweenPublisherAndFolder_AreFileRules()
        {
            Func<RuleTypes, PolicyRule> rule = t => new PolicyRule { RulePattern = (int)t };

            Assert.True(rule(RuleTypes.File).IsFileRule);
            Assert.True(rule(RuleTypes.PublisherProductFileVersion).IsFileRule);
            Assert.True(rule(RuleTypes.Publisher).IsPublisherRule);
            Assert.False(rule(RuleTypes.Publisher).IsFileRule);
            Assert.True(rule(RuleTypes.Folder).IsFolderRule);
            Assert.False(rule(RuleTypes.Folder).IsFileRule);
        }

        // Every dialog reads its texts and images through AEResourceManager.
        [Fact]
        public void Resources_HoldTheStringsFormatsAndImagesTheDialogsRead()
        {
            AEResourceManager.Initialize("Obvilix.Console.MMC.AntiExecutable.AEResources", typeof(AEResourceManager).Assembly);

            Assert.False(string.IsNullOrEmpty(AEResourceManager.GetString("tag_common_Please_Wait")));
            Assert.Contains("user", string.Format(AEResourceManager.GetString("tag_column_Comment"), "user", "today"));
            Assert.Equal("ANTIEXECUTABLECONFIG", XDocument.Parse(AEResourceManager.GetString("AEConfig")).Root.Name.LocalName);
            Assert.IsType<Icon>(AEResourceManager.GetObject("Allow"));
        }
    }
}
