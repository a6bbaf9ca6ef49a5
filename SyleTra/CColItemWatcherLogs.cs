using System;
using System.IO;

namespace SyleTra
{
	/// <summary>
	/// Collects log folders for the current user, all users, and the two service profiles.
	/// </summary>
	internal sealed class CColItemWatcherLogs : CColItemFolder
    {
		public CColItemWatcherLogs(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjApp)
		{
		}
        /// <summary>
        /// 
        /// From MSDN - http://msdn.microsoft.com/en-us/library/5dkk8aho.aspx
        /// 
        /// In certain cases, for enhanced security, a service may run in the operating system account, 
        /// to which you cannot easily assign a name and password. In these cases, 
        /// leave the user name and password blank and use one of the following names in your code.
        ///
        /// 
        /// Well-known account name	Meaning
        /// .\LocalSystem	A service that runs in the context of the LocalSystem account. 
        ///                 This account has extensive privileges on the local computer, but acts as an anonymous 
        ///                 account on the network. 
        /// NT AUTHORITY\LocalService	A service that runs in the context of the LocalService account, 
        ///                 which acts as a nonprivileged user on the local computer, and as an anonymous 
        ///                 user on the network.
        /// NT AUTHORITY\NetworkService	A service that runs in the context of the NetworkService account, 
        ///                 which has user-level access on the local computer and acts as the computer's credentials 
        ///                 on the network.
        ///
        /// On Windows Vista and later systems, services do not run in the context of the LocalSystem account. 
        /// To create a service that runs in the context of the LocalSystem account, specify one of the built-in services accounts.
        /// </summary>
        public override uint Collect()
        {
            uint uiCollected = 0;
            ArchiveFolder = "Watcher";
            SourceFolder = LogFileFolder(Environment.SpecialFolder.ApplicationData, null);
            uiCollected |= base.Collect();
            //Now let's collect logs from the common application data folder
            ArchiveFolder = "Watcher (Common)";
            SourceFolder = LogFileFolder(Environment.SpecialFolder.CommonApplicationData, null);
            uiCollected |= base.Collect();
            //Now let's collect logs for LocalService:
            //On Vista and later platform, the service account for LocalService is:
            // C:\Windows\ServiceProfiles\LocalService
            //On XP, the service account for LocalService is:
            // C:\Documents and Settings\LocalService
            string strAppdataRelPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).Substring(Environment.GetEnvironmentVariable("USERPROFILE").Length + 1);
            ArchiveFolder = "Watcher (Local System Services)";
            // The service profile root differs by OS major version, so the same relative path is
            // applied to each.
            SourceFolder = (Environment.OSVersion.Version.Major >= 6) ?
                            LogFileFolder("windir", Path.Combine(@"ServiceProfiles\LocalService", strAppdataRelPath)) :
                            LogFileFolder("SystemDrive", Path.Combine(@"Documents and Settings\LocalService", strAppdataRelPath));
            uiCollected |= base.Collect();
            ArchiveFolder = "Watcher (System Services)";
            // The system folder plus Config\systemprofile is the LocalSystem profile location.
            SourceFolder = LogFileFolder(Environment.SpecialFolder.System, Path.Combine("Config\\systemprofile", strAppdataRelPath));
            uiCollected |= base.Collect();
            return uiCollected;
        }
        private string LogFileFolder(Environment.SpecialFolder folder, string subFolder)
        {
            string strFolder = Environment.GetFolderPath(folder);
            if (subFolder != null)
            {
                strFolder = Path.Combine(strFolder, subFolder);
            }
            return Path.Combine(strFolder, SWLogFolder);
        }
        private string LogFileFolder(string envFolder, string subFolder)
        {
            // Returns null for an undefined variable.
            string strFolder = Environment.GetEnvironmentVariable(envFolder);
            if(subFolder != null)
            {
                strFolder = Path.Combine(strFolder, subFolder);
            }
            return Path.Combine(strFolder, SWLogFolder);
        }
        string SWLogFolder { get { return "Jalsanix Wireless\\Logs"; } }
	}
}//namespace SyleTra
