namespace Obvilix.Common.Services
{
    /// <summary>
    /// Implicit values 0 to 3. Created is 0, so an unset field reads Created.
    /// </summary>
    public enum EDatabaseStatus
    {
        Created,
        NotCreated,
        Empty,
        Unknown
	}
}
