/*
 * Result codes for granting database access (one value per failure cause), for the overall
 * deployment outcome and for upgrading stored procedures, each with an explicit fixed value.
 */
namespace Obvilix.Console.DataStore
{
    public enum AddDatabaseAccessResult
    {
        Ok = 0,
        UnrecognizedError = 1,
        ServerPrincipalExistsError = 2,
        WindowsPrincipalNotFoundError = 3,
        PasswordPolicyError = 4,
        WindowsAuthOnlyError = 5,
        UserExistsButCouldNotAddRoleError = 6,
    }

    public enum DeploymentResult
    {
        Ok = 0,
        Restart = 1,
        Failure = 2,
    }

    public enum UpgradeStoredProceduresResult
    {
        Ok = 0,
        DowngradeNotSupported = 1,
        UpgradeFailed = 2,
    }
}
