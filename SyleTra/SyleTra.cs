/*
 * Gathers diagnostic logs, crash dumps, registry exports and system snapshots into one zip package
 * on a background thread. CSyleTra reads an object bitmask and a start-time offset from the
 * current user's registry when it is constructed. When the process runs as administrator, it also
 * creates three ETW trace controllers and starts them. Collect checks the package name and starts
 * CollectionProcedure, which turns category bits into object bits, builds one collection item per
 * set bit, runs each item, stops ETW, saves the zip and waits for the save-completed event. It
 * then restarts ETW and reports the package path and result bits through the completion delegate.
 * The item classes at the end only set archive folder, source path, filter or registry key, or
 * write a temporary file before handing off to their base class.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Threading;
using System.Management;
using System.Security.Principal;
using Ionic.Zip;
using Ionic.Zlib;
using Microsoft.Win32;
using Microsoft.OfficeCommunicationsServer.Applications.Common.UnitTests;

namespace SyleTra
{
    // Export
    public class CSyleTra : ISyleTra
    {
        // Engine
        Thread m_collectionThread;
        /// <summary>
        /// Progress delegate. It is handed by reference to every collection item, and
        /// PackageSaveProgress invokes it asynchronously for each entry while the zip is saved.
        /// </summary>
        CallbackProgress m_delProgress;
        /// <summary>
        /// Completion delegate. CollectionProcedure invokes it after a collection that is not
        /// aborted, with the package path (or the engine log path on failure) and the collected
        /// bits.
        /// </summary>
        CallbackComplete m_delCompletion;
        /// <summary>
        /// Default filter is the App category only. The constructor overwrites it from the
        /// registry, and CollectionProcedure rewrites it in place when it expands categories, so
        /// GetObjectsToCollect afterwards returns the expanded mask.
        /// </summary>
        uint m_uiObjs = CSyleTraDefines.cSWCatApp;
        /// <summary>
        /// Starts at midnight today; the constructor subtracts the stored offset from it.
        /// </summary>
        DateTime m_timeStart = DateTime.Today;
        /// <summary>
        /// Path of the package being built. The failure path in CollectionProcedure replaces it
        /// with the engine log path before reporting completion.
        /// </summary>
        string m_strPackageName;
        /// <summary>
        /// Created anew just before each Save and signalled by PackageSaveProgress when saving
        /// completes.
        /// </summary>
        AutoResetEvent m_packageSaveEvent;
        /// <summary>
        /// The per-user logging object is always created; the other one exists only for
        /// administrators and stays null otherwise, which KeepLoggingChange checks.
        /// </summary>
        CTBDLogging m_TBDLoggingCU;
        CTBDLogging m_TBDLoggingLM;
        /// <summary>
        /// Applied as the zip password at the start of the next collection.
        /// </summary>
        string m_password;
        // ETW
        EtwTraceController m_etwMuxController;
        /// <summary>
        /// These three controllers are created only when m_bAdmin is true, so every use of them is
        /// behind an m_bAdmin check.
        /// </summary>
        EtwTraceController m_etwNdisController;
        EtwTraceController m_etwFilterController;
        bool m_bAdmin;

        // CTOR
        public CSyleTra()
        {
            try
            {
                // The stored DWORD comes back as an integer, GetRegValue turns it into decimal
                // text, and Convert.ToUInt32 parses it. If the read or parse fails, the default
                // App category is kept and the error is only logged.
                m_uiObjs = Convert.ToUInt32(GetRegValue(engineKey, collectionFilter, CSyleTraDefines.cSWCatApp));
                Console.WriteLine("Collected objects initialized to {0:X}", m_uiObjs);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            try
            {
                // The value is the TimeSpan text that SetStartTime wrote, such as "3.00:00:00".
                // That offset makes the start three days before today's midnight, so the window
                // moves forward with each day the engine runs. The default of TimeSpan.Zero gives
                // "00:00:00", so the start is today at midnight.
                m_timeStart -= TimeSpan.Parse(GetRegValue(engineKey, collectionStartOffset, TimeSpan.Zero));
                Console.WriteLine("Collected objects from {0}", m_timeStart.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            // ETW
            WindowsPrincipal currentPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            // Administrator rights control crash-dump enabling, creation of the driver log folder,
            // all ETW tracing and the machine-wide logging object.
            m_bAdmin = currentPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            if (m_bAdmin)
            {
                // Major version 6 or later means Windows Vista or newer. The WER and app crash
                // items are limited to these versions in the same way.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    CColItemAppCrashDump.EnableAppCrashDump();
                }
                // This is the all-users driver log folder. It is created here so the trace
                // controllers have an output directory before tracing starts.
                string driverPath = CColItemDriverLogs.DriverLogPath(true);
                if (!Directory.Exists(driverPath))
                {
                    Directory.CreateDirectory(driverPath);
                }
                // Each controller gets a display name, a provider GUID string and the shared
                // driver log folder as its output location.
                m_etwMuxController = new EtwTraceController(
                    "MUX Driver",
                    "3C715627-154B-44A8-8BA3-9BDBFD1FC1B9",
                    driverPath);
                m_etwNdisController = new EtwTraceController(
                    "NDIS Driver",
                    "6B0E6D55-5488-41DC-8170-EEB14156DF8F",
                    driverPath);
                m_etwFilterController = new EtwTraceController(
                    "Filter Driver",
                    "969EA2A1-D7EC-4075-9B01-160E10F4DE7E",
                    driverPath);
                // Start 
                StartEtwTrace();
            }
            // Build logging CU
            m_TBDLoggingCU = new CTBDLoggingCU();
            if (m_bAdmin)
            {
                m_TBDLoggingLM = new CTBDLoggingLM();
            }
        }

        // Methods from ISyleTra
        public void SetObjectsToCollect(uint uiFilter)
        {
            Console.WriteLine("SetObjectsToCollect( = {0:X})", uiFilter);
            m_uiObjs = uiFilter;
            // Persisted as a DWORD so the next instance's constructor reads the same filter back.
            Registry.SetValue(engineKey, collectionFilter, m_uiObjs, RegistryValueKind.DWord);
        }
        public uint GetObjectsToCollect()
        {
            return m_uiObjs;
        }
        public void SetStartTime(DateTime time)
        {
            Console.WriteLine("SetStartTime(time = {0:G})", time);
            m_timeStart = time;
            // Stores the difference from today as a TimeSpan, not the absolute time.
            // Registry.SetValue writes it as a string using ToString, which is the text the
            // constructor later parses.
            Registry.SetValue(engineKey, collectionStartOffset, DateTime.Today - time);
        }
        public DateTime GetStartTime()
        {
            return m_timeStart;
        }
        public bool SetPassword(string strPassword)
        {
            // Always succeeds; the value takes effect only when the next collection creates its
            // ZipFile.
            m_password = strPassword;
            return true;
        }
        // Export
        public bool Collect(string sPackagePathName)
        {
            try
            {
                Console.WriteLine("Collect(sPackagePathName = {0})", sPackagePathName);
                // The file name is empty when the path ends in a separator, for example
                // "C:\\out\\", and that case is rejected.
                if (Path.GetFileName(sPackagePathName).Length == 0)
                {
                    throw new ArgumentException("Must contain path and filename");
                }
                string strZip = ".zip";
                // The comparison is exact. "C:\\out\\pkg" becomes "C:\\out\\pkg.zip", and
                // "pkg.ZIP" becomes "pkg.ZIP.zip".
                if (Path.GetExtension(sPackagePathName) != strZip)
                {   // add zip to package file name
                    sPackagePathName += strZip;
                }
                // An older file is deleted so that creating the ZipFile starts an empty archive
                // instead of adding to an existing one.
                if (File.Exists(sPackagePathName))
                {
                    Console.WriteLine("Delete existing package file {0})", sPackagePathName);
                    File.Delete(sPackagePathName);
                }
                m_strPackageName = sPackagePathName;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // Validation failures return false without starting a thread, so no completion
                // callback follows.
                return false;
            }
            Console.WriteLine("Starting collecting thread...");
            // Make a separate thread in case of UI blocked by process failure
            // Otherwise, it may become zombie
            m_collectionThread = new Thread(CollectionProcedure);
            m_collectionThread.Priority = ThreadPriority.BelowNormal;
            // Collect returns as soon as the thread starts; the outcome arrives only through the
            // completion delegate.
            m_collectionThread.Start();
            return true;
        }
        public bool CancelCollection()
        {
            try
            {
                Console.WriteLine("Cancelling collection...");
                // Abort raises ThreadAbortException inside CollectionProcedure. Its catch block
                // deletes the package, and its finally block cleans up items and restarts ETW. The
                // exception is then re-raised, so the completion delegate is not invoked. If
                // Collect was never called, the thread field is null, the resulting exception is
                // caught, and false is returned.
                m_collectionThread.Abort();
                m_collectionThread.Join();
                Console.WriteLine("Collection cancelled");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                return false;
            }
        }

        // Delegates
        public void RegisterDelegateProgressCallback(CallbackProgress delProgress)
        {
            // Each registration replaces the previous delegate; only one progress receiver is
            // kept.
            m_delProgress = delProgress;
        }
        public void RegisterDelegateCompletionCallback(CallbackComplete delCompletion)
        {
            m_delCompletion = delCompletion;
        }
        public void Cleanup()
        {
            // Both delegates are cleared, and every call site checks for null before invoking.
            m_delProgress = null;
            m_delCompletion = null;
            if (m_bAdmin)
            {
                // Only administrators have controllers to clean up.
                m_etwMuxController.Cleanup();
                m_etwNdisController.Cleanup();
                m_etwFilterController.Cleanup();
            }
        }
        /// <summary>
        /// Clears RestoreOnExit on whichever logging objects exist, so their logging changes are
        /// kept when they are released.
        /// </summary>
        public void KeepLoggingChange()
        {
            if (m_TBDLoggingCU != null)
            {
                m_TBDLoggingCU.RestoreOnExit = false;
            }
            if (m_TBDLoggingLM != null)
            {
                m_TBDLoggingLM.RestoreOnExit = false;
            }
        }

        // Threaded function
        private void CollectionProcedure()
        {
            ArrayList collectionItems = new ArrayList();
            // The engine's own time log is opened here and closed before Save, because Save is
            // when the archive reads entry contents.
            CSWCollectorEngineLog timeLog = new CSWCollectorEngineLog();
            // Each item's Collect result is ORed in. A failed item contributes no bits.
            uint uiResult = 0;	// Collection items to return
            ZipFile package;
            // Collect
            try
            {
                Console.WriteLine("Creating package {0}, Filter = {1:X}, Time = {2:G}", m_strPackageName, m_uiObjs, m_timeStart);
                #region Find collection items
                package = new ZipFile(m_strPackageName);
                package.CompressionLevel = CompressionLevel.Level9;
                package.Password = m_password;
                // If any category bit is set, the mask is reduced to category bits and each
                // category adds its object bits; any object bits set directly are discarded. If no
                // category bit is set, the mask is used as object bits unchanged. For example,
                // 0x01000000 (App) becomes 0x0100820F.
                if ((m_uiObjs & CSyleTraDefines.cSWCatAll) != 0)
                {
                    m_uiObjs &= CSyleTraDefines.cSWCatAll;
                    if ((m_uiObjs & CSyleTraDefines.cSWCatApp) != 0)
                    {
                        m_uiObjs |= CSyleTraDefines.cSWObjApp;
                        m_uiObjs |= CSyleTraDefines.cSWObjMSI;
                        m_uiObjs |= CSyleTraDefines.cSWObjWebUpt;
                        m_uiObjs |= CSyleTraDefines.cSWObjBUT;
                        m_uiObjs |= CSyleTraDefines.cSWObjAppCrash;
                        m_uiObjs |= CSyleTraDefines.cSWObjSWCfg;
                    }
                    if ((m_uiObjs & CSyleTraDefines.cSWCatDrv) != 0)
                    {
                        m_uiObjs |= CSyleTraDefines.cSWObjDrv;
                        m_uiObjs |= CSyleTraDefines.cSWObjDrvInst;
                        m_uiObjs |= CSyleTraDefines.cSWObjSetupApi;
                        m_uiObjs |= CSyleTraDefines.cSWObjDrvCfg;
                    }
                    if ((m_uiObjs & CSyleTraDefines.cSWCatDev) != 0)
                    {
                        m_uiObjs |= CSyleTraDefines.cSWObjDevInfo;
                    }
                    if ((m_uiObjs & CSyleTraDefines.cSWCatSys) != 0)
                    {
                        m_uiObjs |= CSyleTraDefines.cSWObjSysCrash;
                        m_uiObjs |= CSyleTraDefines.cSWObjSysEvent;
                        m_uiObjs |= CSyleTraDefines.cSWObjWer;
                        m_uiObjs |= CSyleTraDefines.cSWObjAutoplay;
                        m_uiObjs |= CSyleTraDefines.cSWObjOSInfo;
                        m_uiObjs |= CSyleTraDefines.cSWObjIPCfg;
                        m_uiObjs |= CSyleTraDefines.cSWObjProcs;
                        m_uiObjs |= CSyleTraDefines.cSWObjTcpip;
                        m_uiObjs |= CSyleTraDefines.cSWObjDun;
                    }
                }

                // "App" collection items
                if ((m_uiObjs & CSyleTraDefines.cSWObjApp) != 0)
                {
                    // Every item is given references to the same package, progress delegate and
                    // start time.
                    collectionItems.Add(new CColItemWatcherLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjMSI) != 0)
                {
                    collectionItems.Add(new CColItemMSILogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjWebUpt) != 0)
                {
                    collectionItems.Add(new CColItemWebUpdaterCfg(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjBUT) != 0)
                {
                    collectionItems.Add(new CColItemBUTLogs(ref package, ref m_delProgress, ref m_timeStart));
                }

                // "Driver" collection items
                if ((m_uiObjs & CSyleTraDefines.cSWObjDrv) != 0)
                {
                    // The single Drv bit adds two items: driver file information and the driver
                    // log folders.
                    collectionItems.Add(new CColItemDriverInfo(ref package, ref m_delProgress, ref m_timeStart));
                    collectionItems.Add(new CColItemDriverLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjDrvInst) != 0)
                {
                    collectionItems.Add(new CColItemDriverInstallLogs(ref package, ref m_delProgress, ref m_timeStart));
                }

                // "System" collection items
                if ((m_uiObjs & CSyleTraDefines.cSWObjSysCrash) != 0)
                {
                    collectionItems.Add(new CColItemSystemCrashDump(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjSysEvent) != 0)
                {
                    collectionItems.Add(new CColItemSystemEventLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                // WER and app crash collection are limited to Windows Vista or later, as in the
                // constructor.
                if ((m_uiObjs & CSyleTraDefines.cSWObjWer) != 0 && Environment.OSVersion.Version.Major >= 6)
                {
                    collectionItems.Add(new CColItemWERLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjAppCrash) != 0 && Environment.OSVersion.Version.Major >= 6)
                {
                    collectionItems.Add(new CColItemAppCrashDump(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjSetupApi) != 0)
                {
                    collectionItems.Add(new CColItemSetupApiLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjAutoplay) != 0)
                {
                    collectionItems.Add(new CColItemAutoplayLogs(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjOSInfo) != 0)
                {
                    collectionItems.Add(new CColItemMSInfo32(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjIPCfg) != 0)
                {
                    collectionItems.Add(new CColItemIPConfig(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjProcs) != 0)
                {
                    collectionItems.Add(new CColItemProcessesList(ref package, ref m_delProgress, ref m_timeStart));
                }

                // Configurations
                if ((m_uiObjs & CSyleTraDefines.cSWObjSWCfg) != 0)
                {
                    collectionItems.Add(new CColItemWatcherConfig(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjTcpip) != 0)
                {
                    collectionItems.Add(new CColItemTcpipSettings(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjDun) != 0)
                {
                    collectionItems.Add(new CColItemDunSettings(ref package, ref m_delProgress, ref m_timeStart));
                }
                if ((m_uiObjs & CSyleTraDefines.cSWObjDrvCfg) != 0)
                {
                    collectionItems.Add(new CColItemDriverConfig(ref package, ref m_delProgress, ref m_timeStart));
                }

                // Device
                if ((m_uiObjs & CSyleTraDefines.cSWObjDevInfo) != 0)
                {
                    collectionItems.Add(new CColItemDeviceInfo(ref package, ref m_delProgress, ref m_timeStart));
                }
                // The engine log item is always added, whatever the filter, and it is last in the
                // list.
                collectionItems.Add(new CColItemSWCollectorEngineLog(ref package, ref m_delProgress, ref m_timeStart));

                // Loop thru the items to collect
                foreach (CCollectionItem item in collectionItems)
                {
                    try
                    {
                        uiResult |= item.Collect();
                    }
                    catch (Exception ex1)
                    {
                        Console.WriteLine(ex1.Message);
                        Console.WriteLine(ex1.StackTrace);
                    }
                }
                #endregion Find collection items

                #region Save package
                Console.WriteLine("Saving package {0}", m_strPackageName);
                package.SaveProgress += new EventHandler<SaveProgressEventArgs>(PackageSaveProgress);
                if (timeLog != null)
                {
                    timeLog.Close();
                }//end of if
                // Stop trace before Zip
                StopEtwTrace();
                m_packageSaveEvent = new AutoResetEvent(false);
                package.Save();
                // Blocks until PackageSaveProgress sees Saving_Completed.
                m_packageSaveEvent.WaitOne();
                #endregion Save package
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                // On any failure the partial package is deleted, and the completion delegate
                // receives the engine log path with result 0.
                File.Delete(m_strPackageName);
                m_strPackageName = CSWCollectorEngineLog.LogPath;
                uiResult = 0;
                #region Class Ionic Zip bug, sometimes the zip.Save() will throw a exception, but SaveProgress event return Saving_Completed
                if (timeLog != null )
                {
                    // This close can run a second time if the exception came after the first
                    // close.
                    timeLog.Close();
                }//end of if 
                #endregion Class Ionic Zip bug, sometimes the zip.Save() will throw a exception, but SaveProgress event return Saving_Completed
            }
            finally
            {
                #region Time item clean up
                // Every item is cleaned up on success, failure or abort.
                foreach (CCollectionItem item in collectionItems)
                {
                    item.Cleanup();
                }
                collectionItems = null;
                timeLog = null;
                #endregion Time item clean up
                // Start ETW trace
                StartEtwTrace();
            }
            Console.WriteLine("Collection has finished");
            if (m_delCompletion != null)
            {
                // BeginInvoke runs the callback on a thread-pool thread, not the caller's thread,
                // and does not wait for it.
                m_delCompletion.BeginInvoke(m_strPackageName, uiResult, null, null);
            }
        }
        // Progress callback for package saving
        private void PackageSaveProgress(object sender, SaveProgressEventArgs e)
        {
            // Only entry-read and completion events are handled; other save events are ignored.
            switch (e.EventType)
            {
                case ZipProgressEventType.Saving_EntryBytesRead:
                    if (m_delProgress != null)
                    {
                        // Reports the entry being written and the archive name asynchronously, so
                        // the receiver cannot stall the save.
                        m_delProgress.BeginInvoke(e.CurrentEntry.FileName, e.ArchiveName, null, null);
                    }
                    break;
                case ZipProgressEventType.Saving_Completed:
                    Console.WriteLine("ZipProgressEventType.Saving_Completed");
                    // Releases the WaitOne in CollectionProcedure.
                    m_packageSaveEvent.Set();
                    break;
            }//end of switch
        }
        // Functions for Registry
        public static string GetRegValue(string key, string value, object defValue)
        {
            try
            {
                // Registry.GetValue returns the default when the value name is missing, and null
                // when the key itself is missing. Null falls through to the default below, as do
                // swallowed exceptions.
                object resValue = Registry.GetValue(key, value, defValue);
                if (resValue != null)
                {
                    return resValue.ToString();
                }
            }
            catch (Exception)
            {
            }
            // A null default produces an empty string, so callers always get a non-null string.
            if (defValue == null)
            {
                return "";
            }
            return defValue.ToString();
        }//end of GetRegValue
        // Functions for ETW
        void StartEtwTrace()
        {
            // Non-administrators have no controllers.
            if (!m_bAdmin) return;
            StartEtwTrace(ref m_etwMuxController);
            StartEtwTrace(ref m_etwNdisController);
            StartEtwTrace(ref m_etwFilterController);
        }
        /// <summary>
        /// Starts the session and then enables the provider. A failure is logged per controller, so
        /// one failing controller does not prevent the others from starting.
        /// </summary>
        void StartEtwTrace(ref EtwTraceController etw)
        {
            try
            {
                etw.StartTrace();
                etw.EnableTrace(true);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }
        void StopEtwTrace()
        {
            if (!m_bAdmin) return;
            StopEtwTrace(ref m_etwMuxController);
            StopEtwTrace(ref m_etwNdisController);
            StopEtwTrace(ref m_etwFilterController);
        }
        void StopEtwTrace(ref EtwTraceController etw)
        {
            try
            {
                // The reverse of StartEtwTrace: the provider is disabled before the session stops.
                etw.EnableTrace(false);
                etw.StopTrace();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
        }

        // Constants
        string engineKey = "HKEY_CURRENT_USER\\" +
            "SOFTWARE\\" +
            "JalleTro Inc\\" +
            "Log Collection Engine";
        /// <summary>
        /// DWORD value holding the object and category filter.
        /// </summary>
        string collectionFilter = "Filter";
        /// <summary>
        /// String value holding the TimeSpan offset back from today.
        /// </summary>
        string collectionStartOffset = "Start Offset";
    }

    // Defines
    public class CSyleTraDefines
    {
        // Categories
        public const uint cSWCatApp = 0x01000000;
        /// <summary>
        /// Categories use bits 24 to 27, and cSWCatAll is the OR of all four.
        /// </summary>
        public const uint cSWCatDrv = 0x02000000;
        public const uint cSWCatDev = 0x04000000;
        public const uint cSWCatSys = 0x08000000;
        public const uint cSWCatAll = 0x0F000000;
        // Objects
        public const uint cSWObjApp = (0x00000001);
        public const uint cSWObjMSI = (0x00000002);
        public const uint cSWObjWebUpt = (0x00000004);
        public const uint cSWObjBUT = (0x00000008);
        public const uint cSWObjDrv = (0x00000010);
        public const uint cSWObjDrvInst = (0x00000020);
        public const uint cSWObjSysCrash = (0x00000040);
        public const uint cSWObjSysEvent = (0x00000080);
        public const uint cSWObjWer = (0x00000100);
        public const uint cSWObjAppCrash = (0x00000200);
        public const uint cSWObjSetupApi = (0x00000400);
        public const uint cSWObjAutoplay = (0x00000800);
        public const uint cSWObjOSInfo = (0x00001000);
        public const uint cSWObjIPCfg = (0x00002000);
        public const uint cSWObjProcs = (0x00004000);
        public const uint cSWObjSWCfg = (0x00008000);
        public const uint cSWObjTcpip = (0x00010000);
        public const uint cSWObjDun = (0x00020000);
        public const uint cSWObjDrvCfg = (0x00040000);
        public const uint cSWObjDevInfo = (0x00080000);
        public const uint cSWObjAll = (0x000FFFFF);
        /// <summary>
        /// The top bit lies outside both the category range and cSWObjAll.
        /// </summary>
        public const uint cSWObjColEngLog = (0x80000000);
    }

    // Class objects start
    internal sealed class CColItemProcessesList : CColItemTempFile
    {
        #region Function
        /// <summary>
        /// Uses the temp-file base class. The constructor names the file and archive folder, and
        /// Collect writes the file to SourceFilterPath before calling the base to add it.
        /// </summary>
        public CColItemProcessesList(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjProcs)
        {
            ArchiveFolder = "Process List";
            SourceFilter = "ProcessList.txt";
            return;
        }//end of CColItemProcessesList
        public override uint Collect()
        {
            uint uiCollected;
            StreamWriter sw = null;
            try
            {
                #region Process list to file
                // A snapshot taken at this moment; processes started later are not listed.
                Process[] processes = Process.GetProcesses();
                sw = new StreamWriter(SourceFilterPath);
                sw.WriteLine("Current Running Processes List");
                foreach (Process p in processes)
                {
                    sw.WriteLine();
                    sw.WriteLine("Process Name:                 {0}", p.ProcessName);
                    sw.WriteLine("Process ID:                   {0}", p.Id);
                    sw.WriteLine("Machine Name:                 {0}", p.MachineName);
                    sw.WriteLine("Base Priority:                {0}", p.BasePriority);
                    // These properties can throw for processes the caller cannot open or that have
                    // exited. A failure skips the rest of this block for that process only, and
                    // the lines after it are still written.
                    try
                    {
                        sw.WriteLine("Priority Boost Enabled:       {0}", p.PriorityBoostEnabled);
                        sw.WriteLine("Priority Class:               {0}", p.PriorityClass);
                        sw.WriteLine("Start Time:                   {0}", p.StartTime);
                        sw.WriteLine("Total Processor Time:         {0}", p.TotalProcessorTime);
                        sw.WriteLine("User Processor Time:          {0}", p.UserProcessorTime);
                        sw.WriteLine("Privileged Processor Time:    {0}", p.PrivilegedProcessorTime);
                        sw.WriteLine("Max Working Set:              {0}", p.MaxWorkingSet);
                        sw.WriteLine("Min Working Set:              {0}", p.MinWorkingSet);
                        ProcessModule main = p.MainModule;
                        sw.WriteLine("Main Module Name:             {0}", main.ModuleName);
                        sw.WriteLine("Main Module Base Address:     {0}", main.BaseAddress);
                        sw.WriteLine("Main Module Entry Point Address: {0}", main.EntryPointAddress);
                        sw.WriteLine("Main Module Memory Size:      {0}", main.ModuleMemorySize);
                        sw.WriteLine("Main Module File Info -");
                        sw.Write(main.FileVersionInfo.ToString());
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        Console.WriteLine(ex.StackTrace);
                    }
                    // These reads are outside the inner try, so an exception here ends the whole
                    // item through the outer catch, which returns 0.
                    sw.WriteLine("Main Window Handle:           {0}", p.MainWindowHandle);
                    sw.WriteLine("Main Window Title:            {0}", p.MainWindowTitle);
                    sw.WriteLine("UI is Responding:             {0}", p.Responding);
                    sw.WriteLine("Handle Count:                 {0}", p.HandleCount);
                    sw.WriteLine("Working Set:                  {0}", p.WorkingSet64);
                    sw.WriteLine("Nonpaged System Memory Size:  {0}", p.NonpagedSystemMemorySize64);
                    sw.WriteLine("Paged System Memory Size:     {0}", p.PagedSystemMemorySize64);
                    sw.WriteLine("Paged Memory Size:            {0}", p.PagedMemorySize64);
                    sw.WriteLine("Peak Paged Memory Size:       {0}", p.PeakPagedMemorySize64);
                    sw.WriteLine("Virtual Memory Size:          {0}", p.VirtualMemorySize64);
                    sw.WriteLine("Peak Virtual Memory Size:     {0}", p.PeakVirtualMemorySize64);
                    sw.WriteLine("Private Memory Size:          {0}", p.PrivateMemorySize64);
                }
                // The writer is closed before base.Collect so the file is complete when the base
                // class picks it up.
                sw.Flush();
                sw.Close();
                sw = null;
                #endregion Process list to file
                uiCollected = base.Collect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                if (sw != null)
                {
                    sw.Close();
                }
                return 0;
            }
            return uiCollected;
        }//end of Collect
        #endregion Function

    }//end of class CColItemProcessesList
    internal sealed class CColItemDriverLogs : CColItemFolder
    {
        #region Function
        public CColItemDriverLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjDrv)
        {
        }//end of CColItemDriverLogs
        /// <summary>
        /// Runs the folder base class twice, first on the per-user folder and then on the all-users
        /// folder, each into its own archive folder, and ORs the two results.
        /// </summary>
        public override uint Collect()
        {
            uint uiCollected = 0;
            ArchiveFolder = "Driver Logs";
            SourceFolder = DriverLogPath(false);
            uiCollected |= base.Collect();
            ArchiveFolder = "Driver Logs (Common)";
            SourceFolder = DriverLogPath(true);
            uiCollected |= base.Collect();
            return uiCollected;
        }//end of Collect
        /// <summary>
        /// True selects the all-users application data folder, which the constructor also uses as
        /// ETW output. False selects the per-user roaming folder.
        /// </summary>
        public static string DriverLogPath(bool bCommon)
        {
            return Path.Combine(
                Environment.GetFolderPath(bCommon ?
                    Environment.SpecialFolder.CommonApplicationData :
                    Environment.SpecialFolder.ApplicationData),
                "JalleTro\\Logs\\Driver");
        }//end of DriverLogPath
        #endregion Function

    }//end of class CColItemDriverLogs
    internal sealed class CColItemDriverInfo : CColItemTempFile
    {
        #region Function
        public CColItemDriverInfo(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjDrv)
        {
            ArchiveFolder = "Driver Info";
            SourceFilter = "DriverInfo.txt";
        }//end of CColItemDriverInfo
        public override uint Collect()
        {
            StreamWriter sw = null;
            try
            {
                // The drivers folder under the system directory.
                DirectoryInfo di = new DirectoryInfo(
                    Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.System),
                        "drivers"));
                #region Driver info to file
                sw = new StreamWriter(SourceFilterPath);
                sw.WriteLine("JalleTro Device Driver Information");
                sw.WriteLine();
                // Two name patterns are searched in turn; a file matching both, such as
                // "swabcswi.sys", is written twice.
                SaveFileInfos(ref sw, ref di, "sw*.sys");
                SaveFileInfos(ref sw, ref di, "*swi.sys");
                sw.Flush();
                sw.Close();
                sw = null;
                #endregion Driver info to file
                return base.Collect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                if (sw != null)
                {
                    sw.Close();
                }
            }
            // Reached only after an exception; no bits are reported.
            return 0;
        }//end of Collect
        void SaveFileInfos(ref StreamWriter sw, ref DirectoryInfo di, string strFilter)
        {
            FileInfo[] fis = di.GetFiles(strFilter);
            foreach (FileInfo fi in fis)
            {
                // FileVersionInfo.FileDescription may return null. force to string.empty
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(fi.FullName);
                // Only files whose version description contains the text are written; others
                // matching the pattern are skipped.
                if ((fvi.FileDescription ?? string.Empty).Contains("JalleTro"))
                {
                    sw.WriteLine(fi.Name);
                    sw.WriteLine("Company Name:     {0}", fvi.CompanyName);
                    sw.WriteLine("Legal Copyright:  {0}", fvi.LegalCopyright);
                    sw.WriteLine("Legal Trademarks: {0}", fvi.LegalTrademarks);
                    sw.WriteLine("Creation Time:    {0}", fi.CreationTimeUtc);
                    sw.WriteLine("File Size:        {0}", fi.Length);
                    sw.WriteLine(fvi.ToString());
                }
            }
        }//end of SaveFileInfos
        #endregion Function
    }//end of class CColItemDriverInfo
    internal sealed class CColItemBUTLogs : CColItemTempFile
    {
        public CColItemBUTLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjBUT)
        {
            ArchiveFolder = "BinUpdater";
            SourceFilter = "BinUpdater*.log";
            // RemoveTempFile is turned off here, as it is for the MSI and driver-install items.
            RemoveTempFile = false;
        }
    }//end of class CColItemBUTLogs
    internal sealed class CColItemAutoplayLogs : CColItemFolder
    {
        public CColItemAutoplayLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjAutoplay)
        {
            ArchiveFolder = "Autoplay";
            // Expands the Windows directory from the environment; only autoplay.log there is
            // taken.
            SourceFolder = Environment.ExpandEnvironmentVariables("%WinDir%");
            SourceFilter = "autoplay.log";
        }
    }//end of class CColItemAutoplayLogs
    internal sealed class CColItemDunSettings : CColItemRegKey
    {
        public CColItemDunSettings(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjDun)
        {
            ArchiveFolder = "DUN Settings";
            // The RemoteAccess service key is exported under the file name DUN.
            RegKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\RemoteAccess";
            RegFileName = "DUN";
        }
    }//end of class CColItemDunSettings
    internal sealed class CColItemMSILogs : CColItemTempFile
    {
        public CColItemMSILogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjMSI)
        {
            ArchiveFolder = "MSI";
            SourceFilter = "MSI*.log";
            // Windows Installer logs are collected in place, like the BinUpdater logs.
            RemoveTempFile = false;
        }
    }//end of class CColItemMSILogs
    internal sealed class CColItemDriverInstallLogs : CColItemTempFile
    {
        public CColItemDriverInstallLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjDrvInst)
        {
            ArchiveFolder = "Driver Install";
            SourceFilter = "drvinst*.log";
            RemoveTempFile = false;
        }
    }//end of class CColItemDriverInstallLogs
    internal sealed class CColItemSystemCrashDump : CColItemFolder
    {
        public CColItemSystemCrashDump(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjSysCrash)
        {
            ArchiveFolder = "System Crash Dump";
        }
        /// <summary>
        /// Two passes with the folder base class: minidumps from Minidump, then MEMORY.DMP from the
        /// Windows directory, both into the same archive folder. The results are ORed.
        /// </summary>
        public override uint Collect()
        {
            uint uiCollected = 0;
            string strWinDir = Environment.ExpandEnvironmentVariables("%WinDir%");
            SourceFolder = Path.Combine(strWinDir, "Minidump");
            SourceFilter = "*.dmp";
            uiCollected |= base.Collect();
            SourceFolder = strWinDir;
            SourceFilter = "MEMORY.DMP";
            uiCollected |= base.Collect();
            return uiCollected;
        }//end of Collect
    }//end of class CColItemSystemCrashDump
    internal sealed class CColItemWERLogs : CColItemFolder
    {
        public CColItemWERLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjWer)
        {
            ArchiveFolder = "WER";
            SourceFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "Microsoft\\Windows\\WER");
            // A report folder is taken only when its Report.wer is valid.
            SignatureFile = "Report.wer";
            // Searches report subfolders as well as the top WER folder.
            FileSearchOption = SearchOption.AllDirectories;
        }
    }//end of class CColItemWERLogs
    internal sealed class CColItemSetupApiLogs : CColItemFolder
    {
        public CColItemSetupApiLogs(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjSetupApi)
        {
            SourceFilter = "setupapi*.log";
        }
        /// <summary>
        /// Applies the same setupapi*.log filter twice: first to the inf folder into
        /// "SetupAPI\\inf", then to the Windows directory into "SetupAPI". The two results are
        /// ORed.
        /// </summary>
        public override uint Collect()
        {
            uint uiCollected = 0;
            string strWinDir = Environment.ExpandEnvironmentVariables("%WinDir%");
            ArchiveFolder = "SetupAPI\\inf";
            SourceFolder = Path.Combine(strWinDir, "inf");
            uiCollected |= base.Collect();
            ArchiveFolder = "SetupAPI";
            SourceFolder = strWinDir;
            uiCollected |= base.Collect();
            return uiCollected;
        }//end of Collect
    }//end of class CColItemSetupApiLogs
    // Class objects end
}//end of namespace SyleTra
