/*
 * Holds one process-wide static map from database name to integer size; it is null until something
 * assigns it.
 */
using System.Collections.Generic;

internal class DbSizeCache
{
    internal static Dictionary<string, int> DbSizes;
}
