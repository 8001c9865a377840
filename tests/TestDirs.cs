using System;
using System.IO;

namespace LorviVio.Tests
{
    static class TestDirs
    {
        public static string New(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "lorvivio-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
