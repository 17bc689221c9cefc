using System;
using System.IO;
using DSAUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DSA.Tests
{
    /// <summary>
    /// Puts the test process where the programs run: a beta build, with Mono's registry in a folder of its own.
    /// </summary>
    public static class TestSetup
    {
        private static readonly Lazy<string> _root = new Lazy<string>(() =>
        {
            var root = Path.Combine(Path.GetTempPath(), "dsa-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Common.BuildKind.SetAssembly(typeof(Common).Assembly);
            return root;
        });

        public static string Root => _root.Value;

        public static string NewFolder(string name)
        {
            var folder = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
