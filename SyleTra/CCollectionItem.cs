/*
 * Base for the collection items: it holds the zip package, the progress callback, the collection
 * start time and the item's bit mask, and declares Collect and Cleanup. The subclasses here return
 * that mask from Collect when they gathered something and 0 otherwise.
 */
using System;
using Microsoft.Win32;
using Ionic.Zip;

namespace SyleTra
{
    internal abstract class CCollectionItem
    {
        public CCollectionItem(ref ZipFile zipPackage
                               , ref CallbackProgress delProgress
                               , ref DateTime timeStart, uint uiObjItemMask)
        {
            m_zipPackage = zipPackage;
            m_delProgress = delProgress;
            m_timeStart = timeStart;
            m_uiObjItemMask = uiObjItemMask;
        }
        public abstract uint Collect();
        public abstract void Cleanup();
        protected DateTime ColStartTime { get { return m_timeStart; } }
        protected string ArchiveFolder { get { return m_strArchiveFolder; } set { m_strArchiveFolder = value; } }
        /// <summary>
        /// Returns the named value as text. It returns an empty string when the key or name is
        /// null, when the value is missing, or when reading throws.
        /// </summary>
        protected string GetRegValue(RegistryKey key, string value)
        {
            try
            {
                if (key != null && value != null)
                {
                    object objVal = key.GetValue(value);
                    if (objVal != null)
                        return objVal.ToString();
                }
            }
            catch(Exception)
            {

            }
            return "";
        }
		public uint ObjItemMask { get { return m_uiObjItemMask; } }
        protected ZipFile m_zipPackage;
        protected CallbackProgress m_delProgress;
        private DateTime m_timeStart;
        private string m_strArchiveFolder;
		private uint m_uiObjItemMask;
    }
}//namespace SyleTra
