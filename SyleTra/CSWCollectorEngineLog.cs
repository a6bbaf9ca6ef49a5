using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace SyleTra
{
    /// <summary>
    /// Records what the engine writes to the console during one collection, each line prefixed
    /// with its time, into LogPath in the temp folder, while still echoing it to the console.
    /// Close ends the recording and gives the console its writer back.
    /// </summary>
    internal sealed class CSWCollectorEngineLog : TextWriter
    {
        public CSWCollectorEngineLog()
        {
            m_console = Console.Out;
            // Shared so that the engine log item can open the file while it is being written.
            m_file = new StreamWriter(new FileStream(LogPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete));
            m_bLineStart = true;
            Console.SetOut(this);
        }
        public override Encoding Encoding { get { return m_console.Encoding; } }
        public override void Write(char value)
        {
            if (m_file != null)
            {
                if (m_bLineStart)
                {
                    m_file.Write("{0:yyyy-MM-dd HH:mm:ss.fff} ", DateTime.Now);
                }
                m_file.Write(value);
                m_bLineStart = (value == '\n');
                if (m_bLineStart)
                {
                    m_file.Flush();
                }
            }
            m_console.Write(value);
        }
        protected override void Dispose(bool disposing)
        {
            // Closing twice, as the collection thread may after a failed save, does nothing more.
            if (m_file != null)
            {
                Console.SetOut(m_console);
                m_file.Close();
                m_file = null;
            }
            base.Dispose(disposing);
        }
        public static string LogPath { get { return Path.Combine(Path.GetTempPath(), "SWCollectorEngine.log"); } }

        private TextWriter m_console;
        private StreamWriter m_file;
        private bool m_bLineStart;
    }

    /// <summary>
    /// Puts the engine log into the package. The file stays on disk, since a failed collection
    /// hands its path to the caller.
    /// </summary>
    internal sealed class CColItemSWCollectorEngineLog : CColItemTempFile
    {
        public CColItemSWCollectorEngineLog(
            ref ZipFile zipPackage,
            ref CallbackProgress delProgress,
            ref DateTime timeStart) :
            base(ref zipPackage, ref delProgress, ref timeStart,
            CSyleTraDefines.cSWObjColEngLog)
        {
            ArchiveFolder = "Engine Log";
            SourceFilter = Path.GetFileName(CSWCollectorEngineLog.LogPath);
            RemoveTempFile = false;
        }
    }//end of class CColItemSWCollectorEngineLog
}//namespace SyleTra
