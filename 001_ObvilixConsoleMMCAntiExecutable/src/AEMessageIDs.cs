namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Message ids the agent stores in the Status_Protection item (the same numbers as
    /// AELoadinConstants.AE_WKT_PROTECTION_ENABLE/DISABLE/MAINTENANCE).
    /// </summary>
    public static class AEMessageIDs
    {
        public enum MessageIDs
        {
            MSG_AES_PROTECTION_SECURED = AELoadinConstants.AE_WKT_PROTECTION_ENABLE,
            MSG_AES_PROTECTION_UNSECURED = AELoadinConstants.AE_WKT_PROTECTION_DISABLE,
            MSG_AES_PROTECTION_UNDER_MAINTENANCE = AELoadinConstants.AE_WKT_PROTECTION_MAINTENANCE
        }
    }
}
