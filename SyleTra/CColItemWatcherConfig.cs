/*
 * Exports a fixed series of machine, current-user and default-user registry keys, each into its
 * own .reg file under Watcher Config. For each one it sets RegKey and RegFileName and calls the
 * registry-export step. The results are ORed, so the item reports its mask if any single export
 * produced a file.
 */
using System;

namespace SyleTra
{
	internal sealed class CColItemWatcherConfig : CColItemRegKey
	{
		public CColItemWatcherConfig(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjSWCfg)
		{
			ArchiveFolder = "Watcher Config";
		}
		public override uint Collect()
		{
			uint uiCollected = 0;
			//Collect for all users
			RegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Jalsanix Wireless Inc";
			RegFileName = "HKLM_JalsanixWireless";
			// A key that yields no .reg file contributes 0, and the remaining keys are still
			// tried.
			uiCollected |= base.Collect();
			RegKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\ToolBoxDebug";
			RegFileName = "HKLM_ToolBoxDebug";
			uiCollected |= base.Collect();
			RegKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\swinstst";
			RegFileName = "HKLM_SWINSTST";
			uiCollected |= base.Collect();
            RegKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\swcustcfg";
            RegFileName = "HKLM_SWCUSTCFG";
            uiCollected |= base.Collect();
            RegKey = "HKEY_CURRENT_USER\\SOFTWARE\\Jalsanix Wireless Inc";
            RegFileName = "HKCU_JalsanixWireless";
            uiCollected |= base.Collect();
            // These four keys come from CTBDLogging. A value that fails the RegKey root check
            // throws ArgumentException here; it isn't caught in this method and stops the
            // remaining exports.
            RegKey = CTBDLogging.CurrentUserTBDKey;
            RegFileName = "HKCU_ToolBoxDebug";
            uiCollected |= base.Collect();
            RegKey = CTBDLogging.CurrentUserTBDBackupKey;
            RegFileName = "HKCU_ToolBoxDebug_Backup";
            uiCollected |= base.Collect();
            RegKey = CTBDLogging.LocalMachineTBDKey;
            RegFileName = "HKLM_ToolBoxDebug";
            uiCollected |= base.Collect();
            RegKey = CTBDLogging.LocalMachineTBDBackupKey;
            RegFileName = "HKLM_ToolBoxDebug_Backup";
            uiCollected |= base.Collect();
			RegKey = "HKEY_USERS\\.DEFAULT\\SOFTWARE\\Jalsanix Wireless Inc";
			RegFileName = "HKU_JalsanixWireless";
			uiCollected |= base.Collect();
			RegKey = "HKEY_USERS\\.DEFAULT\\SOFTWARE\\ToolBoxDebug";
			RegFileName = "HKU_ToolBoxDebug";
			uiCollected |= base.Collect();
			return uiCollected;
		}
	}
}//namespace SyleTra
