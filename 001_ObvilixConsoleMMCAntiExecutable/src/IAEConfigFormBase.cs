using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Obvilix.Console.SDK;

namespace Obvilix.Console.MMC.AntiExecutable
{
	/// <summary>
	/// Contract for a configuration page: load and save settings, validate knowing whether the user
	/// cancels, and track unsaved changes.
	/// </summary>
	interface IAEConfigFormBase
	{
        bool SaveConfigSettings();
        bool LoadConfigSettings();
        bool ValidatePage(bool i_bIsCancel);
        bool IsPageDirty
        {
            get;
            set;
        }
	}
}
