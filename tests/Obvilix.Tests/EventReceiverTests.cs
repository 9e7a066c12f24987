using System;
using System.Diagnostics;
using System.Threading;
using Obvilix.Console.Common;
using Obvilix.Console.EventReceiver;
using Obvilix.Console.EventReceiverWebService;
using Obvilix.Console.SDK;
using Xunit;
using QueueingReceiver = Obvilix.Console.EventReceiverWebService.EventReceiver;
using ServiceReceiver = Obvilix.Console.EventReceiver.EventReceiver;

namespace Obvilix.Tests
{
    /// <summary>
    /// Workstation reports through the Event Receiver service's queue strategy, joined as its
    /// OnStart joins them: the service object, the queueing receiver and the queue processor.
    /// </summary>
    public class EventReceiverTests
    {
        private const string Wks = "11111111-2222-3333-4444-555555555555";
        private const string Product = "aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee";

        private static string Events(string wksId)
        {
            return "<ProductEventInfo docVer=\"1.0\"><wksId value=\"" + wksId + "\"/>" +
                   "<event productId=\"" + Product + "\" id=\"12\" time=\"2026-12-13T10:00:00\" psn=\"3\">blocked foo.exe</event>" +
                   "</ProductEventInfo>";
        }

        [Fact]
        public void AnAcceptedEventWaitsInTheQueueUntilTheProcessorHasWrittenIt()
        {
            var queue = new WorkstationMessageQueue(10);
            var processor = new MessageQueueProcessor(queue);
            processor.StartProcessingMessages();
            var service = new EventReceiverImpl(new ServiceReceiver(), new QueueingReceiver(queue, new AutoResetEvent(false)));
            var writeFailed = new WriteFailedListener();
            Trace.Listeners.Add(writeFailed);
            try
            {
                Assert.True(service.ReportLogEvents(Events(Wks)));
                // No database here: the processor's attempt to hand the event on fails.
                Assert.True(writeFailed.Seen.WaitOne(TimeSpan.FromSeconds(90)));
            }
            finally
            {
                Trace.Listeners.Remove(writeFailed);
                processor.StopProcessingMessages();
            }

            // Not written, so the event is still at the head of the queue.
            WorkstationMessage message = queue.DequeueMessage();
            Assert.Equal(new WorkstationId(Wks), message.WorkstationId);
            Assert.Equal(new ProductEventId(new ProductId(new Guid(Product)), 12u), message.LogEvent.ProductEventId);
            Assert.Equal(3, message.LogEvent.ProductSequenceNumber);
            Assert.Equal("blocked foo.exe", message.LogEvent.XmlData);
            Assert.True(queue.QueueEmpty());
        }

        private class WriteFailedListener : TraceListener
        {
            public readonly ManualResetEvent Seen = new ManualResetEvent(false);

            public override void Write(string message)
            {
                WriteLine(message);
            }

            public override void WriteLine(string message)
            {
                if (message != null && message.Contains("MessageQueueProcessor: could not write a message"))
                    Seen.Set();
            }
        }

        [Fact]
        public void AnEventListFollowedByAnotherElementIsParsedToTheEnd()
        {
            string xml = Events(Wks).Replace("</ProductEventInfo>", "<note/></ProductEventInfo>");
            var parse = System.Threading.Tasks.Task.Run(() => new WorkstationMessageParser().ParseLogEvents(xml));

            Assert.True(parse.Wait(TimeSpan.FromSeconds(30)));
            Assert.Single(parse.Result);
        }

        [Fact]
        public void AReportWithAMalformedWorkstationIdIsRefusedAndNothingIsQueued()
        {
            var queue = new WorkstationMessageQueue(10);
            var service = new EventReceiverImpl(new ServiceReceiver(), new QueueingReceiver(queue, new AutoResetEvent(false)));

            Assert.False(service.ReportLogEvents(Events("not-a-workstation-id")));
            Assert.True(queue.QueueEmpty());
        }
    }
}
