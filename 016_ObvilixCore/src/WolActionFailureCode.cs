/*
 * Outcome of a wake request: invalid until set, then no_failure or failed.
 */
namespace Obvilix.Core
{
    public enum WolActionFailureCode
    {
        invalid = 0,
        no_failure = 1,
        failed = 2
    }
}
