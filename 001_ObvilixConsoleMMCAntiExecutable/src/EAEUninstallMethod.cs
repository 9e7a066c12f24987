/*
 * Selects how an uninstall identifies its target; byName is 0, the default value.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    enum EAEUninstallMethod
    {
        byProductCode = 1,
        byName = 0
    };
}
