namespace Obvilix.Common.Groups.Upgrade
{
    using System;

    /// <summary>
    /// The comparison of a legacy clause definition. The value is the position of its label in
    /// each row of ClauseDefOperation.OperationString, so the order is fixed.
    /// </summary>
    [Serializable]
    internal enum ClauseDefOperation_Enum
    {
        CDO_Equals = 0,
        CDO_NotEquals = 1,
        CDO_Greater = 2,
        CDO_GreaterOrEquals = 3,
        CDO_Less = 4,
        CDO_LessOrEquals = 5,
        CDO_MatchesRegularExpr = 6
    }
}
