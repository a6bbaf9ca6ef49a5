/*
 * Builds a msinfo32 call that writes an .nfo report to MSInfo32.nfo in the temporary folder. The
 * command-result collection then archives that file under MSInfo32.
 */
using System;
using Microsoft.Win32;

namespace SyleTra
{
	internal sealed class CColItemMSInfo32 : CColItemCmdResult
	{
		public CColItemMSInfo32(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjOSInfo)
		{
			ArchiveFolder = "MSInfo32";
			SourceFilter = "MSInfo32.nfo";
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Shared Tools\\MSInfo"))
			{
				CmdName = GetRegValue(key, "Path");
			}
            // GetRegValue returns an empty string when the key or its Path value is missing, so
            // the bare executable name is used instead.
            if (CmdName.Length == 0)
            {
                CmdName = "msinfo32.exe";
            }
            Arguments = "/nfo \"" + SourceFilterPath + "\"";
            // The report is limited to the listed categories only on OS major versions below 6.
            if (Environment.OSVersion.Version.Major < 6)
            {
                Arguments += " /categories +Resources+ComponentsModem+ComponentsNetwork+ComponentsPorts+ComponentsStorage+ComponentsProblemDevices+ComponentsUSB+SWEnvDrivers+SWEnvSignedDrivers+SWEnvEnvVars+SWEnvRunningTasks+SWEnvLoadedModules+SWEnvServices";
            }
		}
	}
}//namespace SyleTra
