/*
 * Runs single collection items, or a combination of flags, through EngineRun.Collect and reads
 * entries of the package it builds. Registry exports, the ipconfig and msinfo32 outputs, the
 * System event log and files under the Windows folder are checked. Tests that put data in place
 * first tag it with a new GUID, so the assertion can match only what that test wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SyleTra;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The collection items that read Windows programs, folders and the event log, on the
    /// stand-ins that stubs/winenv puts in place.
    /// </summary>
    public class WindowsStandInTests
    {
        /// <summary>
        /// Root for the Minidump and ServiceProfiles folders; if windir is unset Path.Combine
        /// throws on the null.
        /// </summary>
        static readonly string WinDir = Environment.GetEnvironmentVariable("windir");

        [Fact]
        public void WatcherConfigExportsTheProductKey()
        {
            // A fresh value each run, so a match cannot come from an earlier run's export.
            string probe = Guid.NewGuid().ToString("N");
            SetValue(@"SOFTWARE\Jalsanix Wireless Inc\Probe", "Run", probe);

            string export = EngineRun.Collect(CSyleTraDefines.cSWObjSWCfg).Read("Watcher Config/HKLM_JalsanixWireless.reg");

            Assert.StartsWith("Windows Registry Editor Version 5.00", export);
            // The key line is compared ignoring case, and the value line exactly.
            Assert.Contains("[HKEY_LOCAL_MACHINE\\SOFTWARE\\Jalsanix Wireless Inc\\Probe]", export, StringComparison.OrdinalIgnoreCase);
            Assert.Contains("\"Run\"=\"" + probe + "\"", export);
        }

        [Fact]
        public void TcpipSettingsExportTheTcpipServiceKey()
        {
            SetValue(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters", "EnableDHCP", 1);

            string export = EngineRun.Collect(CSyleTraDefines.cSWObjTcpip).Read("TCPIP Settings/TCPIP.reg");

            // A DWORD is exported as eight hex digits, so 1 appears as dword:00000001.
            Assert.Contains("\"EnableDHCP\"=dword:00000001", export);
        }

        /// <summary>
        /// Sets an HKLM value and writes it out at once, so that regedit, another process, reads it.
        /// </summary>
        static void SetValue(string key, string name, object value)
        {
            using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
                subKey.Flush();
            }
        }

        [Fact]
        public void IPConfigHoldsTheLoopbackAddress()
        {
            // The IPConfig entry must list the loopback address 127.0.0.1.
            Assert.Contains("127.0.0.1", EngineRun.Collect(CSyleTraDefines.cSWObjIPCfg).Read("IPConfig/IPConfig.txt"));
        }

        [Fact]
        public void MSInfo32HoldsTheKernelName()
        {
            // The MSInfo32 entry must name the running kernel, Linux.
            Assert.Contains("Linux", EngineRun.Collect(CSyleTraDefines.cSWObjOSInfo).Read("MSInfo32/MSInfo32.nfo"));
        }

        [Fact]
        public void TheSystemEventLogHoldsANewEntry()
        {
            const string source = "TelvoFen Tests";
            // The source is created once; CreateEventSource fails for a source that already
            // exists.
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, "System");
            string message = "probe " + Guid.NewGuid().ToString("N");
            EventLog.WriteEntry(source, message, EventLogEntryType.Warning);

            // The entry's message, tagged with a new GUID, must appear in the exported System
            // event log.
            Assert.Contains(message, EngineRun.Collect(CSyleTraDefines.cSWObjSysEvent).Read("System Event Log/SysEvent.log"));
        }

        [Fact]
        public void SystemDumpsAndServiceProfileLogsComeFromTheWindowsFolder()
        {
            string name = Guid.NewGuid().ToString("N");
            string appDataRelative = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Substring(Environment.GetEnvironmentVariable("USERPROFILE").Length + 1);
            string dump = EngineRun.WriteFile(Path.Combine(WinDir, "Minidump"), name + ".dmp", DateTime.Now);
            // The same relative path under the LocalService profile, so the log lies where that
            // service's application data sits.
            string log = EngineRun.WriteFile(Path.Combine(WinDir, "ServiceProfiles", "LocalService", appDataRelative, "Jalsanix Wireless", "Logs"), name + ".log", DateTime.Now);
            try
            {
                // The two flags are ORed so one package holds both items; entries are package
                // paths with forward slashes.
                string[] entries = EngineRun.Collect(CSyleTraDefines.cSWObjSysCrash | CSyleTraDefines.cSWObjApp).Entries();

                Assert.Contains("System Crash Dump/" + name + ".dmp", entries);
                Assert.Contains("Watcher (Local System Services)/" + name + ".log", entries);
            }
            finally
            {
                // Both files are removed even when an assertion fails, so later runs do not
                // collect them.
                File.Delete(dump);
                File.Delete(log);
            }
        }
    }
}
