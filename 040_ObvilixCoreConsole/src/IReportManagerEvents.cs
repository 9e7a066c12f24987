/*
 * Declares two plain EventHandler events that an implementing class raises for subscribers.
 */
namespace Obvilix.Core.Console
{
    using System;
    using Obvilix.Console.SDK;


    public interface IReportManagerEvents
    {
        event EventHandler ReportNodeUpdated;

        event EventHandler RepositoryUpdated;
    }
}
