/*
 * Gives each test a new temporary folder, points PathEx's root at it so relative paths such as
 * config.ini resolve there, and creates a game folder and a ModManager that uses it. Dispose
 * removes all of it. Run turns a task's OnDone callback into a blocking wait, and MakeZip and
 * Install build archives and install them through ParseModTask and InstallModTask. Parallel runs
 * are turned off for the assembly because PathEx's root is a single static value shared by all
 * tests.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Common;
using MHW.Mod;
using MHW.Mod.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MHW.Tests
{
    /// <summary>
    /// Gives each test its own program folder (PathEx's root), game folder and ModManager.
    /// </summary>
    public abstract class EngineTestBase : IDisposable
    {
        protected readonly string Root;
        protected readonly string GameDir;
        protected readonly ModManager Manager;

        protected EngineTestBase()
        {
            Root = Path.Combine(Path.GetTempPath(), "mhw-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            PathEx.SetRoot(Root);
            GameDir = Path.Combine(Root, "game");
            Directory.CreateDirectory(GameDir);
            Manager = new ModManager();
            Manager.SetGamePath(GameDir);
        }

        public void Dispose()
        {
            // The root is cleared before the folder is deleted, so later code resolves paths
            // against the current folder again.
            PathEx.SetRoot(null);
            Directory.Delete(Root, true);
        }

        /// <summary>
        /// Starts the task as the pages do and waits for its OnDone.
        /// </summary>
        protected static (T Result, string Error) Run<T>(ModTask<T> task)
        {
            var done = new TaskCompletionSource<(T, string)>();
            task.OnDone((result, error) => done.SetResult((result, error)));
            task.Run();
            // A task that never calls OnDone fails the test after 60 seconds, with its name in the
            // message, instead of hanging.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(60)), task.GetName() + " did not finish");
            return done.Task.Result;
        }

        protected string MakeZip(string name, params string[] pathsAndTexts)
        {
            string zip = Path.Combine(Root, "archives", name);
            Directory.CreateDirectory(Path.GetDirectoryName(zip));
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                // The arguments alternate entry path and entry text; ("a/b.txt", "x") makes one
                // entry a/b.txt that holds x.
                for (int i = 0; i < pathsAndTexts.Length; i += 2)
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(pathsAndTexts[i]).Open()))
                    {
                        writer.Write(pathsAndTexts[i + 1]);
                    }
                }
            }
            return zip;
        }

        /// <summary>
        /// Parses and installs an archive with the default choices, as ModManagerView does.
        /// </summary>
        protected ModInfo Install(string zip)
        {
            var (config, parseError) = Run(new ParseModTask(Manager, zip));
            Assert.True(config != null, parseError);
            var info = new ModInfo(config);
            var (installed, error) = Run(new InstallModTask(Manager, config, info, false));
            Assert.True(installed, error);
            // The temporary folder from the parse step is deleted after the install.
            PathEx.DeleteDir(config.TempDir);
            return info;
        }

        protected string ModFile(ModInfo mod, string path)
        {
            // Installed files sit in a files folder under the mod's install folder, so
            // ModFile(mod, "a/b") points at files/a/b inside that folder.
            return Path.Combine(Manager.GetModInstallDir(mod.Id), "files", path);
        }
    }
}
