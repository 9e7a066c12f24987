/*
 * Declares the flags that choose which parts of a policy to save or load, and the delegate types
 * used to signal added, modified or removed files and publishers and a saved list.
 */
using System;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
    [Flags]
    [Serializable()]
    public enum PolicySaveLoadOptions
    {
        /// <summary>
        /// All is its own bit, not the union of the others, so HasFlag(Files) on All alone is
        /// false.
        /// </summary>
        All = 0x01,
        Settings = 0x02,
        Files = 0x04,
        Folders = 0x08,
        Publishers = 0x10
    }




    public delegate void FilesAddedEventHandler(object sender, EventArgs e);

    public delegate void FilesModifiedEventHandler(object sender, EventArgs e);

    public delegate void PublisherAddedEventHandler(object sender, EventArgs e);

    public delegate void FilesRemovedEventHandler();

    public delegate void PublisherRemovedEventHandler();

    public delegate void ListSavedEventHandler(PolicySettings policySettings);
}
