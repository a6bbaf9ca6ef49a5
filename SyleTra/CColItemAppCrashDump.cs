/*
 * Gathers Windows Error Reporting local dump files for a fixed set of executables, and can also
 * switch that dump collection on in the registry. Collect opens the LocalDumps key under HKLM and
 * reads the global DumpFolder. It then runs the private Collect over the common names and over the
 * names that match the process bitness. For each executable it resolves a dump folder, sets the
 * inherited SourceFolder, ArchiveFolder and SourceFilter, calls the base folder collection and ORs
 * the returned masks. EnableAppCrashDump writes defaults into the same key and its per-executable
 * subkeys, and CheckDumpFolder makes sure each configured folder exists on disk.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Ionic.Zip;

namespace SyleTra
{
    /// <summary>
    /// Collects Windows Error Reporting local dumps for the listed executables, searching dump
    /// folders recursively.
    /// </summary>
    internal sealed class CColItemAppCrashDump : CColItemFolder
    {
        public CColItemAppCrashDump(ref ZipFile zipPackage
                                    , ref CallbackProgress delProgress
                                    , ref DateTime timeStart)
            : base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjAppCrash)
        {
            FileSearchOption = SearchOption.AllDirectories;
        }
        public override uint Collect()
        {
            // Results are combined with bitwise OR, so the return value holds the bits of any
            // collection that succeeded, or 0 if none did.
            uint uiCollected = 0;
            try
            {
                // Opened read-only. OpenSubKey returns null when the LocalDumps key is absent, and
                // the private Collect checks for that.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(AppCrashDumpRegKeyRoot);
                // The root-level DumpFolder is the fallback for executables whose own subkey sets
                // none.
                string strDefDumpFolder = GetRegValue(key, DumpFolderRegValName);
                // The key is passed by ref but never reassigned inside. A missing LocalDumps key
                // makes both calls return 0.
                uiCollected |= Collect(AppCrashDumpRegKeySW, ref key, ref strDefDumpFolder);
                // Only the driver executables matching this process's bitness are included.
                // IntPtr.Size is 8 in a 64-bit process.
                uiCollected |= Collect((IntPtr.Size == 8) ? AppCrashDumpRegKeySW64 : AppCrashDumpRegKeySW32, ref key, ref strDefDumpFolder);
                // The root key is closed only after both passes, because each pass opens
                // executable subkeys from it.
                if (key != null)
                {
                    key.Close();
                }
                key = null;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
            return uiCollected;
        }
        /// <summary>
        /// Returns 0 at once for a null key. Each executable has its own try block, so a missing
        /// subkey or an empty folder for one name is logged and the loop goes on to the next name.
        /// </summary>
        private uint Collect(string[] strExeNames, ref RegistryKey key, ref string strGlobalDumpFolder)
        {
            uint uiCollected = 0;
            if (key == null)
            {
                return uiCollected;
            }
            foreach (string strExeName in strExeNames)
            {
                try
                {
                    // A per-executable DumpFolder overrides the global one. If neither is set,
                    // that executable is skipped through the exception.
                    using (RegistryKey exeKey = key.OpenSubKey(strExeName))
                    {
                        SourceFolder = GetRegValue(exeKey, DumpFolderRegValName);
                    }
                    if (SourceFolder.Length == 0)
                    {
                        SourceFolder = strGlobalDumpFolder;
                    }
                    if (SourceFolder.Length == 0)
                    {
                        throw new Exception("Empty local dump folder");
                    }
                    // For example, dumps of watcher.exe go to SW App Crash Dump\watcher.exe in the
                    // archive.
                    ArchiveFolder = "SW App Crash Dump" + @"\" + strExeName;
                    // Example: "watcher.exe.*.dmp" matches only dumps named after that executable.
                    SourceFilter = strExeName + ".*.dmp";
                    Console.WriteLine("Collecting {0}", SourceFilter);
                    // base.Collect reads the SourceFolder, ArchiveFolder and SourceFilter just
                    // set, so those assignments must come before this call.
                    uiCollected |= base.Collect();
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }   //try
            }   //foreach
            return uiCollected;
        }

        /// <summary>
        /// Needs write access to HKLM. Values already present are left unchanged, so settings
        /// someone configured earlier are kept.
        /// </summary>
        public static bool EnableAppCrashDump() 
        {
            Console.WriteLine("Enabling Watcher application crash dump");

            RegistryKey key = null;
            try
            {
                // CreateSubKey opens the key writable and creates it when missing. Without HKLM
                // write access it throws, and the method returns false.
                key = Registry.LocalMachine.CreateSubKey(AppCrashDumpRegKeyRoot);
                if (key.GetValue(DumpTypeRegValName) == null)
                {
                    // Only written when absent, so any existing DumpType or DumpCount setting is
                    // preserved.
                    key.SetValue(DumpTypeRegValName, 1, RegistryValueKind.DWord);
                }
                // Follows the same rule as DumpType: the default of 10 is set only when no
                // DumpCount value exists.
                if (key.GetValue(DumpCountRegValName) == null)
                {
                    key.SetValue(DumpCountRegValName, 10, RegistryValueKind.DWord);
                }
                // The root key also gets a DumpFolder, which Collect later reads as the global
                // fallback.
                CheckDumpFolder(key);
                foreach (string strKey in AppCrashDumpRegKeySW)
                {
                    Console.WriteLine("Creating application crash dump key '{0}'", strKey);
                    using (RegistryKey exeKey = key.CreateSubKey(strKey))
                    {
                        // Each executable subkey gets its own DumpFolder value, which defaults to
                        // the same path as the root.
                        CheckDumpFolder(exeKey);
                    }
                }   //foreach filename

                // Only the names for this process's bitness are created, which is the same set
                // that Collect reads.
                foreach (string strKey in (IntPtr.Size==8)?AppCrashDumpRegKeySW64:AppCrashDumpRegKeySW32)
                {
                    Console.WriteLine("Creating application crash dump key '{0}'", strKey);
                    using (RegistryKey exeKey = key.CreateSubKey(strKey))
                    {
                        CheckDumpFolder(exeKey);
                    }
                }   //foreach filename
                key.Close();
                key = null;
            }
            catch(Exception exc)
            {
                Console.WriteLine(exc.Message);
                if (key != null)
                {
                    key.Close();
                }
                // Keys and values written before the failure stay in the registry.
                return false;
            }   //try
            return true;
        }
        /// <summary>
        /// Adds the default DumpFolder value to a key that has none. It then creates the folder the
        /// value points to when that folder is missing, which also covers values set earlier.
        /// </summary>
        private static void CheckDumpFolder(RegistryKey key)
        {
            object objValue = key.GetValue(DumpFolderRegValName);
            if(objValue == null)
            {
                // Stored as ExpandString. GetValue then returns the expanded path, so the folder
                // created below is a real directory.
                key.SetValue(DumpFolderRegValName, DefaultDumpFolderRegVal, RegistryValueKind.ExpandString);
                objValue = key.GetValue(DumpFolderRegValName);
            }
            if (objValue != null && !Directory.Exists(objValue.ToString()))
            {
                Directory.CreateDirectory(objValue.ToString());
            }
        }

        private static string[] AppCrashDumpRegKeySW { get { return m_arrSWCommonExeNames; } }
        private static string[] AppCrashDumpRegKeySW32 { get { return m_arrSW32BitExeNames; } }
        private static string[] AppCrashDumpRegKeySW64 { get { return m_arrSW64BitExeNames; } }
        private static string AppCrashDumpRegKeyRoot { get { return "Software\\Microsoft\\Windows\\Windows Error Reporting\\LocalDumps"; } }
        private static string DumpTypeRegValName { get { return "DumpType"; } }
        private static string DumpCountRegValName { get { return "DumpCount"; } }
        private static string DumpFolderRegValName { get { return "DumpFolder"; } }
        /// <summary>
        /// GetValue expands this with the current process environment, so the directory created is
        /// in the profile of the account running this code.
        /// </summary>
        private static string DefaultDumpFolderRegVal { get { return @"%LOCALAPPDATA%\CrashDumps"; } }

        /// <summary>
        /// Each name is both a subkey name under LocalDumps and the prefix of that executable's
        /// dump file names.
        /// </summary>
        private static string [] m_arrSWCommonExeNames =
        { 
	        "watcher.exe",
	        "wahelper.exe",
	        "swiapimux.exe",
            "swiapimuxx.exe",
            "gpsapp.exe",
            "swidevinfo.exe",
            "tru-install.exe",
	        "truupdater.exe",
            "BinUpdater.exe",
	        "TelvoFen.exe",
            "SwiCardDetectSvc.exe",
            "SwiTMApp.exe"
        };
        private static string [] m_arrSW32BitExeNames =
        { 
            "drvinstaller.exe",
            "drvinst.exe" 
        };
        private static string [] m_arrSW64BitExeNames =
        { 
            "drvinstall64.exe",
            "drvinst64.exe",
            "repairdriver64.exe"
        };
    }
}//namespace SyleTra
