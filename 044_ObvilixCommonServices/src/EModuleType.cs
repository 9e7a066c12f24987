namespace Obvilix.Common.Services
{
	/// <summary>
	/// Implicit values 0 to 2. PackageManager is the default.
	/// </summary>
	public enum EModuleType
	{
		PackageManager,
		IISManager,
		WebWolManager
	}
}
