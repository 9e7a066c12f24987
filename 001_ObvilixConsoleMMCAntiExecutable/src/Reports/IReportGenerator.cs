/*
 * Contract for a report: give its action info and convert an XML input file into XML, HTML or text
 * output files by path.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC.AntiExecutable;

namespace Obvilix.Console.MMC.AntiExecutable.Reports
{
	interface IReportGenerator
	{
		ActionInfo GetActionInfo();
        void ToXml(String XmlInputFile, String XmlOutputFile);
        void ToHtml(String XmlInputFile, String HtmlOutputFile);
        void ToText(String XmlInputFile, String TextOutputFile);
	}
}
