namespace Obvilix.Common.Groups.ContentManager
{
    /// <summary>
    /// Reports the workstations that started and stopped matching a group's filter.
    /// </summary>
    internal delegate void FilterResultsChangedDelegate(object sender, FilterResultChangeEventArgs args);
}
