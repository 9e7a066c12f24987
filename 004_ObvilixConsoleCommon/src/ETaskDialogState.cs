/*
 * States of a task dialog; invalid is zero and so the default.
 */
namespace Obvilix.Console.Common
{
    public enum ETaskDialogState
    {
        invalid = 0,
        idle = 1,
        retrieveInProgress = 2,
        applyInProgress = 3,
    }
}
