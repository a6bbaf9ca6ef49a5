using System;
using System.IO;

namespace SyleTra
{
	/// <summary>
	/// Collects two fixed files from two folders under the roaming application data folder.
	/// </summary>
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
            uint uiCollected1 = 0;
            uint uiCollected2 = 0;
            SourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalsanix Wireless\\WebUpdt");
            SourceFilter = "DeviceCache.xml";
            // SourceFolder and SourceFilter are overwritten between the two calls, so each
            // base.Collect must run before the next assignment.
            uiCollected1 = base.Collect();
            SourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Jalsanix Wireless\\WebUpdt\\TRUUpdater\\tmp");
            SourceFilter = "Tmp.umf";
            uiCollected2 = base.Collect();
            return uiCollected1 | uiCollected2;
        }
	}
}//namespace SyleTra
