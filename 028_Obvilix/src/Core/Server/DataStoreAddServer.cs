/*
 * Decorates a computed status store so the two recent-status queries return their table with an
 * extra string column holding this server's id, then rewrap the table as a DSAHStatusDataResult.
 */
using System;
using System.Linq;
using System.Data;

namespace Obvilix.Core.Server
{
    using Obvilix.Console.DataStore;
    using Obvilix.Console.SDK.Datastore;
    using Obvilix.Server.Common;

    class DataStoreAddServer : DataStoreAccessDecorator
    {
        public DataStoreAddServer(ComputedStatusDataStoreAccess dsa) : base(dsa)
        {
        }

        public override StatusDataResult GetStatusDataRecent()
        {
            var dt = base.GetStatusDataRecent().DataTable;
            AddServerId(dt);
            return new DSAHStatusDataResult(dt);
        }
        public override StatusDataResult GetStatusDataRecent2(params Obvilix.Console.SDK.StatusItemId[] prm)
        {
            var dt = base.GetStatusDataRecent2(prm).DataTable;
            AddServerId(dt);
            return new DSAHStatusDataResult(dt);
        }

        private void AddServerId(DataTable table)
        {
            var serverIdcolumnName = "tblB6267655_C0DE_4057_B801_F9FF8612A9C9_Status_ServerId";
            // If the column already exists, the table is left as it is and keeps any values it
            // holds; otherwise every current row gets the ServerId from ServerConfig as a string.
            if (!table.Columns.Contains(serverIdcolumnName))
            {
                table.Columns.Add(serverIdcolumnName, typeof(string));
                foreach (DataRow row in table.Rows)
                {
                    row[serverIdcolumnName] = (ServerConfig.Instance.ServerId).ToString();
                }
            }
        }
    }
}
