/*
 * Rates a license as valid, near expiry or expired; Valid is 0.
 */
using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public enum LicenseStatus
    {
        Valid,
        AboutToExipre,
        Expired
    }
}
