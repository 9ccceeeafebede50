using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// What the tests share: fresh folders.
    /// </summary>
    internal static class TestData
    {
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "rabbit-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
