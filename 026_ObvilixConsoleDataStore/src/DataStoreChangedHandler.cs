using System;
using Obvilix.Console.SDK.Datastore;

namespace Obvilix.Console.DataStore
{
	/// <summary>
	/// A handler for notifications about operations in the data store.
	/// </summary>
	/// <param name="notifyType">The type of notification sent to the subscriber.</param>
	/// <param name="args">Event-specific arguments depending on <paramref name="notifyType">notifyType</paramref></param>
	internal delegate void DataStoreChangedHandler( EnterpiseNotification notifyType, ChangeEventArgs args );
} // namespace Obvilix.Console.DataStore
