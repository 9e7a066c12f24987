using System;
using System.Linq;

using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
    /// <summary>
    /// Implements the status notification logic from <see cref="DataStoreAccessProxy"/>
    /// </summary>
    public class DataStoreAccess : DataStoreAccessProxy
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DataStoreAccess"/> class.
        /// </summary>
        /// <param name="enableNotification">if set to <c>true</c> [enable notification].</param>
        internal DataStoreAccess(bool enableNotification) : this(enableNotification, null)
        {
        }

        /// <summary>
        /// Allows for the duplex/non duplex override for console and Manager app usage
        /// </summary>
        /// <param name="client"></param>
        /// <param name="enableNotification"></param>
        public DataStoreAccess(bool enableNotification, DataStoreAccessClient client)
            : base(enableNotification, client)
        {
        }

        #endregion
    }
}
