using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Principal;
using System.Windows.Forms;

namespace TelvoFen
{
    static class Program
    {
        /// <summary>
        /// TelvoFen.exe [package path] [/f:hex filter] [/d:start date] [/s]
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(CreateForm(args));
        }

        /// <summary>
        /// Builds the form from the command line. What is not given keeps the form's sentinel:
        /// no path, UInt32.MaxValue and DateTimePicker.MinimumDateTime.
        /// </summary>
        internal static TelvoFen CreateForm(string[] args)
        {
            string strFile = "";
            uint nFilter = UInt32.MaxValue;
            DateTime dtFilter = DateTimePicker.MinimumDateTime;
            bool bSilent = false;

            foreach (string arg in args)
            {
                string strSwitch = arg.Length >= 2 && (arg[0] == '/' || arg[0] == '-') ? arg.Substring(1, 1).ToLower() : "";
                if (strSwitch == "s" && arg.Length == 2)
                {
                    bSilent = true;
                }
                else if (strSwitch == "f" && arg.Length > 3 && arg[2] == ':')
                {
                    nFilter = UInt32.Parse(arg.Substring(3), NumberStyles.HexNumber);
                }
                else if (strSwitch == "d" && arg.Length > 3 && arg[2] == ':')
                {
                    dtFilter = DateTime.Parse(arg.Substring(3));
                }
                else
                {
                    strFile = arg;
                }
            }
            TelvoFen form = new TelvoFen(ref strFile, nFilter, ref dtFilter, bSilent);
            // A silent start goes to the tray, so the window never shows in the taskbar.
            form.ShowInTaskbar = !bSilent;
            return form;
        }

        public static bool IsRunAsAdmin()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Starts this executable again, elevated, with the given arguments (none for null).
        /// </summary>
        public static void RunAsAdmin(string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Application.ExecutablePath);
            startInfo.Arguments = args == null ? "" : "\"" + string.Join("\" \"", args) + "\"";
            startInfo.UseShellExecute = true;
            startInfo.Verb = "runas";
            Process.Start(startInfo);
        }
    }
}
