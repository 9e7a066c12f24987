using System;
using System.IO;

// The parts keep process-wide state (the server settings, the data folder's files, the loadin
// lists), so the test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Obvilix.Tests
{
    /// <summary>Finds the checkout's folders from the test assembly's place.</summary>
    static class TestPaths
    {
        public static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Obvilix.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        public static string Beside(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
    }
}
