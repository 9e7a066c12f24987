using System;
using System.IO;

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
