using System;
using System.IO;
using System.Linq;
using Obvilix.Common.ServiceInfrastructure;
using Obvilix.Console.Common;
using Obvilix.Console.DataStore;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Console.SDK;
using Obvilix.Server.Core;
using Xunit;

namespace Obvilix.Tests
{
    /// <summary>
    /// The event receiver's message parsing and queue, and the core server's long-poll events.
    /// </summary>
    public class CoreServerTests
    {
        private const string Wks = "11111111-2222-3333-4444-555555555555";
        private const string Product = "aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee";

        private static string StatusXml(string docVer)
        {
            return "<ProductStatusInfo docVer=\"" + docVer + "\"><wksId value=\"" + Wks + "\"/>" +
                   "<productId value=\"" + Product + "\">" +
                   "<statusItem id=\"Version\" type=\"string\" value=\"7.1\"/>" +
                   "<statusItem id=\"Count\" type=\"int32\" value=\"5\"/>" +
                   "</productId></ProductStatusInfo>";
        }

        [Fact]
        public void StatusReportBecomesOneMessagePerProductMarkedNotDiscovered()
        {
            var messages = new WorkstationMessageParser().ParseStatusMessages(StatusXml("1.0"));

            var status = Assert.Single(messages).Status;
            Assert.Equal(new WorkstationId(Wks), status.WorkstationId);
            var product = new ProductId(new Guid(Product));
            Assert.Equal("7.1", status[new StatusItemId(product, "Version")].Value);
            Assert.Equal(5, status[new StatusItemId(product, "Count")].Value);
            Assert.Equal(false, status[StatusItemIdConstants.IsDiscovered].Value);
        }

        [Fact]
        public void ReportsOfAnotherDocumentVersionAreRejected()
        {
            Assert.Throws<WorkstationMessageParseException>(() => new WorkstationMessageParser().ParseStatusMessages(StatusXml("2.0")));

            WorkstationId wksId;
            Assert.Throws<WorkstationMessageParseException>(() => new WorkstationMessageParser().ParseProductsInfo(
                "<CoreProductsInfo docVer=\"0.9\"><wksId value=\"" + Wks + "\"/><productsCodes value=\"\"/></CoreProductsInfo>", out wksId));
        }

        [Fact]
        public void ProductsInfoSkipsEmptyCodes()
        {
            WorkstationId wksId;
            var products = new WorkstationMessageParser().ParseProductsInfo(
                "<CoreProductsInfo docVer=\"1.0\"><wksId value=\"" + Wks + "\"/><productsCodes value=\"" + Product + ",," + Wks + "\"/></CoreProductsInfo>", out wksId);

            Assert.Equal(new WorkstationId(Wks), wksId);
            Assert.Equal(new[] { new ProductId(new Guid(Product)), new ProductId(new Guid(Wks)) }, products);
        }

        [Fact]
        public void QueueIsFirstInFirstOutHoldsOneLessThanItsCapacityAndSurvivesARestart()
        {
            var queue = new WorkstationMessageQueue(3);
            var first = new WorkstationMessageParser().ParseStatusMessages(StatusXml("1.0")).Single();
            queue.EnqueueMessage(first);
            queue.EnqueueMessage(new WorkstationMessage(new WorkstationStatus(new WorkstationId())));
            Assert.ThrowsAny<ConsoleException>(() => queue.EnqueueMessage(first));

            string file = Path.GetTempFileName();
            try
            {
                WorkstationMessageQueue.Save(queue, file);
                var loaded = WorkstationMessageQueue.Load(file);

                Assert.True(loaded.QueueNotEmptyEvent.WaitOne(0));
                var restored = loaded.DequeueMessage();
                Assert.Equal(first.WorkstationId, restored.WorkstationId);
                Assert.Equal(first.Status.StatusItems, restored.Status.StatusItems);
                loaded.DequeueMessage();
                Assert.True(loaded.QueueEmpty());
                Assert.ThrowsAny<ConsoleException>(() => loaded.DequeueMessage());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ACaughtUpConsoleWaitsForTheNextEventAndALateOneGetsWhatItMissed()
        {
            using (var events = new LongPollEventServer(TimeSpan.FromHours(1)))
            {
                events.Publish("GroupManager/Group", new ServerEventInfo());

                var waiting = events.BeginGetRecentEvents(1, 10, null, null);
                Assert.False(waiting.IsCompleted);

                events.Publish("AlertManager/Alert", new ServerEventInfo());
                Assert.True(waiting.IsCompleted);
                Assert.Equal(new[] { 1 }, events.EndGetRecentEvents(waiting));
                Assert.Equal("AlertManager/Alert", events.Get(1)["__name__"]);

                var late = events.BeginGetRecentEvents(0, 10, null, null);
                Assert.True(late.CompletedSynchronously);
                Assert.Equal(new[] { 0, 1 }, events.EndGetRecentEvents(late));
            }
        }
    }
}
