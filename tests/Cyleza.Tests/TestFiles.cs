/*
 * Creates throwaway temp folders and finds files beside the test assembly or higher up the
 * repository tree.
 */
using System;
using System.IO;

namespace Cyleza.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "cyleza-test-" + Guid.NewGuid());
            Directory.CreateDirectory(path);
            return path;
        }

        public static string FromTests(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        public static string FromRepo(string relative)
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, relative))) dir = dir.Parent;
            return Path.Combine(dir.FullName, relative);
        }
    }
}
