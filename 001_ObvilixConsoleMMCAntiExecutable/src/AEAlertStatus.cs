namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Alert model numbers of the Anti-Executable product (AlertModelId(AEProductId, n)).
    /// </summary>
    public enum AEAlertStatus
    {
        AEStatusLicenseExpired = 1
    }
}
