namespace Obvilix.Common.Groups.Upgrade
{
    using System;

    /// <summary>
    /// The value type a legacy clause definition compares. The value is the row of
    /// ClauseDefOperation.OperationString that lists its operations, so the order is fixed.
    /// </summary>
    [Serializable]
    internal enum ClauseDefType_Enum
    {
        CDT_Numeric = 0,
        CDT_Bool = 1,
        CDT_String = 2,
        CDT_Version = 3,
        CDT_Date = 4,
        CDT_Product = 5
    }
}
