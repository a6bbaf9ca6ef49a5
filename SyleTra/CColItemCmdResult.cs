/*
 * Runs an external command and then archives the file it leaves in the temporary folder. Collect
 * starts CmdName with Arguments without the shell, and can copy the command's standard output into
 * SourceFilterPath. It then waits for the command to exit and hands over to the inherited folder
 * scan. Subclasses set the command, arguments, output file name and redirection before Collect
 * runs. Commands that write their own file must place it at SourceFilterPath for the inherited
 * step to find it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SyleTra
{
	internal abstract class CColItemCmdResult : CColItemTempFile
	{
		public CColItemCmdResult(ref Ionic.Zip.ZipFile zipPackage
										, ref CallbackProgress delProgress
										, ref DateTime timeStart
										, uint uiObjItemMask)
							: base(ref zipPackage, ref delProgress, ref timeStart, uiObjItemMask)
		{
            // Off by default, so the child's output goes to the console unless a subclass asks for
            // it to be captured.
            m_bRedirectOutput = false;
		}

        public override uint Collect()
        {
            int iPID = 0;
            Process p = null;
            try
            {
                p = new Process();
                p.StartInfo = new ProcessStartInfo(CmdName);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.Arguments = Arguments;
                p.StartInfo.RedirectStandardOutput = RedirectOutput;
                Console.WriteLine("Executing {0} {1}", CmdName, Arguments);
                // If Start returns false, nothing is collected and the method falls through to the
                // final return of 0.
                if (p.Start()) //execute the command
                {
                    // The PID is kept while the output is read and while waiting, so the catch
                    // block kills the child only if the failure happens mid-run.
                    iPID = p.Id;
                    if (RedirectOutput)
                    {
                        StreamWriter strwriter = new StreamWriter(SourceFilterPath);
                        // The whole stream is read before WaitForExit, so a child that fills its
                        // output pipe can't block while this side waits for it to exit.
                        strwriter.Write(p.StandardOutput.ReadToEnd());
                        strwriter.Flush();
                        strwriter.Close();
                        strwriter = null;
                    }
                    p.WaitForExit();
                    iPID = 0;
                    // This runs only after the child has exited, so the file is complete when it
                    // is zipped; the result is ObjItemMask or 0 from the folder scan.
                    return base.Collect();
                }
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc.Message);
                Console.WriteLine(exc.StackTrace);
                if (iPID != 0)
                {
                    try
                    {
                        Process.GetProcessById(iPID).Kill();
                    }
                    catch (Exception exc1)
                    {
                        Console.WriteLine(exc1.Message);
                        Console.WriteLine(exc1.StackTrace);
                    }
                }
            }
            finally
            {
                if (p != null)
                {
                    p.Dispose();
                }
            }
            return 0;
        }
        protected string CmdName { get { return m_strCmdName; } set { m_strCmdName = value; } }
        protected string Arguments { get { return m_strArg; } set { m_strArg = value; } }
        protected bool RedirectOutput { get { return m_bRedirectOutput; } set { m_bRedirectOutput = value; } }

        private string m_strCmdName, m_strArg;
        private bool m_bRedirectOutput;
    }
}//namespace SyleTra
