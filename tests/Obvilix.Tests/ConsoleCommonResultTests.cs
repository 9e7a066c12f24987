using System;
using Obvilix.Console.Common;
using Xunit;

namespace Obvilix.Tests
{
    // Needs 004 in the library (TaskManagerActionResult, ConsoleResourceMgr, CoreResources).
    public class ConsoleCommonResultTests
    {
        [Fact]
        public void TaskResultsReportSuccessOnlyForNoFailureAndNameTheirFailure()
        {
            if (!ConsoleResourceMgr.InitializeDone)
                ConsoleResourceMgr.Initialize("Obvilix.Console.Common.CoreResources", typeof(ConsoleResourceMgr).Assembly);

            var timeout = new TaskManagerActionResult(ETaskManagerActionFailureCode.timeout);
            Assert.False(timeout.Succeeded);
            Assert.Equal("Timeout", timeout.FailureMessage);
            Assert.Equal((int)ETaskManagerActionFailureCode.timeout, timeout.Convert().ResultCode);

            Assert.True(new TaskManagerActionResult(ETaskManagerActionFailureCode.no_failure).Succeeded);
            Assert.True(new TaskManagerActionResult(ETaskManagerActionFailureCode.no_failure).Convert().Succeeded);
        }
    }
}
