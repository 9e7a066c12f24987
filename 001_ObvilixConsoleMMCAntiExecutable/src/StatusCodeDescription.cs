/*
 * Defines an IComparer that orders two strings with string.Compare and rejects any other input,
 * plus a class that only stores references to two Hashtables supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Obvilix.Console.MMC.AntiExecutable
{
    public class StatusCodeComparer : IComparer
    {
        #region IComparer Members

        public int Compare(object x, object y)
        {
            // Null also fails the is check, so a null argument throws ArgumentException rather
            // than sorting first.
            if (x is String == false || y is String == false)
                throw new ArgumentException("Invalid parameters, parameters should be string type.");

            return string.Compare(x as string, y as string);
        }

        #endregion
    }

    public class StatusCodeDescription
    {
        Hashtable m_statusCodeTable;
        Hashtable m_statusNameTable;

        /// <summary>
        /// The tables are kept by reference, so later changes the caller makes to them are seen
        /// here.
        /// </summary>
        public StatusCodeDescription(Hashtable statusCodeTable, Hashtable statusNameTable)
        {
            m_statusCodeTable = statusCodeTable;
            m_statusNameTable = statusNameTable;
        }
    }
}
