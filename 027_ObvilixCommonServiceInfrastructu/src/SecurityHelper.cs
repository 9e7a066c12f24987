/*
 * Joins the non-null entries of a string array with commas, for example {"a", null, "b"} gives
 * "a,b"; an empty or all-null array gives an empty string.
 */
using System;
using System.Collections.Generic;

namespace Obvilix.Common.ServiceInfrastructure
{
    public  static class SecurityHelper
    {
        public static string ArrToCsl(this string[] strs)
        {
            string str = String.Empty;
            foreach (string st in strs)
            {
                if (st != null) str += st + ",";
            }
            if (!str.Equals(String.Empty)) str = str.Remove(str.Length - 1, 1);
            return str;
        }

    }
}
