/*
 * Binds the backup-and-maximum-logging behaviour to the current-user hive, turning the relative
 * key into HKEY_CURRENT_USER paths for the marker and restore writes.
 */
using Microsoft.Win32;

namespace SyleTra
{
    // "ToolBox Debug" (TBD) settings for current user
    sealed class CTBDLoggingCU : CTBDLogging
    {
        /// <summary>
        /// Each name becomes a subkey of the logging tree at trace level with TBCT_READ 1; a name
        /// also in the no-read list would be written twice and end with TBCT_READ 0.
        /// </summary>
        string[] strSubKeys =
        {
            "BinUpdater",
            "cxnmgr",
            "GpsUI",
            "PI_FirmwareDLL",
            "PI_MSIDLL",
            "PI_WatcherDLL",
            "PI_WebUpdtDLL",
            "profmgr",
            "SwiApiTransport",
            "SwiCardDetect",
            "SwiCardDetectX",
            "SwiCxnMgr",
            "SwiDevInfo",
            "SwiDialup",
            "SwiGSM",
            "SwiPhonebkUI",
            "SwiProfileMgr",
            "SwiSMS",
            "SwiSMSUI",
            "SwiStatsDB",
            "SwiStrRes",
            "SwiVoice",
            "TRUUpdater",
            "Voice",
            "Watcher",
            "WebUpdtAPI"
         };

        /// <summary>
        /// Subkeys written with TBCT_READ 0; their other values match the list above.
        /// </summary>
        string[] strSubKeysNoRead =
        {
            "SwiApiInterface",
            "SwiApiInterfaceX",  // reading prevents communication with device
            "SwiApiMux",
            "SwiApiMuxX"         // reading prevents communication with device
        };

        /// <summary>
        /// Field initializers run before the base constructor, so both arrays are ready when it
        /// calls GetStrSubKeys and GetStrSubKeysNoRead.
        /// </summary>
        public CTBDLoggingCU()
            : base()
        {
        }

        protected override string FullTBDKey()
        {
            return CurrentUserTBDKey;
        }

        protected override string FullTBDBackupKey()
        {
            return CurrentUserTBDBackupKey;
        }

        protected override RegistryKey GetRootKey()
        {
            return Registry.CurrentUser;
        }

        protected override string[] GetStrSubKeys()
        {
            return strSubKeys;
        }

        protected override string[] GetStrSubKeysNoRead()
        {
            return strSubKeysNoRead;
        }
    }
}
