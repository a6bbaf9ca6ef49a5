/*
 * Copies files from a source folder into the zip package under an archive folder. Only files
 * written after the collection start time and readable at that moment are counted. The public
 * Collect turns the recursive count into ObjItemMask or 0. The private overload checks an optional
 * signature file, adds matching files, reports each one through NotifyAddedFile and descends into
 * subfolders when the search option asks for it.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace SyleTra
{
	internal abstract class CColItemFolder : CCollectionItem
	{
        public CColItemFolder(ref ZipFile zipPackage
                               , ref CallbackProgress delProgress
                               , ref DateTime timeStart
                               , uint uiObjItemMask)
            : base(ref zipPackage, ref delProgress, ref timeStart, uiObjItemMask)
        {
            // Defaults: every file, top folder only, no signature check.
            SourceFilter = "*.*";
            m_searchOption = SearchOption.TopDirectoryOnly;
            m_strSignatureFile = null;
        }
        public override uint Collect()
        {
            try
            {
                uint uiCollected = Collect(new DirectoryInfo(m_strSrcFolder), ArchiveFolder);
                // Any positive count maps to the item's mask; for example, 3 files gives
                // ObjItemMask and none gives 0.
                return (uiCollected > 0) ? ObjItemMask : 0;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
            return 0;
        }
        public override void Cleanup()
        {

        }
        private uint Collect(DirectoryInfo di, string strArchiveFolder)
		{
            // Only used for progress reports: the package name joined with the archive path.
            string strDestination = Path.Combine(m_zipPackage.Name, strArchiveFolder);
            uint collected = 0;
            //check if signature file is presented and is valid.
            //if not, no need to continue.
            if (SignatureFile != null)
            {
                try
                {
                    // Every file matching the signature pattern must pass ValidateFile. One
                    // failure returns 0 before any file is added or any subfolder is visited,
                    // while no match at all lets the scan go on. Errors here are logged and the
                    // scan continues.
                    FileInfo[] arrSigFiles = di.GetFiles(SignatureFile);
                    foreach (FileInfo fiSignature in arrSigFiles)
                    {
                        if (!ValidateFile(fiSignature))
                        {
                            Console.WriteLine("Signature file {0} is invalid, quit folder {1}", fiSignature.Name, di.FullName);
                            return 0;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
            }
            try
            {
                // The filter is a wildcard pattern for GetFiles, not a path. An error here, such
                // as a missing folder, leaves the count for this level at 0.
                FileInfo[] arrFiles = di.GetFiles(m_strSrcFilter);
                foreach (FileInfo fi in arrFiles)
                {
                    if (ValidateFile(fi))
                    {
                        m_zipPackage.AddFile(fi.FullName, strArchiveFolder);
                        collected++;
                        NotifyAddedFile(fi.FullName, strDestination);     // notify
                    }
                    else
                    {
                        Console.WriteLine("Ignore file {0}", fi.FullName);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
            }
            if (FileSearchOption == SearchOption.AllDirectories)
            {
                try
                {
                    DirectoryInfo[] subDirs = di.GetDirectories();
                    foreach (DirectoryInfo subDir in subDirs)
                    {
                        // A subfolder named Old is stored under ArchiveFolder\Old, and its count
                        // is added to this level's.
                        collected += Collect(subDir, Path.Combine(strArchiveFolder, subDir.Name));
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine(exc.Message);
                    Console.WriteLine(exc.StackTrace);
                }
            }
            Console.WriteLine("{0} items collected from {1}", collected, di.FullName);
            return collected;
		}
        protected virtual bool ValidateFile(FileInfo fi)
        {
            // The file must be strictly later than the start time, so one last written exactly at
            // that moment is skipped; it must also open for reading.
            return (fi.LastWriteTime > ColStartTime) && HasReadAccess(fi.FullName);
        }
        protected virtual  void NotifyAddedFile(string strFileAdded, string strDestFolder)
        {
            if (m_delProgress != null)
            {
                // BeginInvoke runs the callback asynchronously, so collection doesn't wait for the
                // progress handler.
                m_delProgress.BeginInvoke(strFileAdded, strDestFolder, null, null);
            }
        }
        protected string SourceFolder { get { return m_strSrcFolder; } set { m_strSrcFolder = value; } }
        protected string SourceFilter { get { return m_strSrcFilter; } set { m_strSrcFilter = value; } }
        /// <summary>
        /// Command subclasses use this as the output file path, so for them SourceFilter holds a
        /// plain file name rather than a wildcard.
        /// </summary>
        protected string SourceFilterPath { get { return Path.Combine(SourceFolder, SourceFilter); } }
        protected SearchOption FileSearchOption { get { return m_searchOption; } set { m_searchOption = value; } }
        protected string SignatureFile { get { return m_strSignatureFile; } set { m_strSignatureFile = value; } }
		private bool HasReadAccess(string filePath)
		{
			// Opening with Read, Write and Delete sharing lets a file that another process holds
			// open for writing still count as readable. Any failure to open returns false.
			try
            {
                //Let's test whether file is accessible
                Stream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete);
                stream.Close();
            }
            catch(Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
                return false;
            }
			return true;
		}

        private string m_strSrcFolder;
        private string m_strSignatureFile;
        private string m_strSrcFilter;
        private SearchOption m_searchOption;
	}
}//namespace SyleTra
