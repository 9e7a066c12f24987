using System;
using Obvilix.Console.SDK;
using Obvilix.Console.MMC.AntiExecutable.Reports;


namespace Obvilix.Console.MMC.AntiExecutable
{
}
