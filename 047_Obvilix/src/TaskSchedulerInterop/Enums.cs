using System.Runtime.CompilerServices;
using System.Security.Principal;

namespace TaskSchedulerInterop
{
    /// <summary>
    /// Trigger data layouts, kept as value types with native field widths so each matches the
    /// Windows structure exactly.
    /// </summary>
    internal struct Daily
    {
        /// <summary>
        /// The interval between the days in the schedule.
        /// </summary>
        public ushort DaysInterval;
    }

    /// <summary>
    /// For example, days 1 and 15 give a Days mask of 0x4001, and a schedule for January plus
    /// December gives a Months value of 0x801.
    /// </summary>
    internal struct MonthlyDate
    {
        /// <summary>
        /// A bitmask that specifies the days of the month. To select a day, use the following bitmask;<code><![CDATA[(1 << (day - 1))]]></code>
        /// </summary>
        public uint Days;
        
        /// <summary>
        /// A DWORD that specifies the months during which the task will run. Use any bitwise combination of the following values:
        /// 0x1 January
        /// 0x2 February
        /// 0x4 March
        /// 0x8 April
        /// 0x10 May
        /// 0x20 June
        /// 0x40 July
        /// 0x80 August
        /// 0x100 September
        /// 0x200 October
        /// 0x400 November
        /// 0x800 December
        /// </summary>
        public ushort Months;
    }
    /// <summary>
    /// Defines the schedule for a monthly run by the day of the week.
    /// </summary>
    internal struct MonthlyDOW
    { 
        /// <summary>
        /// A WORD value that specifies the week of the month during which the task will run. Use any bitwise combination of the following values:
        /// 0x01 First Week
        /// 0x02 Second Week
        /// 0x04 Third Week
        /// 0x08 Fourth Week
        /// 0x10 Last Week
        /// </summary>
        public ushort WhichWeek;
        /// <summary>
        /// A WORD value that specifies the days of the week on which the task will run. Use any bitmask from the following table to select the day.
        /// 
        /// Value Description
        /// 0x1 Sunday
        /// 0x2 Monday
        /// 0x4 Tuesday
        /// 0x8 Wednesday
        /// 0x10 Thursday
        /// 0x20 Friday
        /// 0x40 Saturday
        /// </summary>
        public ushort DaysOfTheWeek;
        /// <summary>
        /// A WORD value that specifies the months during which the task will run. Use any bitwise combination of the following values: 0x1 = January, 0x2 = February, 0x4 = March, 0x8 = April, 0x10 = May, 0x20 = June, 0x40 = July, 0x80 = August, 0x100 = September, 0x200 = October, 0x400 = November, 0x800 = December.
        /// </summary>
        public ushort Months;
    }
}
