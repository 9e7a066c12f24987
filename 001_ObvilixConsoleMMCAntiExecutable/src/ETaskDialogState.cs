using System;

namespace Obvilix.Console.MMC.AntiExecutable
{
    /// <summary>
    /// Phase of a task dialog; invalid is 0, the default.
    /// </summary>
    public enum ETaskDialogState
	{
		invalid = 0,
        idle,
		retrieveInProgress,
        applyInProgress
    }
}
