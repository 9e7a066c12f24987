namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// The agent events the loadin reads back from the log history (AELoadinConstants
    /// .lstProductEventId). Those the agent reports as EAntiExecutableEvent keep its numbers.
    /// </summary>
    public static class AEInstalledBaseLoadIn
    {
        public enum Events : uint
        {
            AEActivated = EAntiExecutableEvent.ProtectionEnabled,
            AEDeactivated = EAntiExecutableEvent.ProtectionDisabled,
            InValidLicense = EAntiExecutableEvent.License_Invalid,
            ValidLicense = EAntiExecutableEvent.License_Full,
            AEOutOfSync = 1900,
            AEAssingPolicyFailed,
            AEAssingPolicyRecovered
        }
    }
}
