/*
 * Names what a rule matches on, numbered explicitly 0 to 5.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Serializable()]
    public enum ERulePattern
    {
        File = 0,
        Publisher = 1,
        Product = 2,
        FileName = 3,
        FileVersion = 4,
        Folder = 5
    };
}
