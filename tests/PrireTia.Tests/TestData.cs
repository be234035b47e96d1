/*
 * Resolves paths for the tests. Root is the nearest ancestor of the base directory that holds an
 * "example" folder, and both the example data and the stub projects lie under it. Templates come
 * from Resources/PrintDefinitions beside the PrireTia assembly, and NewFolder makes a unique
 * temporary directory.
 */
using System;
using System.IO;

namespace PrireTia.Tests
{
    /// <summary>
    /// Paths of the example's data, the shipped templates and fresh temporary folders.
    /// </summary>
    internal static class TestData
    {
        public static readonly string Root = FindRoot();
        public static readonly string Templates = Path.Combine(Path.GetDirectoryName(typeof(PrireTia).Assembly.Location), "Resources", "PrintDefinitions");

        public static string Example(string name)
        {
            return Path.Combine(Root, "example", "data", name);
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "prire-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one directory at a time from the base directory until an "example" folder is
            // found.
            while (!Directory.Exists(Path.Combine(dir, "example")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }
}
