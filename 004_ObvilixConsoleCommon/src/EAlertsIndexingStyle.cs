/*
 * Choices for how alerts are indexed; ByDate is zero and so the default.
 */
namespace Obvilix.Console.Common
{
    using System;

    public enum EAlertsIndexingStyle
    {
        ByDate = 0,
        BySeverity,
        ByStatus,
        ByProduct
    }
}
