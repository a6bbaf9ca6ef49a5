/*
 * Runs ipconfig /all, captures its standard output into IPConfig.txt in the temporary folder and
 * archives that file under IPConfig.
 */
using System;

namespace SyleTra
{
	internal sealed class CColItemIPConfig : CColItemCmdResult
	{
		public CColItemIPConfig(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjIPCfg)
		{
			ArchiveFolder = "IPConfig";
			SourceFilter = "IPConfig.txt";
			CmdName = "ipconfig.exe";
			Arguments = "/all";
			RedirectOutput = true;
		}
	}
}//namespace SyleTra
