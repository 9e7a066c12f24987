/*
 * Bit flags for web app options: NoFlag is 0, ShowAllManagedWorkstations is bit 1.
 */
using System;

namespace Obvilix.Common.Services
{
	[Serializable]
	[Flags]
	public enum EWebAppFlags
	{
		NoFlag = 0,
		ShowAllManagedWorkstations = 1
    }
}
