/*
 * Runs the built uninstaller under mono against a temporary home directory and a copied registry
 * tree, then checks which per-version preference folders it cleaned. The test derives the
 * executable path from its own output folder, seeds shelf and env files for four version folders,
 * and points HOME and MONO_REGISTRY_PATH at the temporary copies. It then asserts on the process
 * output and on the files left behind.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace PostUninstaller.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void CleansOnlyTheInstalledVersions()
        {
            // The tests run from tests/PostUninstaller.Tests/bin/<configuration>/net10.0.
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            // Five Parent hops climb from bin/<configuration>/net10.0 to the repository root.
            var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
            // Reusing the configuration folder name makes the test run the executable built in the
            // same configuration.
            var exe = Path.Combine(root, "src", "PostUninstaller", "bin", output.Parent.Name, "net48", "PostUninstaller.exe");

            // The registry stand-in holds Maya 2017 and 2015; it is copied so that the checkout stays clean.
            var home = Directory.CreateTempSubdirectory().FullName;
            var registry = Path.Combine(home, "registry");
            var stubs = Path.Combine(root, "stubs", "registry");
            foreach (var file in Directory.GetFiles(stubs, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(registry, Path.GetRelativePath(stubs, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            // Maya 2013 is not installed, and the installed 2017-x64 has no Maya.env.
            var welviro = "PYTHONPATH = " + home + @"\maya\Welviro\CheckMate Tools For Maya";
            string Shelf(string version, string name) => Path.Combine(home, "maya", version, "prefs", "shelves", name);
            string Env(string version) => Path.Combine(home, "maya", version, "Maya.env");
            foreach (var version in new[] { "2017", "2015-x64", "2013", "2017-x64" })
            {
                Directory.CreateDirectory(Shelf(version, ""));
                File.WriteAllText(Shelf(version, "shelf_Welviro.mel"), "");
                if (version != "2017-x64")
                {
                    // The target line appears twice around an unrelated PYTHONPATH, so the later
                    // assertion proves every copy is removed and the other lines keep their order.
                    File.WriteAllLines(Env(version), new[] { "MAYA_DEBUG = 1", welviro, "PYTHONPATH = /opt/other", welviro });
                }
            }
            // This unrelated shelf shows that only the named shelf file is deleted.
            File.WriteAllText(Shelf("2017", "shelf_Other.mel"), "");

            var start = new ProcessStartInfo("mono", exe) { RedirectStandardOutput = true };
            start.Environment["HOME"] = home;
            start.Environment["MONO_REGISTRY_PATH"] = registry;
            start.Environment["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Reading standard output to the end before WaitForExit avoids a hang when the
                // pipe buffer fills.
                Assert.Contains(@"C:\Program Files\Autodesk\Maya2015\", process.StandardOutput.ReadToEnd());
                process.WaitForExit();
            }

            foreach (var version in new[] { "2017", "2015-x64" })
            {
                Assert.Equal(new[] { "MAYA_DEBUG = 1", "PYTHONPATH = /opt/other" }, File.ReadAllLines(Env(version)));
                Assert.False(File.Exists(Shelf(version, "shelf_Welviro.mel")));
            }
            Assert.True(File.Exists(Shelf("2017", "shelf_Other.mel")));
            // The 2013 file keeps all four lines because that version is not installed.
            Assert.Equal(4, File.ReadAllLines(Env("2013")).Length);
            Assert.True(File.Exists(Shelf("2013", "shelf_Welviro.mel")));
            Assert.True(File.Exists(Shelf("2017-x64", "shelf_Welviro.mel")));
            // This runs only if every assertion passes.
            Directory.Delete(home, true);
        }
    }
}
