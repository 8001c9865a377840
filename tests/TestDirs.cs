/*
 * Test helpers that create a new temp folder for each call and find the checkout root by searching
 * upwards for the solution file.
 */
using System;
using System.IO;

namespace LorviVio.Tests
{
    static class TestDirs
    {
        public static string New(string name)
        {
            // The GUID suffix keeps folders from repeated or parallel runs apart.
            string dir = Path.Combine(Path.GetTempPath(), "lorvivio-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The checkout's root folder, found upwards from the test assembly.</summary>
        public static string Root
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "LorviVio.sln")))
                    dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
                return dir;
            }
        }
    }
}
