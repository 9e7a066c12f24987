/*
 * Runs a modal dialog that edits one scheduling trigger for a named task. The constructors fill
 * the week and weekday combos, and the editing constructor then loads an existing trigger into the
 * controls through the ConfigureDialogForTask overloads, chosen by the trigger's runtime type.
 * Clicking a frequency radio swaps which group box is visible. On OK, CreateTrigger reads the
 * controls for the current TriggerType and builds a trigger through Console.TaskProcessor.Factory,
 * and btnOK_Click validates it and stores it in m_schedule with DialogResult OK. Callers then read
 * GetSchedule and GetTaskName, and GetSchedule reflects the edits only after that OK path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obvilix.Console.Common;
using Obvilix.Console.SDK;

namespace Obvilix.Server.TaskProcessor
{
    public partial class TaskSchedulerDlg : CoreForm
    {
        /*
        ** PRIVATE ATTRIBUTES
        */
        private Trigger m_schedule = null;
        /// <summary>
        /// Help contexts passed to the constructor. This may be null, and then the help link does
        /// nothing when clicked.
        /// </summary>
        private HelpContexts m_coreHelpContexts = null;

        /// <summary>
        /// Item type for the week-of-month combo. WhichWeek holds the WhichWeek enum member name
        /// and DisplayName its localized text, which ToString returns. The combo therefore shows
        /// the localized text, and its Text is the string that ParseLocalizedEnumValue maps back to
        /// the enum.
        /// </summary>
        internal struct WeekInfo
        {
            internal string WhichWeek;
            internal string DisplayName;
            public override string ToString()
            {
                return DisplayName;
            }
        }
        /// <summary>
        /// Same pattern for the day-of-week combo. WhichDay keeps the DaysOfTheWeek member name,
        /// and the day-of-week ConfigureDialogForTask overload uses it to find the item to select.
        /// </summary>
        internal struct DaysInfo
        {
            internal string WhichDay;
            internal string DisplayName;
            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// The kind of trigger that the current radio selections describe, as computed by
        /// TriggerType. The two monthly values share the Monthly radio and are told apart by
        /// radioDayOfMonth.
        /// </summary>
        internal enum ETriggerType
        {
            RunOnce = 0,
            RunDaily = 1,
            RunWeekly = 2,
            RunMonthly = 3,
            RunMonthlyDOW = 4
        }
        internal enum MonthlyTriggerCategory
        {
            OnDayOfTheMonth = 0,
            OnDayOfTheWeek
        }

        /// <summary>
        /// The title given to the constructor, kept untouched so btnOK_Click can compare it with
        /// the trimmed text in the name box.
        /// </summary>
        private string OriginalTaskName
        {
            get;
            set;
        }
        /// <summary>
        /// The console the dialog works for. Its TaskProcessor.Factory builds every trigger and
        /// schedule here, and it also shows the empty-name message and the help.
        /// </summary>
        private ICoreConsole Console
        {
            get;
            set;
        }

        /// <summary>
        /// Editing constructor. It runs the basic constructor first, so the combos are filled
        /// before ConfigureDialogForTask tries to select items in them. Only schedule[0] is loaded
        /// and edited, and it becomes m_schedule, which GetSchedule returns unless a successful OK
        /// replaces it.
        /// </summary>
        public TaskSchedulerDlg(ICoreConsole console, TaskSchedule schedule, string taskName, HelpContexts coreHelpContexts)
            : this(console, taskName, coreHelpContexts)
        {
            m_schedule = schedule[0];
            ConfigureDialogForTask(m_schedule);
            //Show LinkLabel when Editing Schedule
            LinkLabel_HowAddWks.Visible = true;
        }





        /// <summary>
        /// Constructor for the TaskSchedulerDialog
        /// </summary>

        public TaskSchedulerDlg(ICoreConsole console, string title, HelpContexts coreHelpContexts)
        {
            // InitializeComponent must come first, because every later statement touches controls
            // it creates.
            InitializeComponent();
            this.Icon = ConsoleResourceMgr.GetIcon("ObvilixCoreConsole16");
            this.Console = console;
            this.OriginalTaskName = title;
            taskName.Text = title;
            // Seeds the one-time time picker one minute ahead of the current time. CreateTrigger
            // reads only the time of day from this picker and takes the date from dtPicker2.
            dtPicker1.Value = DateTime.Now.AddMinutes(1);

            // Fill the combobox with the week numbers ie. 1st, 2nd, 3rd and 4th week of the month and name it appropriately

            comboWhichWeek.Sorted = false;
            comboWhichWeek.DisplayMember = "DisplayName";
            
            // Enum.GetNames returns the names sorted by their underlying values, and Sorted is
            // off, so the combo lists weeks in value order.
            foreach (string name in Enum.GetNames(typeof(WhichWeek)))
            {
                // Each display name is looked up under "tag_ts_" plus the member name.
                // ParseLocalizedEnumValue rebuilds the same key when it reads the combo back.
                if (name.Equals(WhichWeek.AllWeeks.ToString())) // this is the default value. Shouldnt be included in this combobox.
                    continue;
                
                WeekInfo weekInfo = new WeekInfo();
                weekInfo.WhichWeek = name;
                weekInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + name);
                comboWhichWeek.Items.Add(weekInfo);
            }
            // Selects the first entry so the combo's Text is not empty when CreateTrigger parses
            // it. This assignment throws if the enum had no member other than AllWeeks.
            comboWhichWeek.SelectedIndex = 0;

            // Fill the combobox with the days of the week.
            dayOfWeek.Sorted = false;
            dayOfWeek.DisplayMember = "DisplayName";

            // Same fill for the weekdays, skipping AllDays. Because the names come sorted by
            // value, the first entry is the lowest-valued single day.
            foreach (string name in Enum.GetNames(typeof(DaysOfTheWeek)))
            {
                if (name.Equals(DaysOfTheWeek.AllDays.ToString())) // this is the default value. Shouldnt be included in this combobox.
                    continue;
             
                DaysInfo daysInfo = new DaysInfo();
                daysInfo.WhichDay = name;
                daysInfo.DisplayName = ConsoleResourceMgr.GetString("tag_ts_" + name);
                dayOfWeek.Items.Add(daysInfo);
            }
            dayOfWeek.SelectedIndex = 0;

            // Do not show Related Topics LinkLabel when Adding New Schedule
            LinkLabel_HowAddWks.Visible = false;

            // The help link handler checks this for null before using it.
            m_coreHelpContexts = coreHelpContexts;
        }

        /// <summary>
        /// The designer wires this to the radio's Click event, not CheckedChanged, so it runs only
        /// when the user clicks. The ConfigureDialogForTask overloads set Checked in code and so
        /// show and hide the group boxes themselves. After this handler exactly one of the four
        /// group boxes is visible.
        /// </summary>
        private void radioButton_OneTime_CheckedChanged(object sender, EventArgs e)
        {
            groupBox_OneTime.Visible = true;
            groupBox_Daily.Visible = false;
            groupBox_Weekly.Visible = false;
            groupBox_Monthly.Visible = false;
        }

        /// <summary>
        /// Same swap for the daily panel. The hidden panels keep their values, but CreateTrigger
        /// reads only the controls of the chosen type.
        /// </summary>
        private void radioButton_Daily_CheckedChanged(object sender, EventArgs e)
        {
            groupBox_OneTime.Visible = false;
            groupBox_Daily.Visible = true;
            groupBox_Weekly.Visible = false;
            groupBox_Monthly.Visible = false;
        }

        private void radioButton_Weekly_CheckedChanged(object sender, EventArgs e)
        {
            groupBox_OneTime.Visible = false;
            groupBox_Daily.Visible = false;
            groupBox_Weekly.Visible = true;
            groupBox_Monthly.Visible = false;
        }

        private void radioButton_Monthly_CheckedChanged(object sender, EventArgs e)
        {
            groupBox_OneTime.Visible = false;
            groupBox_Daily.Visible = false;
            groupBox_Weekly.Visible = false;
            groupBox_Monthly.Visible = true;
        }

        /// <summary>
        /// Handler of the Cancel button. The designer gives that button DialogResult Cancel, so the
        /// caller sees Cancel and m_schedule keeps whatever it held before.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Checks the radios in priority order. Anything that is not one-time, daily or weekly
        /// counts as monthly, and the inner radio picks the variant: with radioDayOfMonth checked
        /// the result is RunMonthly, otherwise RunMonthlyDOW. The designer checks radioDayOfMonth
        /// by default.
        /// </summary>
        private ETriggerType TriggerType
        {
            get
            {
                if (radioButton_OneTime.Checked)
                {
                    return ETriggerType.RunOnce;
                }
                if (radioButton_Daily.Checked)
                {
                    return ETriggerType.RunDaily;
                }
                if (radioButton_Weekly.Checked)
                {
                    return ETriggerType.RunWeekly;
                }
                else if (radioDayOfMonth.Checked)
                {
                    return ETriggerType.RunMonthly;
                }
                return ETriggerType.RunMonthlyDOW;
            }
        }
        /// <summary>
        /// Returns the raw box text, untrimmed, unlike the value btnOK_Click checks.
        /// </summary>
        public string GetTaskName()
        {
            return taskName.Text;
        }

        /// <summary>
        /// Reads only the controls for the current TriggerType and asks the console's factory for
        /// the matching trigger. No validation happens here; btnOK_Click runs its checks after the
        /// trigger is built.
        /// </summary>
        private Trigger CreateTrigger()
        {
            DateTime firetime = DateTime.Now;

            switch (TriggerType)
            {
                case ETriggerType.RunOnce:
                    // The time-only picker supplies the hour, minute and second, and the date
                    // picker supplies the day; milliseconds are dropped. For example, a date
                    // picker on the 5th and a time picker at 14:30:15.400 give the 5th at
                    // 14:30:15.000.
                    DateTime timePart = dtPicker1.Value;
                    DateTime datePart = dtPicker2.Value;
                    firetime = new DateTime(datePart.Year, datePart.Month, datePart.Day,
                                                                        timePart.Hour, timePart.Minute, timePart.Second);
                    return Console.TaskProcessor.Factory.CreateOneTimeTrigger(firetime);

                case ETriggerType.RunDaily:
                    timePart = dailyPicker1.Value;
                    datePart = dailyPicker2.Value;
                    firetime = new DateTime(datePart.Year, datePart.Month, datePart.Day,
                                                                        timePart.Hour, timePart.Minute, timePart.Second);
                    // The interval is 1 in every-day mode, otherwise the numericDays value between
                    // 2 and 365.
                    return Console.TaskProcessor.Factory.CreateDailyTrigger(firetime, GetDaysInterval);

                case ETriggerType.RunWeekly:
                        // The weekly picker's full value is passed as it is, without splitting
                        // date and time as the one-time and daily cases do.
                        firetime = weeklyPicker.Value;
                        // Starts from no days and ORs in one flag per checked box. With nothing
                        // checked the mask stays 0, and btnOK_Click rejects that only after the
                        // trigger has been built.
                        DaysOfTheWeek WeekDays = (DaysOfTheWeek)0;
                        if (checkMonday.Checked)
                            WeekDays |= DaysOfTheWeek.Monday;
                        if (checkTuesday.Checked)
                            WeekDays |= DaysOfTheWeek.Tuesday;
                        if (checkWednesday.Checked)
                            WeekDays |= DaysOfTheWeek.Wednesday;
                        if (checkThursday.Checked)
                            WeekDays |= DaysOfTheWeek.Thursday;
                        if (checkFriday.Checked)
                            WeekDays |= DaysOfTheWeek.Friday;
                        if (checkSaturday.Checked)
                            WeekDays |= DaysOfTheWeek.Saturday;
                        if (checkSunday.Checked)
                            WeekDays |= DaysOfTheWeek.Sunday;

                    // The designer limits numericWeeksInterval to 1..52, so the cast to ushort
                    // cannot overflow.
                    return Console.TaskProcessor.Factory.CreateWeeklyTrigger(firetime, WeekDays, (ushort)numericWeeksInterval.Value);

                case ETriggerType.RunMonthly:
                        timePart = monthlyPicker.Value;
                        bool onDayOfMonth = radioDayOfMonth.Checked;
                        
                        // The date part comes from today and only the time of day comes from
                        // monthlyPicker.
                        DateTime today = DateTime.Now;
                        firetime = new DateTime(today.Year, today.Month, today.Day,
                                                                        timePart.Hour, timePart.Minute, timePart.Second);
                        MonthsOfTheYear MonthsOfYear = (MonthsOfTheYear)0;

                        if (checkJan.Checked)
                            MonthsOfYear |= MonthsOfTheYear.January;

                        if (checkFeb.Checked)
                            MonthsOfYear |= MonthsOfTheYear.February;

                        if (checkMar.Checked)
                            MonthsOfYear |= MonthsOfTheYear.March;

                        if (checkApr.Checked)
                            MonthsOfYear |= MonthsOfTheYear.April;

                        if (checkMay.Checked)
                            MonthsOfYear |= MonthsOfTheYear.May;

                        if (checkJun.Checked)
                            MonthsOfYear |= MonthsOfTheYear.June;
                    
                        if (checkJul.Checked)
                            MonthsOfYear |= MonthsOfTheYear.July;

                        if (checkAug.Checked)
                            MonthsOfYear |= MonthsOfTheYear.August;
                    
                        if (checkSep.Checked)
                            MonthsOfYear |= MonthsOfTheYear.September;

                        if (checkOct.Checked)
                            MonthsOfYear |= MonthsOfTheYear.October;

                        if (checkNov.Checked)
                            MonthsOfYear |= MonthsOfTheYear.November;

                        if (checkDec.Checked)
                            MonthsOfYear |= MonthsOfTheYear.December;

                    // Only one day of the month is passed, as a one-element array holding the
                    // dayOfMonth value (1..31).
                    return Console.TaskProcessor.Factory.CreateMonthlyTrigger(firetime, MonthsOfYear, new int [] { (int)dayOfMonth.Value });

                // Repeats the time and month handling of the monthly case. The week and weekday
                // come from the combos' displayed text.
                case ETriggerType.RunMonthlyDOW:

                        timePart = monthlyPicker.Value;
                        onDayOfMonth = radioDayOfMonth.Checked;
                        today = DateTime.Now;
                        firetime = new DateTime(today.Year, today.Month, today.Day, timePart.Hour, timePart.Minute, timePart.Second);
                        MonthsOfYear = (MonthsOfTheYear)0;

                        if (checkJan.Checked)
                            MonthsOfYear |= MonthsOfTheYear.January;

                        if (checkFeb.Checked)
                            MonthsOfYear |= MonthsOfTheYear.February;

                        if (checkMar.Checked)
                            MonthsOfYear |= MonthsOfTheYear.March;

                        if (checkApr.Checked)
                            MonthsOfYear |= MonthsOfTheYear.April;

                        if (checkMay.Checked)
                            MonthsOfYear |= MonthsOfTheYear.May;

                        if (checkJun.Checked)
                            MonthsOfYear |= MonthsOfTheYear.June;

                        if (checkJul.Checked)
                            MonthsOfYear |= MonthsOfTheYear.July;

                        if (checkAug.Checked)
                            MonthsOfYear |= MonthsOfTheYear.August;

                        if (checkSep.Checked)
                            MonthsOfYear |= MonthsOfTheYear.September;

                        if (checkOct.Checked)
                            MonthsOfYear |= MonthsOfTheYear.October;

                        if (checkNov.Checked)
                            MonthsOfYear |= MonthsOfTheYear.November;

                        if (checkDec.Checked)
                            MonthsOfYear |= MonthsOfTheYear.December;

                        // The combo Text is the localized DisplayName, so it is turned back into
                        // the enum by matching resource strings. This throws ArgumentException if
                        // the text matches no member.
                        WhichWeek which = (WhichWeek)ParseLocalizedEnumValue(typeof(WhichWeek), comboWhichWeek.Text); 
                        DaysOfTheWeek DOW = (DaysOfTheWeek)ParseLocalizedEnumValue(typeof(DaysOfTheWeek), dayOfWeek.Text);

                        return Console.TaskProcessor.Factory.CreateMonthlyDayOfTheWeekTrigger(firetime, DOW, which, MonthsOfYear);

                default :
                        return null;
            }                
        }

        /// <summary>
        /// Wraps m_schedule in a new schedule from the factory. It holds the user's edits only
        /// after a successful OK; otherwise it holds the trigger given to the editing constructor,
        /// or null after the basic constructor.
        /// </summary>
        public TaskSchedule GetSchedule()
        {
            TaskSchedule schedule = Console.TaskProcessor.Factory.CreateTaskSchedule();
            schedule.Add(m_schedule);

            return schedule;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Trimmed so that a name of only spaces counts as empty.
            string userEnteredTaskName = taskName.Text.Trim();
            if (string.IsNullOrEmpty(userEnteredTaskName))
            {
                this.Console.ShowMessageBox(
                    ConsoleResourceMgr.GetString("tag_ts_EnterTaskName"),
                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                // Returning leaves the dialog open, with focus on the name box so the user can
                // correct it.
                taskName.Focus();
                return;
            }
            
            bool isInPast = false;
            DateTime currTime = DateTime.Now;

            // The trigger is built before any validation, so the dayOfMonth resets further down do
            // not change it.
            Trigger tempSchedule = CreateTrigger();
            // True when there was no earlier trigger, when the trimmed name equals the original
            // title, or when the new trigger is Equal to the stored one. It is false only when
            // editing an existing trigger with both a different name and a different trigger, and
            // that case closes below without OK.
            bool isScheduleUnchanged =
                (m_schedule == null ||
                OriginalTaskName.Equals(userEnteredTaskName) || 
                                        tempSchedule.Equals(m_schedule));
            
            // Each case casts to the concrete trigger type that CreateTrigger asked the factory
            // for. It then compares the trigger's FireTime with the time captured just before the
            // trigger was built.
            switch (TriggerType)
            {
                case ETriggerType.RunOnce:
                    isInPast = ((OneTimeTrigger) tempSchedule).FireTime < currTime;
                    break;
                case ETriggerType.RunDaily:
                    isInPast = ((DailyTrigger)tempSchedule).FireTime < currTime;
                    break;
                case ETriggerType.RunWeekly:
                    isInPast = ((WeeklyTrigger)tempSchedule).FireTime < currTime;
                    break;
                case ETriggerType.RunMonthly:
                    isInPast = ((MonthlyTrigger)tempSchedule).FireTime < currTime;
                    break;
                case ETriggerType.RunMonthlyDOW:
                    isInPast = ((MonthlyDayOfTheWeekTrigger)tempSchedule).FireTime < currTime;
                    break;
            }

            // A past fire time is refused only for a one-time trigger, and the message box leaves
            // the dialog open for correction.
            if (TriggerType == ETriggerType.RunOnce && isInPast)
            {
                MessageBox.Show(
                    ConsoleResourceMgr.GetString("tag_ts_TimePassed"),
                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }


            // Closes without setting DialogResult to OK or storing the trigger, so m_schedule
            // keeps its earlier value.
            if (!isScheduleUnchanged)
            {
                Close();
                return;
            }

            // The weekly mode needs at least one weekday. The non-short-circuit | simply ORs all
            // seven boxes together.
            if (radioButton_Weekly.Checked)
            {
                bool dayIsChecked =
                    checkMonday.Checked |
                        checkTuesday.Checked |
                            checkWednesday.Checked |
                                checkThursday.Checked |
                                    checkFriday.Checked |
                                        checkSaturday.Checked |
                                            checkSunday.Checked;

                if (!dayIsChecked)
                {
                    MessageBox.Show(ConsoleResourceMgr.GetString("tag_ts_SelectDay"),
                        ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }
            }

            // These checks run for both monthly forms, day of month and day of week. At least one
            // month must be checked.
            if (radioButton_Monthly.Checked)
            {
                bool monthIsChecked = checkJan.Checked |
                    checkFeb.Checked |
                        checkMar.Checked |
                            checkApr.Checked |
                                checkMay.Checked |
                                    checkJun.Checked |
                                        checkJul.Checked |
                                            checkAug.Checked |
                                                checkSep.Checked |
                                                    checkOct.Checked |
                                                        checkNov.Checked |
                                                            checkDec.Checked;

                if (!monthIsChecked)
                {
                    MessageBox.Show(this, ConsoleResourceMgr.GetString("tag_ts_SelectMonth"),
                        ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return;
                }

                // One message serves every month-length check below. In each check, day-of-month
                // mode stops with the message, while day-of-week mode, which does not use the day
                // number, quietly resets the hidden dayOfMonth to 1 and carries on.
                string msg = ConsoleResourceMgr.GetString("tag_ts_InvalidDayOfMonth");

                if ((checkJan.Checked | checkMar.Checked |
                    checkMay.Checked | checkJul.Checked |
                    checkAug.Checked | checkOct.Checked |
                    checkDec.Checked) && dayOfMonth.Value > 31)
                {
                    if (radioDayOfMonth.Checked)
                    {
                        MessageBox.Show(this, msg,
                                        ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                        return;
                    }
                    dayOfMonth.Value = 1;
                }
                // February's length is taken for the current year, so day 29 passes in a leap year
                // and fails otherwise. For example, with February checked, day 30 and day-of-month
                // mode, DaysInMonth gives 28 or 29, 30 exceeds it, and the message keeps the
                // dialog open.
                if (checkFeb.Checked)
                {
                    DateTime now = DateTime.Today;
                    int daysInFebruary = DateTime.DaysInMonth(now.Year, 2);
                    if (dayOfMonth.Value > daysInFebruary)
                    {
                        if (radioDayOfMonth.Checked)
                        {
                    MessageBox.Show(this, msg,
                                        ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                    return;
                        }
                        dayOfMonth.Value = 1;
                    }
                }

                // Day 31 is refused whenever any 30-day month is checked, even if 31-day months
                // are checked as well.
                if ((checkApr.Checked | checkJun.Checked | checkSep.Checked | checkNov.Checked) && dayOfMonth.Value > 30)
                {
                    if (radioDayOfMonth.Checked)
                    {
                    MessageBox.Show(this, msg,
                                    ConsoleResourceMgr.GetString("tag_ErrorMsgBoxTitle"),
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                    }
                    dayOfMonth.Value = 1;
                }
            }

            // On the success path DialogResult is set to OK and the trigger is stored before
            // Close, so a later GetSchedule returns the new trigger.
            this.DialogResult = DialogResult.OK;
            m_schedule = tempSchedule;
            
            Close();
        }


        /// <summary>
        /// Chooses the overload from the trigger's runtime type, testing the types in this order.
        /// The final call has static type Trigger, so it binds to the overload that throws
        /// ArgumentOutOfRangeException for any other trigger type.
        /// </summary>
        private void ConfigureDialogForTask(Trigger schedule)
        {
            if (schedule is OneTimeTrigger)
                ConfigureDialogForTask((OneTimeTrigger)schedule, this);
            else if (schedule is DailyTrigger)
                ConfigureDialogForTask((DailyTrigger)schedule, this);
            else if (schedule is WeeklyTrigger)
                ConfigureDialogForTask((WeeklyTrigger)schedule, this);
            else if (schedule is MonthlyTrigger)
                ConfigureDialogForTask((MonthlyTrigger)schedule, this);
            else if (schedule is MonthlyDayOfTheWeekTrigger)
                ConfigureDialogForTask((MonthlyDayOfTheWeekTrigger)schedule, this);
            else
                ConfigureDialogForTask(schedule, this);
        }

        /// <summary>
        /// Setting Checked in code does not raise the Click handlers, so each overload shows and
        /// hides the group boxes itself. Both pickers get the full fire time: dtPicker1 displays
        /// its time and dtPicker2 its date.
        /// </summary>
        private static void ConfigureDialogForTask(OneTimeTrigger trigger, TaskSchedulerDlg dialog)
        {
            dialog.radioButton_OneTime.Checked = true;
            dialog.groupBox_OneTime.Show();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Hide();

            dialog.dtPicker1.Value = trigger.FireTime;
            dialog.dtPicker2.Value = trigger.FireTime;
        }

        private static void ConfigureDialogForTask(DailyTrigger trigger, TaskSchedulerDlg dialog)
        {
            dialog.radioButton_Daily.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Show();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Hide();

            dialog.dailyPicker1.Value = trigger.FireTime;
            
            // An interval above 1 selects every-X-days mode. Values over 365 are clamped, because
            // numericDays has a maximum of 365 and assigning a larger Value throws. An interval of
            // 0 or 1 is shown as every day.
            if (trigger.DaysInterval > 1)
            {
                dialog.radioEveryDay.Checked = false;
                dialog.radioEveryX.Checked = true;
                if (trigger.DaysInterval > 365)
                {
                    dialog.numericDays.Value = 365;
                }
                else
                {
                    dialog.numericDays.Value = trigger.DaysInterval;
                }
                dialog.numericDays.Enabled = true;

            }
            else
            {
                dialog.radioEveryDay.Checked = true;
                dialog.radioEveryX.Checked = false;
                dialog.numericDays.Enabled = false;

            }
            
            // The date picker gets the same fire time, and CreateTrigger reads back only its date
            // part.
            dialog.dailyPicker2.Value = trigger.FireTime;
        }

        private static void ConfigureDialogForTask(WeeklyTrigger weeklySchedule, TaskSchedulerDlg dialog)
        {
            dialog.radioButton_Weekly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Show();
            dialog.groupBox_Monthly.Hide();

            dialog.weeklyPicker.Value = weeklySchedule.FireTime;

            // Clamped to the 1..52 range that the designer sets on numericWeeksInterval, since
            // assigning a value outside it would throw. For example, an interval of 60 appears as
            // 52 and is saved as 52 if the user presses OK.
            if (weeklySchedule.WeeklyInterval < 1)
            {
                dialog.numericWeeksInterval.Value = 1;
            }
            else if (weeklySchedule.WeeklyInterval > 52)
            {
                dialog.numericWeeksInterval.Value = 52;
            }
            else
            {
                dialog.numericWeeksInterval.Value = weeklySchedule.WeeklyInterval;
            }

            // All boxes are cleared first, so only the days in the trigger's WeekDays mask end up
            // checked.
            dialog.checkMonday.Checked = false;
            dialog.checkTuesday.Checked = false;
            dialog.checkWednesday.Checked = false;
            dialog.checkThursday.Checked = false;
            dialog.checkFriday.Checked = false;
            dialog.checkSaturday.Checked = false;
            dialog.checkSunday.Checked = false;

            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Monday) != 0)      // If the trigger ran on this day
            {
                dialog.checkMonday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Tuesday) != 0)     // If the trigger ran on this day
            {
                dialog.checkTuesday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Wednesday) != 0)   // If the trigger ran on this day
            {
                dialog.checkWednesday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Thursday) != 0)    // If the trigger ran on this day
            {
                dialog.checkThursday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Friday) != 0)      // If the trigger ran on this day
            {
                dialog.checkFriday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Saturday) != 0)    // If the trigger ran on this day
            {
                dialog.checkSaturday.Checked = true;
            }
            if ((weeklySchedule.WeekDays & DaysOfTheWeek.Sunday) != 0)      // If the trigger ran on this day
            {
                dialog.checkSunday.Checked = true;
            }
        }

        private static void ConfigureDialogForTask(MonthlyTrigger monthlySchedule, TaskSchedulerDlg dialog)
        {
            dialog.radioButton_Monthly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Show();

            // Forces day-of-month mode. The two radios' CheckedChanged handlers also toggle these
            // controls, and the explicit Enabled settings that follow fix the final state.
            dialog.radioDayOfMonth.Checked = true;
            dialog.radioDayOfWeek.Checked = false;
            dialog.dayOfMonth.Enabled = true;
            dialog.dayOfWeek.Enabled = false;
            dialog.comboWhichWeek.Enabled = false;

            dialog.monthlyPicker.Value = monthlySchedule.FireTime;

            // Only Days[0] is shown, clamped to 1..31 to fit dayOfMonth. Any further days in the
            // trigger are not displayed, and pressing OK keeps just one, since CreateTrigger
            // passes a single day.
            if (monthlySchedule.Days[0] < 1)
            {
                dialog.dayOfMonth.Value = 1;
            }
            else if (monthlySchedule.Days[0] > 31)
            {
                dialog.dayOfMonth.Value = 31;
            }
            else
            {
                dialog.dayOfMonth.Value = monthlySchedule.Days[0];
            }

            dialog.checkJan.Checked = false;
            dialog.checkFeb.Checked = false;
            dialog.checkMar.Checked = false;
            dialog.checkApr.Checked = false;
            dialog.checkMay.Checked = false;
            dialog.checkJun.Checked = false;
            dialog.checkJul.Checked = false;
            dialog.checkAug.Checked = false;
            dialog.checkSep.Checked = false;
            dialog.checkOct.Checked = false;
            dialog.checkNov.Checked = false;
            dialog.checkDec.Checked = false;

            if ((monthlySchedule.Months & MonthsOfTheYear.January) != 0)
            {
                dialog.checkJan.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.February) != 0)
            {
                dialog.checkFeb.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.March) != 0)
            {
                dialog.checkMar.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.April) != 0)
            {
                dialog.checkApr.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.May) != 0)
            {
                dialog.checkMay.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.June) != 0)
            {
                dialog.checkJun.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.July) != 0)
            {
                dialog.checkJul.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.August) != 0)
            {
                dialog.checkAug.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.September) != 0)
            {
                dialog.checkSep.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.October) != 0)
            {
                dialog.checkOct.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.November) != 0)
            {
                dialog.checkNov.Checked = true;
            }

            if ((monthlySchedule.Months & MonthsOfTheYear.December) != 0)
            {
                dialog.checkDec.Checked = true;
            }
        }

        private static void ConfigureDialogForTask(MonthlyDayOfTheWeekTrigger monthlyScheduleDOW, TaskSchedulerDlg dialog)
        {
            dialog.radioButton_Monthly.Checked = true;
            dialog.groupBox_OneTime.Hide();
            dialog.groupBox_Daily.Hide();
            dialog.groupBox_Weekly.Hide();
            dialog.groupBox_Monthly.Show();

            dialog.radioDayOfMonth.Checked = false;
            dialog.radioDayOfWeek.Checked = true;
            dialog.dayOfMonth.Enabled = false;
            dialog.dayOfWeek.Enabled = true;
            dialog.comboWhichWeek.Enabled = true;

            dialog.monthlyPicker.Value = monthlyScheduleDOW.FireTime;

                // Enum.GetName returns null unless WhichWeeks equals exactly one defined member,
                // so this lookup expects a single week. If no combo item matches, for instance
                // AllWeeks, which the constructor left out, the selection stays on the first item.
                string whichWeek = Enum.GetName(typeof(WhichWeek), monthlyScheduleDOW.WhichWeeks);
                foreach (object obj in dialog.comboWhichWeek.Items)
                {
                    WeekInfo weekInfo = (WeekInfo)obj;
                    if (whichWeek.Equals(weekInfo.WhichWeek))
                    {
                        dialog.comboWhichWeek.SelectedItem = obj;
                        break;
                    }
                }

                // Same lookup for the weekday, which likewise expects a single DaysOfTheWeek
                // member.
                string whichDay = Enum.GetName(typeof(DaysOfTheWeek), monthlyScheduleDOW.WeekDays);
                foreach (object obj in dialog.dayOfWeek.Items)
                {
                    DaysInfo daysInfo = (DaysInfo)obj;
                    if (whichDay.Equals(daysInfo.WhichDay))
                    {
                        dialog.dayOfWeek.SelectedItem = obj;
                        break;
                    }
                }

                // The month boxes are cleared before the mask is applied, as in the day-of-month
                // overload.
                dialog.checkJan.Checked = false;
                dialog.checkFeb.Checked = false;
                dialog.checkMar.Checked = false;
                dialog.checkApr.Checked = false;
                dialog.checkMay.Checked = false;
                dialog.checkJun.Checked = false;
                dialog.checkJul.Checked = false;
                dialog.checkAug.Checked = false;
                dialog.checkSep.Checked = false;
                dialog.checkOct.Checked = false;
                dialog.checkNov.Checked = false;
                dialog.checkDec.Checked = false;

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.January) != 0)
                {
                    dialog.checkJan.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.February) != 0)
                {
                    dialog.checkFeb.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.March) != 0)
                {
                    dialog.checkMar.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.April) != 0)
                {
                    dialog.checkApr.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.May) != 0)
                {
                    dialog.checkMay.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.June) != 0)
                {
                    dialog.checkJun.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.July) != 0)
                {
                    dialog.checkJul.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.August) != 0)
                {
                    dialog.checkAug.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.September) != 0)
                {
                    dialog.checkSep.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.October) != 0)
                {
                    dialog.checkOct.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.November) != 0)
                {
                    dialog.checkNov.Checked = true;
                }

                if ((monthlyScheduleDOW.Months & MonthsOfTheYear.December) != 0)
                {
                    dialog.checkDec.Checked = true;
                }
        }


        /// <summary>
        /// Fallback for any trigger type not matched above. It always throws, so the editing
        /// constructor fails for such a trigger.
        /// </summary>
        private static void ConfigureDialogForTask(Trigger schedule, TaskSchedulerDlg dialog)
        {
            throw new ArgumentOutOfRangeException("Invalid schedule trigger: Unexpected triggerType. ");
        }

        /// <summary>
        /// The link is visible only when editing. When help contexts were supplied, it opens help
        /// for the task scheduler window node.
        /// </summary>
        private void LinkLabel_HowAddWks_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            if (m_coreHelpContexts != null)
            {
            string helpMgrContext = m_coreHelpContexts.GetHelpContext(ConsoleNode.TaskSchedulerWindow);
                Console.ShowHelp(helpMgrContext);
            }
        }

        /// <summary>
        /// Days between daily runs: 1 in every-day mode, otherwise numericDays cast to ushort,
        /// which the designer limits to 2..365.
        /// </summary>
        protected ushort GetDaysInterval
        {
            get
            {
                if (radioEveryDay.Checked)
                    return 1;
                ushort Days = (ushort)numericDays.Value;
                return (Days);
            }
        }



        /// <summary>
        /// Enables the day count only in every-X-days mode. GetDaysInterval ignores the count in
        /// every-day mode in any case.
        /// </summary>
        private void radioEveryX_Click(object sender, EventArgs e)
        {
            numericDays.Enabled = true;
        }

        private void radioEveryDay_Click(object sender, EventArgs e)
        {
            numericDays.Enabled = false;
        }

        /// <summary>
        /// Maps a localized display string back to an enum member by localizing each member name
        /// with the "tag_ts_" prefix and comparing the results. The first match in Enum.GetValues
        /// order wins, so two members sharing one translation resolve to the lower value. The
        /// starting AllWeeks value is only returned after a match replaces it, because an unmatched
        /// string throws ArgumentException.
        /// </summary>
        public Enum ParseLocalizedEnumValue(Type typeOfEnum, string localizedEnumString)
        {
            bool enumFound = false;
            Enum enumVal = WhichWeek.AllWeeks;
            foreach (Enum member in Enum.GetValues(typeOfEnum))
            {
                string nonLocalizedString = member.ToString();
                string localizedString = ConsoleResourceMgr.GetString("tag_ts_" + nonLocalizedString);
                // String.CompareTo compares using the current culture, so the text must match the
                // resource string under that culture's rules.
                if (localizedEnumString.CompareTo(localizedString) == 0)
                {
                    enumVal = member;
                    enumFound = true;
                    break;
                }
                
            }

            if(!enumFound)
                throw new ArgumentException(String.Format("String {0} not found in the localized values of the {1} enum.", localizedEnumString, typeOfEnum.ToString()));
            
            return enumVal;
        
        }

        /// <summary>
        /// Day-of-week mode: the week and weekday combos are enabled and the day number is
        /// disabled. The handler is wired to CheckedChanged, which fires whenever the checked state
        /// changes.
        /// </summary>
        private void radioDayOfWeek_CheckedChanged(object sender, EventArgs e)
        {
            dayOfMonth.Enabled = false;
            comboWhichWeek.Enabled = true;
            dayOfWeek.Enabled = true;
        }

        /// <summary>
        /// Day-of-month mode: the reverse of the handler above. CreateTrigger reads dayOfMonth only
        /// while this radio is checked.
        /// </summary>
        private void radioDayOfMonth_CheckedChanged(object sender, EventArgs e)
        {
            dayOfMonth.Enabled = true;
            comboWhichWeek.Enabled = false;
            dayOfWeek.Enabled = false;
        }
    }
}
