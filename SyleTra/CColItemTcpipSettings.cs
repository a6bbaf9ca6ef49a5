/*
 * Exports the TCP/IP service registry key into the archive through the inherited registry export.
 */
using System;
using Microsoft.Win32;

namespace SyleTra
{
	/// <summary>
	/// Exports the TCP/IP service key as TCPIP.reg.
	/// </summary>
	internal sealed class CColItemTcpipSettings : CColItemRegKey
	{
		public CColItemTcpipSettings(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjTcpip)
		{
			ArchiveFolder = "TCPIP Settings";
			// Given in full HKEY_LOCAL_MACHINE form, as the other registry exports use.
			RegKey = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\Tcpip";
            RegFileName = "TCPIP";
		}
	}
}//namespace SyleTra
