namespace Obvilix.Common.Services
{
	/// <summary>
	/// Implicit values from 0. PackageManager is the default.
	/// </summary>
	public enum EModuleType
	{
		PackageManager,
		IISManager,
		WebWolManager,
		None,

		/// <summary>
		/// The names the install results use for the entries above.
		/// </summary>
		IIS = IISManager,
		WolWebConsole = WebWolManager
	}
}
