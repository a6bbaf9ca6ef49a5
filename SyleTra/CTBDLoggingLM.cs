/*
 * Applies the same behaviour to the local-machine hive with its own shorter subkey lists; the base
 * class catches and logs any failure to write there.
 */
using Microsoft.Win32;

namespace SyleTra
{
    // "ToolBox Debug" (TBD) settings for local machine
    sealed class CTBDLoggingLM : CTBDLogging
    {
        // SOFTWARE\ToolBoxDebug

        string[] strSubKeys =
        {
            "SwiCardDetectX",
            "SwiCardDetectSvc"
        };

        /// <summary>
        /// Written with TBCT_READ 0, while the two names above get 1.
        /// </summary>
        string[] strSubKeysNoRead =
        {
            "SwiApiInterfaceX",
            "SwiApiMuxX"
        };

        /// <summary>
        /// As in the current-user class, the arrays are set before the base constructor uses them.
        /// </summary>
        public CTBDLoggingLM()
            : base()
        {
        }

        protected override string FullTBDKey()
        {
            return LocalMachineTBDKey;
        }

        protected override string FullTBDBackupKey()
        {
            return LocalMachineTBDBackupKey;
        }

        protected override RegistryKey GetRootKey()
        {
            return Registry.LocalMachine;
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
