namespace Obvilix.Server.TaskProcessor
{
	public partial class ScheduledOrImmediateTaskDlg
	{
		/// <summary>
		/// Item of the active-time unit combo box: the unit and its localized text, which
		/// ToString gives for display.
		/// </summary>
		private struct ActiveTimeInfo
		{
			internal EActiveTimeForAction ActiveTimeType;
			internal string DisplayName;

			public override string ToString()
			{
				return DisplayName;
			}
		}
	}
}
