/*
 * Checks the device category through the WMI_INSTANCES folder. With an empty folder the report
 * says there are no devices; with the modem program running, it names the modem and holds each AT
 * command with its reply. The variable is restored in finally, even when an assert fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using SyleTra;
using Xunit;

namespace Tests
{
    public class DeviceTests
    {
        [Fact]
        public void DeviceInfoHoldsTheModemsRepliesOrSaysThatThereIsNone()
        {
            string previous = Environment.GetEnvironmentVariable("WMI_INSTANCES");
            string instances = EngineRun.NewFolder();
            Environment.SetEnvironmentVariable("WMI_INSTANCES", instances);
            try
            {
                Assert.Contains("No devices detected", DeviceInfo());

                ProcessStartInfo start = new ProcessStartInfo("modem");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                using (Process modem = Process.Start(start))
                {
                    // Reading the first line waits until the modem program has started and
                    // announced its port, so the engine collects only after that.
                    Assert.StartsWith("Stand-in Modem on /dev/", modem.StandardOutput.ReadLine());
                    string info = DeviceInfo();
                    Process.Start("kill", modem.Id.ToString()).WaitForExit();
                    Assert.True(modem.WaitForExit(10000));

                    Assert.Contains("****** Stand-in Modem (/dev/", info);
                    foreach (string command in new[] { "!BCINF", "!CALID?", "!GCDUMP", "%DEBUG=0" })
                        Assert.Contains("AT" + command + "\r\n" + command + ": reply from the stand-in modem\r\nOK", info);
                }
                // Passes only if the Win32_POTSModem folder exists afterwards and the killed modem
                // program left no instance file in it.
                Assert.Empty(Directory.GetFiles(Path.Combine(instances, "Win32_POTSModem")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_INSTANCES", previous);
            }
        }

        static string DeviceInfo()
        {
            return EngineRun.Collect(CSyleTraDefines.cSWCatDev).Read("Device Info/DeviceInfo.txt");
        }
    }
}
