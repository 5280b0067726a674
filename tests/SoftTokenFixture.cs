using System;
using System.IO;
using Xunit;

// The tests share process-wide state (SOFTTOKEN_DIR, the token files, the settings): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// A temporary copy of stubs/SoftToken, named by SOFTTOKEN_DIR for the tests of the "SoftToken"
    /// collection, which share it; removed when they are done.
    /// </summary>
    public class SoftTokenFixture : IDisposable
    {
        public string Dir { get; }

        public SoftTokenFixture()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "SoftToken")))
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            Dir = Path.Combine(Path.GetTempPath(), "softtoken-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "stubs", "SoftToken")))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", Dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SOFTTOKEN_DIR", null);
            Directory.Delete(Dir, true);
        }
    }

    [CollectionDefinition("SoftToken")]
    public class SoftTokenCollection : ICollectionFixture<SoftTokenFixture>
    {
    }
}
