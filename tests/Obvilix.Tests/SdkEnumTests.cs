using System;
using System.Collections.Generic;
using Obvilix.Common.Services;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;
using Xunit;

namespace Obvilix.Tests
{
    public class SdkEnumTests
    {
        static readonly ProductId Product = new ProductId(new Guid("{11111111-2222-3333-4444-555555555555}"));

        static ActionInfo Action(ActionAttributes attributes)
        {
            return new ActionInfo(Product, new ActionId(Product, "act"), "Act", "", ActionMenu.ContextMenu, attributes,
                new ActionBehaviour(), new List<ConsoleNode>(), ReportAttributes.None, "", (List<Privilege>)null);
        }

        // The server configuration knows an action as install, uninstall or reboot by the bits the
        // loadins set (Install, Uninstall, PerformReboot), so each needs its own allow flag.
        [Theory]
        [InlineData(ActionAttributes.Install | ActionAttributes.Interactive, ServerActionsFlags.AllowReboot | ServerActionsFlags.AllowUninstall, false)]
        [InlineData(ActionAttributes.Install | ActionAttributes.PerformReboot, ServerActionsFlags.AllowInstall, true)]
        [InlineData(ActionAttributes.Uninstall | ActionAttributes.DirectExecution, ServerActionsFlags.AllowInstall | ServerActionsFlags.AllowReboot, false)]
        [InlineData(ActionAttributes.PerformReboot | ActionAttributes.Background, ServerActionsFlags.AllowInstall | ServerActionsFlags.AllowUninstall, false)]
        [InlineData(ActionAttributes.SingleSelect | ActionAttributes.DisplayInToolbar | ActionAttributes.RequiresPassword, ServerActionsFlags.AllowReboot, true)]
        public void ServerAllowsAnActionOnlyForItsOwnKind(ActionAttributes attributes, ServerActionsFlags allowed, bool expected)
        {
            var config = new CoreConfiguration { AllowedServerActions = allowed };

            Assert.Equal(expected, config.AllowOnCoreServer(Action(attributes), new Tracing("Tests", "SdkEnumTests")));
        }
    }
}
