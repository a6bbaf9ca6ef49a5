/*
 * Archives two single files from the application-data folder tree under WebUpdater. It switches
 * SourceFolder and SourceFilter between two calls of the folder scan and ORs the results.
 */
using System;
using System.IO;

namespace SyleTra
{
	internal sealed class CColItemWebUpdaterCfg : CColItemFolder
	{
		public CColItemWebUpdaterCfg(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjWebUpt)
		{
			ArchiveFolder = "WebUpdater";
		}
        public override uint Collect()
        {
            uint uiCollected = 0;
            SourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalsanix Wireless\\WebUpdt");
            SourceFilter = "DeviceCache.xml";
            // Each file counts only if it was written after the start time; a missing folder is
            // logged inside the scan and gives 0.
            uiCollected |= base.Collect();
            SourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalsanix Wireless\\WebUpdt\\TRUUpdater\\tmp");
            SourceFilter = "Tmp.umf";
            uiCollected |= base.Collect();
            return uiCollected;
        }
	}
}//namespace SyleTra
