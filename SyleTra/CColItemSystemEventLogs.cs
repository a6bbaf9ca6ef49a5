/*
 * Writes the System and Application event log entries generated since the collection start into
 * text files in the temporary folder, one file per log. Each file is archived under System Event
 * Log. For each log, SourceFilter is pointed at that log's file name, so the inherited folder scan
 * picks up only that file.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SyleTra
{
	internal sealed class CColItemSystemEventLogs : CColItemTempFile
	{
		public CColItemSystemEventLogs(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart)
							: base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjSysEvent)
		{
			ArchiveFolder = "System Event Log";
		}
        public override uint Collect()
        {
            // Both logs are always attempted. Each call returns either ObjItemMask or 0, so the OR is
            // ObjItemMask if either log produced a file.
            return Collect("System", "SysEvent.log") | Collect("Application", "AppEvent.log");
        }
        private uint Collect(string strLogName, string strFileName)
        {
            StreamWriter strwriter = null;
            try
            {
                SourceFilter = strFileName;
                strwriter = new StreamWriter(SourceFilterPath);
                strwriter.WriteLine(strLogName + " Event Log");
                strwriter.WriteLine();
                using (EventLog eventLog = new EventLog(strLogName))
                {
                    foreach (EventLogEntry entry in eventLog.Entries)
                    {
                        // Uses >= so an entry stamped exactly at the start time is kept.
                        if (entry.TimeGenerated >= ColStartTime)
                        {
                            strwriter.WriteLine("Date: {0}\tSource: {1}\tCategory: {2}\tType: {3}\tEvent ID: {4}\tUser: {5}\tComputer: {6}\tDescription: {7}",
                                                new object[] { entry.TimeGenerated, entry.Source, entry.Category, entry.EntryType,
                                                               entry.InstanceId, entry.UserName, entry.MachineName, entry.Message });
                        }
                    }
                }
                // The writer is closed before base.Collect so every line is on disk when the file
                // is checked and added.
                strwriter.Flush();
                strwriter.Close();
                strwriter = null;
                return base.Collect();
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
                // On failure the partial file is closed and 0 is returned for this log. The file
                // stays in the temporary folder and is not archived.
                if (strwriter != null)
                {
                    strwriter.Close();
                }
            }
            return 0;
        }
	}
}//namespace SyleTra
