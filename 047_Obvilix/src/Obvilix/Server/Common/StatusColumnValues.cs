namespace Obvilix.Server.Common
{
    /// <summary>
    /// The values of the core's online/offline status column, stored as their numbers. Unknown
    /// is what a workstation reads as while nothing has been stored for it; a workstation in that
    /// state is not switched to online or offline by a remote call.
    /// </summary>
    public enum StatusColumnValues
    {
        Unknown = 0,
        Online = 1,
        Offline = 2
    }
}
