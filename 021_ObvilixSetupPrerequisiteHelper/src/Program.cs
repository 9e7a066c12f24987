/*
 * Runs a hidden PowerShell process that imports ServerManager and adds a .NET Framework Windows
 * feature, picking the feature name by OS major version. It then waits for PowerShell to finish
 * and returns PowerShell's exit code as this process's exit code.
 */
using System;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace Obvilix.Setup.PrerequisiteHelper
{
	/// <summary>
	/// Class with program entry point.
	/// </summary>
	[SuppressMessage ("Microsoft.Naming", "CA1715:IdentifiersShouldHaveCorrectPrefix", MessageId = "I")]
	class Program
	{
		/// <summary>
		/// Enables the .NET Framework features through PowerShell.
		/// </summary>
		static void Main(string[] args)
		{
			Trace.WriteLine("### Inside PrerequisiteHelper");
			
			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName = "powershell.exe";

			Version version = System.Environment.OSVersion.Version;

			// A major version of 10 or higher selects NET-Framework-Features. For example, version
			// 6.3 has Major 6, so it falls to as-net-framework.
			bool isWin10OrLater = version.Major >= 10;

			if ( isWin10OrLater )
				startInfo.Arguments = "Import-Module ServerManager ; Add-WindowsFeature NET-Framework-Features";
			else
				startInfo.Arguments = "Import-Module ServerManager ; Add-WindowsFeature as-net-framework";

			Trace.WriteLine("### PrerequisiteHelper. Commandline is " + startInfo.Arguments );
	
			startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

			startInfo.UseShellExecute = true; 

			Process process = new Process();
			process.StartInfo = startInfo;
			process.Start();
			// Main blocks here until PowerShell ends, because reading ExitCode before the process
			// has exited would throw.
			process.WaitForExit();

			int exitCode = process.ExitCode;

			// The exit code is traced and passed on as this helper's own exit code.
			Trace.WriteLine("### Exiting PrerequisiteHelper. PS exit code is " + exitCode );
			System.Environment.ExitCode = exitCode;
			
		}

	}

}
