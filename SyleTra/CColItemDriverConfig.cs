/*
 * Exports every service registry key whose name begins with "sw", ignoring case, as its own .reg
 * file under Driver Settings. It reuses the registry-export step once per key and ORs the results
 * together.
 */
using System;
using Microsoft.Win32;

namespace SyleTra
{
    internal sealed class CColItemDriverConfig : CColItemRegKey
    {
        public CColItemDriverConfig(ref Ionic.Zip.ZipFile zipPackage
                                        , ref CallbackProgress delProgress
                                        , ref DateTime timeStart)
            : base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjDrvCfg)
        {
            ArchiveFolder = "Driver Settings";
        }
        public override uint Collect()
        {
            uint uiCollected = 0;
            try
            {
                const string strServicesKeyName = @"SYSTEM\CurrentControlSet\Services";
                const string strServicesLongKeyName = @"HKEY_LOCAL_MACHINE\" + strServicesKeyName;
                RegistryKey key = Registry.LocalMachine.OpenSubKey(strServicesKeyName);
                string[] arrServices = key.GetSubKeyNames();
                key.Close();
                foreach (string driver in arrServices)
                {
                    // For a subkey such as SWabc, RegKey becomes
                    // HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\SWabc and the file
                    // becomes SWabc.reg.
                    if (driver.ToLower().StartsWith("sw"))    //Select key starting with sw
                    {
                        RegKey = strServicesLongKeyName + "\\" + driver;
                        RegFileName = driver;
                        uiCollected |= base.Collect();
                    }
                }
            }
            catch (Exception exc)
            {
                // A failure, including a missing Services key (OpenSubKey then gives null), stops
                // the loop but keeps the bits already collected.
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
            return uiCollected;
        }
    }
}//namespace SyleTra
