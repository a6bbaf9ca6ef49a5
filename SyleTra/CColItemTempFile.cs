/*
 * Sets the source folder to the system temporary folder and remembers every file it adds to the
 * package, so Cleanup can delete those files afterwards. Subclasses create their files there
 * before calling the inherited Collect.
 */
using System;
using System.IO;

namespace SyleTra
{
	internal abstract class CColItemTempFile : CColItemFolder
	{
		public CColItemTempFile(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart
										, uint uiObjItemMask)
							: base(ref zipPackage, ref delProgress, ref timeStart, uiObjItemMask)
		{
            SourceFolder = Path.GetTempPath();
            m_bRemoveTempFile = true;
            m_arrAddedFileList = new System.Collections.ArrayList();
		}
        protected override void NotifyAddedFile(string strFileAdded, string strDestFolder)
        {
            base.NotifyAddedFile(strFileAdded, strDestFolder);
            if(m_bRemoveTempFile)
            {
                // The full source path is recorded, and that is the path Cleanup later deletes.
                m_arrAddedFileList.Add(strFileAdded);
            }
        }
        /// <summary>
        /// Deletes the recorded files. Zip entries added by path are read from disk when the
        /// package is saved, so this belongs after the save.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            try
            {
                foreach (string strFile in m_arrAddedFileList)
                {
                    // A failed delete is logged and the loop moves on to the next file; the list
                    // is cleared once the loop ends.
                    try
                    {
                        Console.WriteLine("Deleting file {0}", strFile);
                        File.Delete(strFile);
                    }
                    catch (Exception exc)
                    {
                        Console.WriteLine(exc.Message);
                        Console.WriteLine(exc.StackTrace);
                    }
                }
                m_arrAddedFileList.Clear();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
        }
        /// <summary>
        /// Set to false to stop recording, so files added after that stay on disk.
        /// </summary>
        protected bool RemoveTempFile { set { m_bRemoveTempFile = value; } }
		private System.Collections.ArrayList m_arrAddedFileList;
        private bool m_bRemoveTempFile;
	}
}//namespace SyleTra
