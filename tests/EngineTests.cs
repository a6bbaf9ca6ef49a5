/*
 * Runs whole collections through EngineRun and checks the packages they produce: the entries each
 * category or object bit brings in, how the start time filters files and report folders, password
 * protection, cancelling, and a failed save. Other tests check state kept in the current user's
 * registry: the filter and start time read back by a new engine, and ToolBoxDebug logging raised
 * during a run and restored by finalizers. Test files get chosen last write times, so that the
 * start time decides which are taken.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Ionic.Zip;
using Microsoft.Win32;
using SyleTra;
using Xunit;

namespace Tests
{
    public class EngineTests
    {
        /// <summary>
        /// Where the engine stores its filter; one test reads the Filter value back from here.
        /// </summary>
        const string EngineKey = @"HKEY_CURRENT_USER\SOFTWARE\JalleTro Inc\Log Collection Engine";
        /// <summary>
        /// The engine raises logging under subkeys of this key and, while it runs, keeps a copy
        /// under the same path with a trailing underscore.
        /// </summary>
        const string TBDKey = @"HKEY_CURRENT_USER\SOFTWARE\ToolBoxDebug";

        [Fact]
        public void AppCategoryTakesWatcherLogsWrittenSinceTheStartAndTheEngineLog()
        {
            string name = Guid.NewGuid().ToString("N");
            // One log is written now and one three days back; Collect starts from yesterday, so
            // only the first is expected.
            EngineRun.WriteFile(EngineRun.WatcherLogs, name + ".log", DateTime.Now);
            EngineRun.WriteFile(EngineRun.WatcherLogs, name + ".old.log", DateTime.Today.AddDays(-3));
            // The engine points the crash dumps of its programs at LocalDumps' default folder.
            string dump = EngineRun.WriteFile(Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), "CrashDumps"), "watcher.exe." + name + ".dmp", DateTime.Now);

            // The name has no extension; the engine adds .zip, as the package path checked next
            // shows.
            EngineRun run = EngineRun.Collect(CSyleTraDefines.cSWCatApp, fileName: "app");

            Assert.EndsWith(Path.DirectorySeparatorChar + "app.zip", run.Package);
            string[] entries = run.Entries();
            Assert.Contains("Watcher/" + name + ".log", entries);
            Assert.DoesNotContain("Watcher/" + name + ".old.log", entries);
            Assert.Contains("SW App Crash Dump/watcher.exe/watcher.exe." + name + ".dmp", entries);
            Assert.Contains("Engine Log/SWCollectorEngine.log", entries);
            // Masking with the three bits checks each of them while ignoring any other object the
            // category brought in.
            Assert.Equal(CSyleTraDefines.cSWObjApp | CSyleTraDefines.cSWObjAppCrash | CSyleTraDefines.cSWObjColEngLog, run.Collected & (CSyleTraDefines.cSWObjApp | CSyleTraDefines.cSWObjAppCrash | CSyleTraDefines.cSWObjColEngLog));
            File.Delete(dump);
        }

        [Fact]
        public void SystemCategoryTakesTheProcessList()
        {
            EngineRun run = EngineRun.Collect(CSyleTraDefines.cSWCatSys);

            Assert.Contains("Process List/ProcessList.txt", run.Entries());
            Assert.NotEqual(0u, run.Collected & CSyleTraDefines.cSWObjProcs);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "ProcessList.txt")));
        }

        [Fact]
        public void DriverCategoryTakesTheTraceFilesFromTheCommonDriverLogFolder()
        {
            EngineRun run = EngineRun.Collect(CSyleTraDefines.cSWCatDrv);

            // Max gives the greatest matching entry name, or null when none match.
            string trace = run.Entries().Where(e => e.StartsWith("Driver Logs (Common)/MUX Driver_") && e.EndsWith(".etl")).Max();
            Assert.Contains("3C715627-154B-44A8-8BA3-9BDBFD1FC1B9", run.Read(trace));
            Assert.NotEqual(0u, run.Collected & CSyleTraDefines.cSWObjDrv);
        }

        [Fact]
        public void PasswordProtectsTheEntries()
        {
            EngineRun run = EngineRun.Collect(CSyleTraDefines.cSWObjProcs, "secret");

            using (ZipFile zip = ZipFile.Read(run.Package))
            {
                ZipEntry entry = zip["Process List/ProcessList.txt"];
                Assert.True(entry.UsesEncryption);
                // Extracting without the password throws; with it the same entry extracts without
                // error, which is the whole check.
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                entry.ExtractWithPassword(new MemoryStream(), "secret");
            }
        }

        [Fact]
        public void FilterAndStartDateAreReadBackByTheNextEngine()
        {
            ISyleTra first = new CSyleTra();
            first.SetObjectsToCollect(CSyleTraDefines.cSWCatDrv | CSyleTraDefines.cSWCatSys);
            first.SetStartTime(DateTime.Today.AddDays(-5));
            first.Cleanup();

            // A new engine given no settings of its own must read both from the registry.
            ISyleTra next = new CSyleTra();
            next.Cleanup();
            Assert.Equal(CSyleTraDefines.cSWCatDrv | CSyleTraDefines.cSWCatSys, next.GetObjectsToCollect());
            Assert.Equal(DateTime.Today.AddDays(-5), next.GetStartTime());
            Assert.Equal(CSyleTraDefines.cSWCatDrv | CSyleTraDefines.cSWCatSys, Convert.ToUInt32(Registry.GetValue(EngineKey, "Filter", null)));
        }

        [Fact]
        public void CancelCollectionStopsARunningCollection()
        {
            // The 40 MB log keeps the save busy long enough for the cancel to arrive while the
            // collection is still running.
            string big = EngineRun.WriteLargeWatcherLog();
            try
            {
                EngineRun run = new EngineRun();
                ManualResetEvent added = new ManualResetEvent(false);
                // The first progress call shows the collection is under way before it is
                // cancelled.
                run.Engine.RegisterDelegateProgressCallback((src, dest) => added.Set());
                string path = Path.Combine(EngineRun.NewFolder(), "cancelled.zip");
                Assert.True(run.Start(CSyleTraDefines.cSWObjApp, DateTime.Today, path));
                Assert.True(added.WaitOne(TimeSpan.FromSeconds(60)));

                Assert.True(run.Engine.CancelCollection());

                // A cancelled collection never reports completion and leaves no package, so three
                // seconds of waiting must end without a signal.
                Assert.False(run.Wait(3));
                Assert.False(File.Exists(path));
                run.Engine.Cleanup();
            }
            finally
            {
                File.Delete(big);
            }
        }

        [Fact]
        public void APackageInAMissingFolderCompletesWithTheEngineLogAndZero()
        {
            EngineRun run = new EngineRun();
            // The temporary folder exists but its missing subfolder does not, so saving the
            // package fails.
            Assert.True(run.Start(CSyleTraDefines.cSWObjProcs, DateTime.Today, Path.Combine(EngineRun.NewFolder(), "missing", "package.zip")));
            Assert.True(run.Wait());
            run.Engine.Cleanup();

            // On a failed save the completion callback gets the engine log's path in place of a
            // package, with zero collected, and the log records the save attempt.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "SWCollectorEngine.log"), run.Package);
            Assert.Equal(0u, run.Collected);
            Assert.Contains("Saving package", File.ReadAllText(run.Package));
        }

        [Fact]
        public void APathWithoutAFileNameIsRefused()
        {
            EngineRun run = new EngineRun();
            // Collect returns false at once, so there is no completion to wait for.
            Assert.False(run.Start(CSyleTraDefines.cSWCatApp, DateTime.Today, EngineRun.NewFolder() + Path.DirectorySeparatorChar));
            run.Engine.Cleanup();
        }

        [Fact]
        public void CategoryBitsReplaceObjectBitsAndObjectBitsAloneAreKept()
        {
            // With a category bit set, the object bits are replaced by the category's, so the
            // process list is left out although its bit was passed.
            EngineRun app = EngineRun.Collect(CSyleTraDefines.cSWCatApp | CSyleTraDefines.cSWObjProcs);
            Assert.Equal(0u, app.Collected & CSyleTraDefines.cSWObjProcs);
            Assert.DoesNotContain("Process List/ProcessList.txt", app.Entries());

            EngineRun procs = EngineRun.Collect(CSyleTraDefines.cSWObjProcs);
            // With object bits alone, exactly those objects and the engine log are collected, and
            // their two entries are all the package holds.
            Assert.Equal(CSyleTraDefines.cSWObjProcs | CSyleTraDefines.cSWObjColEngLog, procs.Collected);
            Assert.Equal(new[] { "Engine Log/SWCollectorEngine.log", "Process List/ProcessList.txt" }, procs.Entries().OrderBy(e => e).ToArray());
        }

        [Fact]
        public void AReportFolderIsSkippedWhenItsSignatureFileIsOlderThanTheStart()
        {
            string wer = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft", "Windows", "WER", Guid.NewGuid().ToString("N"));
            EngineRun.WriteFile(Path.Combine(wer, "fresh"), "Report.wer", DateTime.Now);
            EngineRun.WriteFile(Path.Combine(wer, "fresh"), "dump.hdmp", DateTime.Now);
            // Both dumps are dated now and only the Report.wer times differ, so the signature file
            // alone decides which folder is taken.
            EngineRun.WriteFile(Path.Combine(wer, "stale"), "Report.wer", DateTime.Today.AddDays(-3));
            EngineRun.WriteFile(Path.Combine(wer, "stale"), "dump.hdmp", DateTime.Now);
            try
            {
                EngineRun run = EngineRun.Collect(CSyleTraDefines.cSWObjWer);

                string[] entries = run.Entries();
                string report = "WER/" + Path.GetFileName(wer);
                Assert.Contains(report + "/fresh/dump.hdmp", entries);
                Assert.DoesNotContain(report + "/stale/dump.hdmp", entries);
            }
            finally
            {
                Directory.Delete(wer, true);
            }
        }

        [Fact]
        public void ToolBoxDebugLoggingIsRaisedThenRestoredUnlessKept()
        {
            // Finalizing earlier engines first lets them restore their changes before the backup
            // key is deleted and the test value set.
            FinalizeEngines();
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\ToolBoxDebug_", false);
            // A value of the user's own, which the backup must carry and the restore must keep.
            Registry.SetValue(TBDKey + @"\Watcher", "Mine", 5);

            object raised = null, backedUp = null;
            // Read while the engine is alive: logging raised to TBCT_INFO = 1 and the user's value
            // copied under the backup key.
            RunEngine(false, () =>
            {
                raised = Registry.GetValue(TBDKey + @"\Watcher", "TBCT_INFO", null);
                backedUp = Registry.GetValue(TBDKey + @"_\Watcher", "Mine", null);
            });
            Assert.Equal(1, raised);
            Assert.Equal(5, backedUp);
            // Once the engine has been finalized, the raised value is gone, the user's value
            // remains and the backup key is deleted.
            Assert.Null(Registry.GetValue(TBDKey + @"\Watcher", "TBCT_INFO", null));
            Assert.Equal(5, Registry.GetValue(TBDKey + @"\Watcher", "Mine", null));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"SOFTWARE\ToolBoxDebug_"));

            // KeepLoggingChange leaves the raised value in place after this engine is finalized.
            RunEngine(true, null);
            Assert.Equal(1, Registry.GetValue(TBDKey + @"\Watcher", "TBCT_INFO", null));

            // The backup left behind is found by the next engine, which restores from it.
            RunEngine(false, null);
            Assert.Null(Registry.GetValue(TBDKey + @"\Watcher", "TBCT_INFO", null));
            Assert.Equal(5, Registry.GetValue(TBDKey + @"\Watcher", "Mine", null));
        }

        /// <summary>
        /// Runs an engine on a thread of its own, so that nothing keeps it alive once the thread
        /// has ended and its finalizers can restore the logging settings.
        /// </summary>
        static void RunEngine(bool keepLoggingChange, Action whileRunning)
        {
            Thread thread = new Thread(() =>
            {
                ISyleTra engine = new CSyleTra();
                // Runs while the engine is alive and before Cleanup, so it sees the settings as
                // they are during the run.
                whileRunning?.Invoke();
                if (keepLoggingChange)
                    engine.KeepLoggingChange();
                engine.Cleanup();
            });
            thread.Start();
            thread.Join();
            FinalizeEngines();
        }

        static void FinalizeEngines()
        {
            // Three rounds, since objects finalized in one round can leave others collectable only
            // in the next.
            for (int i = 0; i < 3; i++)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
    }
}
