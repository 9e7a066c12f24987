// A namespace that 038's files import and that holds nothing they use: declared here so that the
// using line resolves.
namespace Obvilix.Console.Common.Utilities { }
