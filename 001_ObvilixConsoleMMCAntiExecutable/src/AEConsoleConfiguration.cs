/*
 * Holds the serializable console settings for this product: the width and visibility of each
 * column in the central file list view and, per server name, a list of domain and user name
 * strings. The constructor fills in the defaults.
 */
using System;
using System.Collections.Generic;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable]
    public class AEConsoleConfiguration : ConsoleLoadinConfiguration
    {
        public Dictionary<string, ColumnInfo> CentralListFileViewColumnInfo { get; set; }

        // Server Name -> ( Domain and Username)
        public Dictionary<string, List<string>> ServerNameToUserNames { get; set; }

        /// <summary>
        /// Sets Product and starts with an empty server map and seven visible columns, each 120
        /// wide, keyed by the same text as their Name.
        /// </summary>
        public AEConsoleConfiguration()
        {
            Product = AELoadinConstants.AEProductId;
            ServerNameToUserNames = new Dictionary<string, List<string>>();
            
            //Create default File View Column info
            Dictionary<string, ColumnInfo> dictCentralListFileViewColumnInfo = new Dictionary<string, ColumnInfo>();
            string[] strColumnNames = { "FileName", "FileVersion", "Date", "Publishers", "ProductName", "Hash", "Comment" };

            foreach (string columnName in strColumnNames)
            {
                ColumnInfo objColumnInfo = new ColumnInfo();
                objColumnInfo.Name = columnName;
                objColumnInfo.Width = 120;
                objColumnInfo.Visible = true;
                // Dictionary.Add throws on a repeated key, so the column names in the array must
                // stay distinct.
                dictCentralListFileViewColumnInfo.Add(columnName, objColumnInfo);
            }
            CentralListFileViewColumnInfo = dictCentralListFileViewColumnInfo;
        }

    }


    [Serializable]
    public class ColumnInfo : XmlSerializerComparable
    {
        public string Name { get; set; }
        public int Width { get; set; }
        public Boolean Visible { get; set; }
    }
}
