namespace Obvilix.Common.Services
{
    public enum ESqlServerStatus
    {
        /// <summary>
        /// Unknown is 0, so an unset status reads as Unknown.
        /// </summary>
        Unknown = 0,
        Offline = 1,
        Online = 2
	}
}
