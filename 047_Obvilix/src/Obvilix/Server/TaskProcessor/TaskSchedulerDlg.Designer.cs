namespace Obvilix.Server.TaskProcessor
{
    partial class TaskSchedulerDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSchedulerDlg));
            this.label1 = new System.Windows.Forms.Label();
            this.taskName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.radioButton_OneTime = new System.Windows.Forms.RadioButton();
            this.radioButton_Daily = new System.Windows.Forms.RadioButton();
            this.radioButton_Weekly = new System.Windows.Forms.RadioButton();
            this.radioButton_Monthly = new System.Windows.Forms.RadioButton();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.groupBoxPerforming = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.dailyPicker1 = new System.Windows.Forms.DateTimePicker();
            this.radioEveryDay = new System.Windows.Forms.RadioButton();
            this.radioEveryX = new System.Windows.Forms.RadioButton();
            this.numericDays = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.dailyPicker2 = new System.Windows.Forms.DateTimePicker();
            this.groupBox_Daily = new System.Windows.Forms.GroupBox();
            this.groupBox_Weekly = new System.Windows.Forms.GroupBox();
            this.checkSunday = new System.Windows.Forms.CheckBox();
            this.checkSaturday = new System.Windows.Forms.CheckBox();
            this.checkFriday = new System.Windows.Forms.CheckBox();
            this.checkThursday = new System.Windows.Forms.CheckBox();
            this.checkWednesday = new System.Windows.Forms.CheckBox();
            this.checkTuesday = new System.Windows.Forms.CheckBox();
            this.checkMonday = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.numericWeeksInterval = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.weeklyPicker = new System.Windows.Forms.DateTimePicker();
            this.groupBox_OneTime = new System.Windows.Forms.GroupBox();
            this.dtPicker2 = new System.Windows.Forms.DateTimePicker();
            this.label10 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.dtPicker1 = new System.Windows.Forms.DateTimePicker();
            this.groupBox_Monthly = new System.Windows.Forms.GroupBox();
            this.dayOfMonth = new System.Windows.Forms.NumericUpDown();
            this.dayOfWeek = new System.Windows.Forms.ComboBox();
            this.comboWhichWeek = new System.Windows.Forms.ComboBox();
            this.radioDayOfWeek = new System.Windows.Forms.RadioButton();
            this.radioDayOfMonth = new System.Windows.Forms.RadioButton();
            this.checkDec = new System.Windows.Forms.CheckBox();
            this.checkNov = new System.Windows.Forms.CheckBox();
            this.checkOct = new System.Windows.Forms.CheckBox();
            this.checkSep = new System.Windows.Forms.CheckBox();
            this.checkAug = new System.Windows.Forms.CheckBox();
            this.checkJul = new System.Windows.Forms.CheckBox();
            this.checkJun = new System.Windows.Forms.CheckBox();
            this.checkMay = new System.Windows.Forms.CheckBox();
            this.checkApr = new System.Windows.Forms.CheckBox();
            this.checkMar = new System.Windows.Forms.CheckBox();
            this.checkFeb = new System.Windows.Forms.CheckBox();
            this.checkJan = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.monthlyPicker = new System.Windows.Forms.DateTimePicker();
            this.LinkLabel_HowAddWks = new System.Windows.Forms.LinkLabel();
            this.groupBoxPerforming.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDays)).BeginInit();
            this.groupBox_Daily.SuspendLayout();
            this.groupBox_Weekly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWeeksInterval)).BeginInit();
            this.groupBox_OneTime.SuspendLayout();
            this.groupBox_Monthly.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // taskName
            // 
            resources.ApplyResources(this.taskName, "taskName");
            this.taskName.Name = "taskName";
            this.taskName.ReadOnly = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // radioButton_OneTime
            // 
            resources.ApplyResources(this.radioButton_OneTime, "radioButton_OneTime");
            this.radioButton_OneTime.Checked = true;
            this.radioButton_OneTime.Name = "radioButton_OneTime";
            this.radioButton_OneTime.TabStop = true;
            this.radioButton_OneTime.UseVisualStyleBackColor = true;
            this.radioButton_OneTime.Click += new System.EventHandler(this.radioButton_OneTime_CheckedChanged);
            // 
            // radioButton_Daily
            // 
            resources.ApplyResources(this.radioButton_Daily, "radioButton_Daily");
            this.radioButton_Daily.Name = "radioButton_Daily";
            this.radioButton_Daily.TabStop = true;
            this.radioButton_Daily.UseVisualStyleBackColor = true;
            this.radioButton_Daily.Click += new System.EventHandler(this.radioButton_Daily_CheckedChanged);
            // 
            // radioButton_Weekly
            // 
            resources.ApplyResources(this.radioButton_Weekly, "radioButton_Weekly");
            this.radioButton_Weekly.Name = "radioButton_Weekly";
            this.radioButton_Weekly.TabStop = true;
            this.radioButton_Weekly.UseVisualStyleBackColor = true;
            this.radioButton_Weekly.Click += new System.EventHandler(this.radioButton_Weekly_CheckedChanged);
            // 
            // radioButton_Monthly
            // 
            resources.ApplyResources(this.radioButton_Monthly, "radioButton_Monthly");
            this.radioButton_Monthly.Name = "radioButton_Monthly";
            this.radioButton_Monthly.TabStop = true;
            this.radioButton_Monthly.UseVisualStyleBackColor = true;
            this.radioButton_Monthly.Click += new System.EventHandler(this.radioButton_Monthly_CheckedChanged);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.button1_Click);
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // groupBoxPerforming
            // 
            resources.ApplyResources(this.groupBoxPerforming, "groupBoxPerforming");
            this.groupBoxPerforming.Controls.Add(this.radioButton_Weekly);
            this.groupBoxPerforming.Controls.Add(this.radioButton_OneTime);
            this.groupBoxPerforming.Controls.Add(this.radioButton_Daily);
            this.groupBoxPerforming.Controls.Add(this.radioButton_Monthly);
            this.groupBoxPerforming.Controls.Add(this.label2);
            this.groupBoxPerforming.Name = "groupBoxPerforming";
            this.groupBoxPerforming.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // dailyPicker1
            // 
            resources.ApplyResources(this.dailyPicker1, "dailyPicker1");
            this.dailyPicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dailyPicker1.Name = "dailyPicker1";
            this.dailyPicker1.ShowUpDown = true;
            // 
            // radioEveryDay
            // 
            resources.ApplyResources(this.radioEveryDay, "radioEveryDay");
            this.radioEveryDay.Checked = true;
            this.radioEveryDay.Name = "radioEveryDay";
            this.radioEveryDay.TabStop = true;
            this.radioEveryDay.UseVisualStyleBackColor = true;
            this.radioEveryDay.Click += new System.EventHandler(this.radioEveryDay_Click);
            // 
            // radioEveryX
            // 
            resources.ApplyResources(this.radioEveryX, "radioEveryX");
            this.radioEveryX.Name = "radioEveryX";
            this.radioEveryX.UseVisualStyleBackColor = true;
            this.radioEveryX.Click += new System.EventHandler(this.radioEveryX_Click);
            // 
            // numericDays
            // 
            resources.ApplyResources(this.numericDays, "numericDays");
            this.numericDays.Maximum = new decimal(new int[] {
            365,
            0,
            0,
            0});
            this.numericDays.Minimum = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.numericDays.Name = "numericDays";
            this.numericDays.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // dailyPicker2
            // 
            resources.ApplyResources(this.dailyPicker2, "dailyPicker2");
            this.dailyPicker2.Name = "dailyPicker2";
            // 
            // groupBox_Daily
            // 
            resources.ApplyResources(this.groupBox_Daily, "groupBox_Daily");
            this.groupBox_Daily.Controls.Add(this.dailyPicker2);
            this.groupBox_Daily.Controls.Add(this.label5);
            this.groupBox_Daily.Controls.Add(this.label3);
            this.groupBox_Daily.Controls.Add(this.label4);
            this.groupBox_Daily.Controls.Add(this.dailyPicker1);
            this.groupBox_Daily.Controls.Add(this.numericDays);
            this.groupBox_Daily.Controls.Add(this.radioEveryDay);
            this.groupBox_Daily.Controls.Add(this.radioEveryX);
            this.groupBox_Daily.Name = "groupBox_Daily";
            this.groupBox_Daily.TabStop = false;
            // 
            // groupBox_Weekly
            // 
            resources.ApplyResources(this.groupBox_Weekly, "groupBox_Weekly");
            this.groupBox_Weekly.Controls.Add(this.checkSunday);
            this.groupBox_Weekly.Controls.Add(this.checkSaturday);
            this.groupBox_Weekly.Controls.Add(this.checkFriday);
            this.groupBox_Weekly.Controls.Add(this.checkThursday);
            this.groupBox_Weekly.Controls.Add(this.checkWednesday);
            this.groupBox_Weekly.Controls.Add(this.checkTuesday);
            this.groupBox_Weekly.Controls.Add(this.checkMonday);
            this.groupBox_Weekly.Controls.Add(this.label9);
            this.groupBox_Weekly.Controls.Add(this.label8);
            this.groupBox_Weekly.Controls.Add(this.numericWeeksInterval);
            this.groupBox_Weekly.Controls.Add(this.label7);
            this.groupBox_Weekly.Controls.Add(this.label6);
            this.groupBox_Weekly.Controls.Add(this.weeklyPicker);
            this.groupBox_Weekly.Name = "groupBox_Weekly";
            this.groupBox_Weekly.TabStop = false;
            // 
            // checkSunday
            // 
            resources.ApplyResources(this.checkSunday, "checkSunday");
            this.checkSunday.Name = "checkSunday";
            this.checkSunday.UseVisualStyleBackColor = true;
            // 
            // checkSaturday
            // 
            resources.ApplyResources(this.checkSaturday, "checkSaturday");
            this.checkSaturday.Name = "checkSaturday";
            this.checkSaturday.UseVisualStyleBackColor = true;
            // 
            // checkFriday
            // 
            resources.ApplyResources(this.checkFriday, "checkFriday");
            this.checkFriday.Name = "checkFriday";
            this.checkFriday.UseVisualStyleBackColor = true;
            // 
            // checkThursday
            // 
            resources.ApplyResources(this.checkThursday, "checkThursday");
            this.checkThursday.Name = "checkThursday";
            this.checkThursday.UseVisualStyleBackColor = true;
            // 
            // checkWednesday
            // 
            resources.ApplyResources(this.checkWednesday, "checkWednesday");
            this.checkWednesday.Name = "checkWednesday";
            this.checkWednesday.UseVisualStyleBackColor = true;
            // 
            // checkTuesday
            // 
            resources.ApplyResources(this.checkTuesday, "checkTuesday");
            this.checkTuesday.Name = "checkTuesday";
            this.checkTuesday.UseVisualStyleBackColor = true;
            // 
            // checkMonday
            // 
            resources.ApplyResources(this.checkMonday, "checkMonday");
            this.checkMonday.Name = "checkMonday";
            this.checkMonday.UseVisualStyleBackColor = true;
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // numericWeeksInterval
            // 
            resources.ApplyResources(this.numericWeeksInterval, "numericWeeksInterval");
            this.numericWeeksInterval.Maximum = new decimal(new int[] {
            52,
            0,
            0,
            0});
            this.numericWeeksInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericWeeksInterval.Name = "numericWeeksInterval";
            this.numericWeeksInterval.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // weeklyPicker
            // 
            resources.ApplyResources(this.weeklyPicker, "weeklyPicker");
            this.weeklyPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.weeklyPicker.Name = "weeklyPicker";
            this.weeklyPicker.ShowUpDown = true;
            // 
            // groupBox_OneTime
            // 
            resources.ApplyResources(this.groupBox_OneTime, "groupBox_OneTime");
            this.groupBox_OneTime.Controls.Add(this.dtPicker2);
            this.groupBox_OneTime.Controls.Add(this.label10);
            this.groupBox_OneTime.Controls.Add(this.label13);
            this.groupBox_OneTime.Controls.Add(this.dtPicker1);
            this.groupBox_OneTime.Name = "groupBox_OneTime";
            this.groupBox_OneTime.TabStop = false;
            // 
            // dtPicker2
            // 
            resources.ApplyResources(this.dtPicker2, "dtPicker2");
            this.dtPicker2.Name = "dtPicker2";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // dtPicker1
            // 
            resources.ApplyResources(this.dtPicker1, "dtPicker1");
            this.dtPicker1.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.dtPicker1.Name = "dtPicker1";
            this.dtPicker1.ShowUpDown = true;
            // 
            // groupBox_Monthly
            // 
            resources.ApplyResources(this.groupBox_Monthly, "groupBox_Monthly");
            this.groupBox_Monthly.Controls.Add(this.dayOfMonth);
            this.groupBox_Monthly.Controls.Add(this.dayOfWeek);
            this.groupBox_Monthly.Controls.Add(this.comboWhichWeek);
            this.groupBox_Monthly.Controls.Add(this.radioDayOfWeek);
            this.groupBox_Monthly.Controls.Add(this.radioDayOfMonth);
            this.groupBox_Monthly.Controls.Add(this.checkDec);
            this.groupBox_Monthly.Controls.Add(this.checkNov);
            this.groupBox_Monthly.Controls.Add(this.checkOct);
            this.groupBox_Monthly.Controls.Add(this.checkSep);
            this.groupBox_Monthly.Controls.Add(this.checkAug);
            this.groupBox_Monthly.Controls.Add(this.checkJul);
            this.groupBox_Monthly.Controls.Add(this.checkJun);
            this.groupBox_Monthly.Controls.Add(this.checkMay);
            this.groupBox_Monthly.Controls.Add(this.checkApr);
            this.groupBox_Monthly.Controls.Add(this.checkMar);
            this.groupBox_Monthly.Controls.Add(this.checkFeb);
            this.groupBox_Monthly.Controls.Add(this.checkJan);
            this.groupBox_Monthly.Controls.Add(this.label11);
            this.groupBox_Monthly.Controls.Add(this.label15);
            this.groupBox_Monthly.Controls.Add(this.monthlyPicker);
            this.groupBox_Monthly.Name = "groupBox_Monthly";
            this.groupBox_Monthly.TabStop = false;
            // 
            // dayOfMonth
            // 
            resources.ApplyResources(this.dayOfMonth, "dayOfMonth");
            this.dayOfMonth.Maximum = new decimal(new int[] {
            31,
            0,
            0,
            0});
            this.dayOfMonth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.dayOfMonth.Name = "dayOfMonth";
            this.dayOfMonth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // dayOfWeek
            // 
            resources.ApplyResources(this.dayOfWeek, "dayOfWeek");
            this.dayOfWeek.FormattingEnabled = true;
            this.dayOfWeek.Name = "dayOfWeek";
            // 
            // comboWhichWeek
            // 
            resources.ApplyResources(this.comboWhichWeek, "comboWhichWeek");
            this.comboWhichWeek.FormattingEnabled = true;
            this.comboWhichWeek.Name = "comboWhichWeek";
            // 
            // radioDayOfWeek
            // 
            resources.ApplyResources(this.radioDayOfWeek, "radioDayOfWeek");
            this.radioDayOfWeek.Name = "radioDayOfWeek";
            this.radioDayOfWeek.TabStop = true;
            this.radioDayOfWeek.UseVisualStyleBackColor = true;
            this.radioDayOfWeek.CheckedChanged += new System.EventHandler(this.radioDayOfWeek_CheckedChanged);
            // 
            // radioDayOfMonth
            // 
            resources.ApplyResources(this.radioDayOfMonth, "radioDayOfMonth");
            this.radioDayOfMonth.Checked = true;
            this.radioDayOfMonth.Name = "radioDayOfMonth";
            this.radioDayOfMonth.TabStop = true;
            this.radioDayOfMonth.UseVisualStyleBackColor = true;
            this.radioDayOfMonth.CheckedChanged += new System.EventHandler(this.radioDayOfMonth_CheckedChanged);
            // 
            // checkDec
            // 
            resources.ApplyResources(this.checkDec, "checkDec");
            this.checkDec.Name = "checkDec";
            this.checkDec.UseVisualStyleBackColor = true;
            // 
            // checkNov
            // 
            resources.ApplyResources(this.checkNov, "checkNov");
            this.checkNov.Name = "checkNov";
            this.checkNov.UseVisualStyleBackColor = true;
            // 
            // checkOct
            // 
            resources.ApplyResources(this.checkOct, "checkOct");
            this.checkOct.Name = "checkOct";
            this.checkOct.UseVisualStyleBackColor = true;
            // 
            // checkSep
            // 
            resources.ApplyResources(this.checkSep, "checkSep");
            this.checkSep.Name = "checkSep";
            this.checkSep.UseVisualStyleBackColor = true;
            // 
            // checkAug
            // 
            resources.ApplyResources(this.checkAug, "checkAug");
            this.checkAug.Name = "checkAug";
            this.checkAug.UseVisualStyleBackColor = true;
            // 
            // checkJul
            // 
            resources.ApplyResources(this.checkJul, "checkJul");
            this.checkJul.Name = "checkJul";
            this.checkJul.UseVisualStyleBackColor = true;
            // 
            // checkJun
            // 
            resources.ApplyResources(this.checkJun, "checkJun");
            this.checkJun.Name = "checkJun";
            this.checkJun.UseVisualStyleBackColor = true;
            // 
            // checkMay
            // 
            resources.ApplyResources(this.checkMay, "checkMay");
            this.checkMay.Name = "checkMay";
            this.checkMay.UseVisualStyleBackColor = true;
            // 
            // checkApr
            // 
            resources.ApplyResources(this.checkApr, "checkApr");
            this.checkApr.Name = "checkApr";
            this.checkApr.UseVisualStyleBackColor = true;
            // 
            // checkMar
            // 
            resources.ApplyResources(this.checkMar, "checkMar");
            this.checkMar.Name = "checkMar";
            this.checkMar.UseVisualStyleBackColor = true;
            // 
            // checkFeb
            // 
            resources.ApplyResources(this.checkFeb, "checkFeb");
            this.checkFeb.Name = "checkFeb";
            this.checkFeb.UseVisualStyleBackColor = true;
            // 
            // checkJan
            // 
            resources.ApplyResources(this.checkJan, "checkJan");
            this.checkJan.Name = "checkJan";
            this.checkJan.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.Name = "label15";
            // 
            // monthlyPicker
            // 
            resources.ApplyResources(this.monthlyPicker, "monthlyPicker");
            this.monthlyPicker.Format = System.Windows.Forms.DateTimePickerFormat.Time;
            this.monthlyPicker.Name = "monthlyPicker";
            this.monthlyPicker.ShowUpDown = true;
            // 
            // LinkLabel_HowAddWks
            // 
            resources.ApplyResources(this.LinkLabel_HowAddWks, "LinkLabel_HowAddWks");
            this.LinkLabel_HowAddWks.Name = "LinkLabel_HowAddWks";
            this.LinkLabel_HowAddWks.TabStop = true;
            this.LinkLabel_HowAddWks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_HowAddWks_LinkClicked);
            // 
            // TaskSchedulerDlg
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.LinkLabel_HowAddWks);
            this.Controls.Add(this.groupBoxPerforming);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.taskName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox_Monthly);
            this.Controls.Add(this.groupBox_OneTime);
            this.Controls.Add(this.groupBox_Weekly);
            this.Controls.Add(this.groupBox_Daily);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TaskSchedulerDlg";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.groupBoxPerforming.ResumeLayout(false);
            this.groupBoxPerforming.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericDays)).EndInit();
            this.groupBox_Daily.ResumeLayout(false);
            this.groupBox_Daily.PerformLayout();
            this.groupBox_Weekly.ResumeLayout(false);
            this.groupBox_Weekly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericWeeksInterval)).EndInit();
            this.groupBox_OneTime.ResumeLayout(false);
            this.groupBox_OneTime.PerformLayout();
            this.groupBox_Monthly.ResumeLayout(false);
            this.groupBox_Monthly.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dayOfMonth)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox taskName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.RadioButton radioButton_OneTime;
        private System.Windows.Forms.RadioButton radioButton_Daily;
        private System.Windows.Forms.RadioButton radioButton_Weekly;
        private System.Windows.Forms.RadioButton radioButton_Monthly;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.GroupBox groupBoxPerforming;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DateTimePicker dailyPicker1;
        private System.Windows.Forms.RadioButton radioEveryDay;
        private System.Windows.Forms.RadioButton radioEveryX;
        private System.Windows.Forms.NumericUpDown numericDays;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.DateTimePicker dailyPicker2;
        private System.Windows.Forms.GroupBox groupBox_Daily;
        private System.Windows.Forms.GroupBox groupBox_Weekly;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.DateTimePicker weeklyPicker;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox checkSunday;
        private System.Windows.Forms.CheckBox checkSaturday;
        private System.Windows.Forms.CheckBox checkFriday;
        private System.Windows.Forms.CheckBox checkThursday;
        private System.Windows.Forms.CheckBox checkWednesday;
        private System.Windows.Forms.CheckBox checkTuesday;
        private System.Windows.Forms.CheckBox checkMonday;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.NumericUpDown numericWeeksInterval;
        private System.Windows.Forms.GroupBox groupBox_OneTime;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.DateTimePicker dtPicker1;
        private System.Windows.Forms.DateTimePicker dtPicker2;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.GroupBox groupBox_Monthly;
        private System.Windows.Forms.CheckBox checkMar;
        private System.Windows.Forms.CheckBox checkFeb;
        private System.Windows.Forms.CheckBox checkJan;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.NumericUpDown dayOfMonth;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.DateTimePicker monthlyPicker;
        private System.Windows.Forms.CheckBox checkDec;
        private System.Windows.Forms.CheckBox checkNov;
        private System.Windows.Forms.CheckBox checkOct;
        private System.Windows.Forms.CheckBox checkSep;
        private System.Windows.Forms.CheckBox checkAug;
        private System.Windows.Forms.CheckBox checkJul;
        private System.Windows.Forms.CheckBox checkJun;
        private System.Windows.Forms.CheckBox checkMay;
        private System.Windows.Forms.CheckBox checkApr;
        private System.Windows.Forms.ComboBox comboWhichWeek;
        private System.Windows.Forms.RadioButton radioDayOfWeek;
        private System.Windows.Forms.RadioButton radioDayOfMonth;
        private System.Windows.Forms.ComboBox dayOfWeek;
        private System.Windows.Forms.LinkLabel LinkLabel_HowAddWks;
    }
}
