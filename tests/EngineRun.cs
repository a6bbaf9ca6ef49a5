using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using SyleTra;
using Xunit;

// The engine and the form share the console, the registry and the trace sessions.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives CSyleTra as TelvoFen does: callbacks, filter, start time, Collect, then waits for
    /// the completion callback.
    /// </summary>
    sealed class EngineRun
    {
        public readonly ISyleTra Engine = new CSyleTra();
        public string Package;
        public uint Collected;
        readonly ManualResetEvent m_completed = new ManualResetEvent(false);

        public EngineRun()
        {
            Engine.RegisterDelegateProgressCallback((src, dest) => { });
            Engine.RegisterDelegateCompletionCallback((package, collected) =>
            {
                Package = package;
                Collected = collected;
                m_completed.Set();
            });
        }

        public bool Start(uint filter, DateTime start, string path)
        {
            Engine.SetObjectsToCollect(filter);
            Engine.SetStartTime(start);
            return Engine.Collect(path);
        }

        public bool Wait(int seconds = 120)
        {
            return m_completed.WaitOne(TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// Collects into a new temporary folder and waits for completion.
        /// </summary>
        public static EngineRun Collect(uint filter, string password = null, string fileName = "package.zip")
        {
            EngineRun run = new EngineRun();
            if (password != null)
                run.Engine.SetPassword(password);
            Assert.True(run.Start(filter, DateTime.Today.AddDays(-1), Path.Combine(NewFolder(), fileName)));
            Assert.True(run.Wait());
            run.Engine.Cleanup();
            return run;
        }

        public string[] Entries()
        {
            using (ZipFile zip = ZipFile.Read(Package))
                return zip.EntryFileNames.ToArray();
        }

        /// <summary>
        /// The text of one entry of the package, or null when the package has no such entry.
        /// </summary>
        public string Read(string entry)
        {
            using (ZipFile zip = ZipFile.Read(Package))
            {
                if (!zip.ContainsEntry(entry))
                    return null;
                using (StreamReader reader = new StreamReader(zip[entry].OpenReader()))
                    return reader.ReadToEnd();
            }
        }

        public static readonly string WatcherLogs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalsanix Wireless", "Logs");

        /// <summary>
        /// A Watcher log of random bytes, large enough that saving the package takes a while.
        /// </summary>
        public static string WriteLargeWatcherLog()
        {
            byte[] data = new byte[40 << 20];
            new Random(1).NextBytes(data);
            string path = Path.Combine(WatcherLogs, Guid.NewGuid().ToString("N") + ".log");
            Directory.CreateDirectory(WatcherLogs);
            File.WriteAllBytes(path, data);
            return path;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "telvofen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes a file, creating its folder, with the given last write time.
        /// </summary>
        public static string WriteFile(string folder, string name, DateTime lastWrite)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            File.SetLastWriteTime(path, lastWrite);
            return path;
        }
    }
}
