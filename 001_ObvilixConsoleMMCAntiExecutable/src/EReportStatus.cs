namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Progress value a report passes to ICoreConsole.UpdateReportStatus while its data is
    /// being turned into the report.
    /// </summary>
    public enum EReportStatus
    {
        Generating = 50
    }
}
