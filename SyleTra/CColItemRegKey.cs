/*
 * Exports a registry key with regedit /E into a .reg file in the temporary folder and archives it.
 * Subclasses set RegKey and RegFileName before each Collect call, and may call it repeatedly with
 * new values.
 */
using System;
using System.IO;

namespace SyleTra
{
    internal abstract class CColItemRegKey : CColItemCmdResult
    {
        public CColItemRegKey(ref Ionic.Zip.ZipFile zipPackage
                                        , ref CallbackProgress delProgress
                                        , ref DateTime timeStart
                                        , uint uiObjItemMask)
            : base(ref zipPackage, ref delProgress, ref timeStart, uiObjItemMask)
        {
            CmdName = "regedit.exe";
        }
        public override uint Collect()
        {
            if (RegKey == null)
            {
                throw new ArgumentException("Invalid regkey");
            }
            const string strQuote = "\"";
            // For key HKEY_CURRENT_USER\X and file name A, this builds /E "<temp>\A.reg"
            // "HKEY_CURRENT_USER\X". The quotes keep spaces in either path together.
            Arguments = "/E " + strQuote + SourceFilterPath + strQuote + " " + strQuote + RegKey + strQuote;
            return base.Collect();
        }
        protected string RegKey
        {
            get { return m_strKey; }
            set
            {
                // Only a full root name with its trailing backslash is accepted, so a short form
                // such as HKLM\X or a bare root throws ArgumentException; a null value throws from
                // StartsWith.
                if (value.StartsWith("HKEY_LOCAL_MACHINE\\")
                    || value.StartsWith("HKEY_CURRENT_USER\\")
                    || value.StartsWith("HKEY_USERS\\")
                    || value.StartsWith("HKEY_CLASSES_ROOT\\")
                    || value.StartsWith("HKEY_CURRENT_CONFIG\\"))
                {
                    m_strKey = value;
                    return;
                }
                throw new ArgumentException("Invalid regkey");
            }
        }
        protected string RegFileName
        {
            get { return SourceFilter; }
            set
            {
                const string strRegExtension = ".reg";
                // The extension check is case-sensitive: Name becomes Name.reg and Name.reg stays
                // as it is, but Name.REG becomes Name.REG.reg.
                if (Path.GetExtension(value) == strRegExtension)
                {
                    SourceFilter = value;
                    return;
                }
                SourceFilter = value + strRegExtension;
            }
        }

        private string m_strKey;
    }
}//namespace SyleTra
