namespace Obvilix.Common.Services
{
    /// <summary>
    /// Implicit values 0 to 3. Older is 0 and so the default.
    /// </summary>
    public enum EDatabaseVersion
    {
        Older,
        Current,
        Newer,
        Unknown
	}
}
