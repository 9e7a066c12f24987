/*
 * Serializable holder of one report's string items; the constructor starts with an empty list.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public class ReportData
    {
        public List<string> reportItemList;
        public ReportData() { reportItemList = new List<string>(); }
    }
}
