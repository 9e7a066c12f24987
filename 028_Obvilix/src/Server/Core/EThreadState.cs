/*
 * Names three thread states: started, stopped and aborted.
 */
namespace Obvilix.Server.Core
{
    enum EThreadState
    {
        Started,
        Stopped,
        Aborted
    }
}
