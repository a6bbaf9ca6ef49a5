/*
 * Temporarily switches a registry tree of logging settings to maximum logging and puts the earlier
 * settings back when the object is finalized. The constructor checks a marker stored as the
 * default value of a sibling backup key, copies any existing tree there, records the restore
 * action and writes maximum-logging values. The finalizer uses that recorded action to delete the
 * changed tree, copy the backup back when there was one, and remove the backup. Subclasses choose
 * the hive and the subkey lists.
 */
using System;
using Microsoft.Win32;

namespace SyleTra
{
    // "ToolBox Debug" (TBD) settings.

    abstract class CTBDLogging
    {
        /// <summary>
        /// Action the finalizer must take, stored as an int in the backup key's default value:
        /// NeedRestore (1) copies the backup back, NeedDelete (2) only removes the changed tree
        /// because none existed before, and Normal (0) means nothing was changed.
        /// </summary>
        enum BackupCode
        {
            eTBDNormal,
            eTBDNeedRestore,
            eTBDNeedDelete
        }

        private static char Underscore
        {
            get
            {
                return '_';
            }
        }

        private static string TBDKey
        {
            get
            {
                return @"SOFTWARE\ToolBoxDebug";
            }
        }

        private static string TBDBackupKey
        {
            get
            {
                return TBDKey + Underscore;
            }
        }

        /// <summary>
        /// Full paths with the hive name prefixed, as Registry.SetValue and the marker read need;
        /// the local-machine backup variant, for example, is
        /// HKEY_LOCAL_MACHINE\SOFTWARE\ToolBoxDebug_ beside the relative TBDKey.
        /// </summary>
        public static string CurrentUserTBDKey
        {
            get
            {
                return @"HKEY_CURRENT_USER\" + TBDKey;
            }
        }

        public static string CurrentUserTBDBackupKey
        {
            get
            {
                return CurrentUserTBDKey + Underscore;
            }
        }

        public static string LocalMachineTBDKey
        {
            get
            {
                return @"HKEY_LOCAL_MACHINE\" + TBDKey;
            }
        }

        public static string LocalMachineTBDBackupKey
        {
            get
            {
                return LocalMachineTBDKey + Underscore;
            }
        }

        /// <summary>
        /// Only settable from outside; when false, the finalizer leaves the maximum-logging
        /// settings and the backup key in place.
        /// </summary>
        public bool RestoreOnExit
        {
            private get
            {
                return m_bRestoreOnExit;
            }

            set
            {
                m_bRestoreOnExit = value;
            }
        }

        private BackupCode m_eBackupCode;
        private bool m_bRestoreOnExit;

        // platform-specific impl
        protected abstract string FullTBDKey();
        protected abstract string FullTBDBackupKey();
        protected abstract RegistryKey GetRootKey();
        protected abstract string[] GetStrSubKeys();

        // sub keys that shouldn't be read (reading causes issues)
        protected abstract string[] GetStrSubKeysNoRead();

        /// <summary>
        /// A marker left by a run that was not restored wins: the code is kept and the constructor
        /// returns without changing the registry, so this object's finalizer performs the pending
        /// restore or delete. Otherwise the code comes from whether the tree exists.
        /// </summary>
        public CTBDLogging()
        {
            m_bRestoreOnExit = true;

            // A stored 1 maps to NeedRestore and 2 to NeedDelete; any other text, or null, is
            // treated as no pending backup.
            string strBackup = CSyleTra.GetRegValue(FullTBDBackupKey(), "", 0);
            if (strBackup != null)
            {
                if (strBackup == ((int)BackupCode.eTBDNeedRestore).ToString())
                {
                    m_eBackupCode = BackupCode.eTBDNeedRestore;
                }
                else if (strBackup == ((int)BackupCode.eTBDNeedDelete).ToString())
                {
                    m_eBackupCode = BackupCode.eTBDNeedDelete;
                }
                else
                {
                    m_eBackupCode = BackupCode.eTBDNormal;
                }
            }
            else
            {
                m_eBackupCode = BackupCode.eTBDNormal;
            }

            if (m_eBackupCode != BackupCode.eTBDNormal)
            {
                Console.WriteLine("Previous backup was not restored in previous session");
                return;
            }

            RegistryKey rkTBD = GetRootKey().OpenSubKey(TBDKey);
            if (rkTBD != null)
            {
                m_eBackupCode = BackupCode.eTBDNeedRestore;
                rkTBD.Close();
            }
            else
            {
                m_eBackupCode = BackupCode.eTBDNeedDelete;
            }

            if (m_eBackupCode != BackupCode.eTBDNeedDelete)
            {
                try
                {
                    CopyKey(GetRootKey(), TBDKey, TBDBackupKey);
                    Console.WriteLine("TBD settings backed-up");
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine("Cannot backup TBD settings");
                    // Falling back to Normal means no marker is written, logging is not changed
                    // and the finalizer deletes nothing.
                    m_eBackupCode = BackupCode.eTBDNormal;
                }
            }

            if (m_eBackupCode != BackupCode.eTBDNormal)
            {
                try
                {
                    // Writing the marker creates the backup key if needed and happens before
                    // logging changes, so a process ending before finalization leaves a marker for
                    // the next run.
                    Registry.SetValue(FullTBDBackupKey(), "", (int)m_eBackupCode);

                    // Its false return is not checked; a partial write is still undone by the
                    // finalizer because the code is already not Normal.
                    SetMaxLogging();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        ~CTBDLogging()
        {
            if (m_bRestoreOnExit)
            {
                try
                {
                    // The changed tree is removed first because the copy below only adds and
                    // overwrites values, so maximum-logging values would otherwise survive the
                    // restore.
                    if (m_eBackupCode != BackupCode.eTBDNormal)
                    {
                        GetRootKey().DeleteSubKeyTree(TBDKey);
                    }

                    if (m_eBackupCode == BackupCode.eTBDNeedRestore)
                    {
                        CopyKey(GetRootKey(), TBDBackupKey, TBDKey);
                        Registry.SetValue(FullTBDKey(), "", "");
                    }

                    // The backup and its marker go last, so a failure earlier in the restore
                    // leaves them for the next constructor to report.
                    GetRootKey().DeleteSubKeyTree(TBDBackupKey);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine("Cannot restore current user TBD settings");
                }
            }
        }

        /// <summary>
        /// Puts information-level common values on the tree root and trace-level values with the
        /// flags set on each listed subkey, with TBCT_READ 0 instead of 1 for the no-read list.
        /// Returns false after logging if any write throws.
        /// </summary>
        private bool SetMaxLogging()
        {
            try
            {
                RegistryKey rkTBD = GetRootKey().CreateSubKey(TBDKey);
                SetCommonValues(rkTBD, false);

                foreach (string strSubKey in GetStrSubKeys())
                {
                    SetMaxLoggingKey(rkTBD, strSubKey, true);
                }

                foreach (string strSubKey in GetStrSubKeysNoRead())
                {
                    SetMaxLoggingKey(rkTBD, strSubKey, false);
                }
                rkTBD.Close();

                Console.WriteLine("Set TBD for maximum logging");
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                Console.WriteLine("Cannot set TBD for maximum logging");
                return false;
            }

            return true;
        }

        private void SetMaxLoggingKey(RegistryKey parentKey, string strSubKey, bool bReadSet)
        {
            RegistryKey rkSubKey = parentKey.CreateSubKey(strSubKey);
            SetCommonValues(rkSubKey, true);

            rkSubKey.SetValue("TBDCT_ALL_FUNCTIONS", 0x1, RegistryValueKind.DWord);
            rkSubKey.SetValue("TBDCT_ALL_MEMORY", 0x1, RegistryValueKind.DWord);
            rkSubKey.SetValue("TBCT_INFO", 0x1, RegistryValueKind.DWord);

            if (bReadSet)
            {
                rkSubKey.SetValue("TBCT_READ", 0x1, RegistryValueKind.DWord);
            }
            else
            {
                rkSubKey.SetValue("TBCT_READ", 0x0, RegistryValueKind.DWord);
            }
            rkSubKey.Close();
        }

        private void SetCommonValues(RegistryKey key, bool bLevelTrace)
        {
            key.SetValue("OutputToFile", 0x1, RegistryValueKind.DWord);
            key.SetValue("OutputToDebug", 0x1, RegistryValueKind.DWord);
            key.SetValue("MaxLogSize", 0x1E8480, RegistryValueKind.DWord);
            key.SetValue("TraceLevelAll", (bLevelTrace) ? "TBDOL_TRACE" : "TBDOL_INFORMATION");
        }

        /// <summary>
        /// Creates or opens the destination, then opens the source read-only; the source must
        /// exist, as a null source would fail in RecurseCopyKey. Always returns true, so failures
        /// reach callers only as exceptions.
        /// </summary>
        private bool CopyKey(RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {

            //Create new key
            using (RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName))
            {
                //Open the sourceKey we are copying from
                using (RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy))
                {
                    RecurseCopyKey(sourceKey, destinationKey);
                }
            }

            return true;
        }

        /// <summary>
        /// Copies values first, each with its original kind, then recurses depth-first into every
        /// subkey, disposing each pair of subkey handles after its recursion.
        /// </summary>
        private void RecurseCopyKey(RegistryKey sourceKey, RegistryKey destinationKey)
        {
            //copy all the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                // Read unexpanded, so an expandable string is copied as it was written.
                object objValue = sourceKey.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                RegistryValueKind valKind = sourceKey.GetValueKind(valueName);
                destinationKey.SetValue(valueName, objValue, valKind);
            }

            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                //Get the source subkey
                using (RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName))
                {
                    //Create the destination subkey
                    using (RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName))
                    {
                        RecurseCopyKey(sourceSubKey, destSubKey);
                    }
                }
            }
        }
    }
}
