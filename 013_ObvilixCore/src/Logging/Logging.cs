// Obvilix.Core.Logging is named by the using lines of AgentConfig (004) and TaskProcess (047);
// neither calls a type from it (they trace through Obvilix.Console.Common.Tracing), so it holds none.
namespace Obvilix.Core.Logging
{
}
