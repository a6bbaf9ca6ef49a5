/*
 * Writes a plain-text report of AT command replies gathered from modem ports found through WMI,
 * then returns whatever the base class's Collect returns. Collect gets the port list, then opens
 * each port in turn into the shared m_port field. For each port it sends every command in ATCmds
 * through SendData and writes ReceiveData's reply to the report. Both helpers throw unless m_port
 * is set and open, so they only work inside Collect's per-port block. A failing port is logged and
 * skipped, while a failure elsewhere makes Collect return 0.
 */
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Management;
using System.Text;
using System.Threading;

namespace SyleTra
{
    /// <summary>
    /// The constructor sets ArchiveFolder and SourceFilter for the base class, and Collect writes
    /// its report to the base member SourceFilterPath.
    /// </summary>
    sealed class CColItemDeviceInfo : CColItemTempFile
    {
        public CColItemDeviceInfo(ref ZipFile zipPackage,
                                  ref CallbackProgress delProgress,
                                  ref DateTime timeStart)
            : base(ref zipPackage, ref delProgress, ref timeStart, CSyleTraDefines.cSWObjDevInfo)
        {
            ArchiveFolder = "Device Info";
            SourceFilter = "DeviceInfo.txt";
            // Each command is sent in this order and followed by exactly one read, and each reply
            // goes into the report as one WriteLine.
            ATCmds = new string[]
                {
                    "AT!BCINF",
                    "AT!CALID?",
                    "AT!GCDUMP",
                    "AT%DEBUG=0"
                };
        }

        /// <summary>
        /// Returns 0 if opening the report, the WMI queries, writing, closing or base.Collect
        /// throws, since all of these sit inside the outer try.
        /// </summary>
        public override uint Collect()
        {
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter(SourceFilterPath);
                sw.WriteLine("Contoso Device Information");

                // Each entry pairs a display description with a port name such as the one passed
                // to SerialPort.
                List<KeyValuePair<string, string>> sierraWirelessDevicePorts = GetSierraWirelessDevicePorts();

                foreach (KeyValuePair<string, string> port in sierraWirelessDevicePorts)
                {
                    // The header has a blank line above and below, because NewLine is added on
                    // both sides and WriteLine adds one more at the end, e.g. "****** AT port
                    // (COM7) ******".
                    sw.WriteLine(Environment.NewLine + "****** {0} ({1}) ******" + Environment.NewLine, port.Key, port.Value);

                    // A failure on one port is logged and the loop goes on to the next device.
                    try
                    {
                        // Only the port name is given, so SerialPort's default line settings and
                        // timeouts apply.
                        m_port = new SerialPort(port.Value);
                        m_port.Open();

                        foreach (string strCmd in ATCmds)
                        {
                            SendData(strCmd);
                            sw.WriteLine(ReceiveData());
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        Console.WriteLine(e.StackTrace);
                        // continue collecting
                    }
                    finally
                    {
                        if (m_port != null)
                        {
                            m_port.Close();
                        }
                        // Cleared so SendData and ReceiveData refuse to run without an open port.
                        m_port = null;
                    }
                }

                // When no ports were found, the report holds only its title and this line, and it
                // is still passed to base.Collect.
                if (sierraWirelessDevicePorts.Count == 0)
                {
                    sw.WriteLine(Environment.NewLine + "No devices detected");
                }

                sw.Flush();
                sw.Close();
                sw = null;

                // The text file is closed before the base class reads it.
                return base.Collect();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // On the success path sw was set to null after closing, so the writer is only
                // closed here if it is still open.
                if (sw != null)
                {
                    sw.Close();
                }
                return 0;
            }
        }

        /// <summary>
        /// Builds (label, port name) pairs from two queries: plug-and-play entities, then modems.
        /// Results keep query order. Any device whose properties are missing, or that throws while
        /// being read, is skipped without a log.
        /// </summary>
        private List<KeyValuePair<string, string>> GetSierraWirelessDevicePorts()
        {
            List<KeyValuePair<string, string>> devicePorts = new List<KeyValuePair<string, string>>();

            string scope = @"root\CIMV2";
            string strQuery;

            strQuery = @"SELECT * FROM Win32_PnPEntity";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, strQuery);

            foreach (ManagementObject device in searcher.Get())
            {
                try
                {
                    // ToUpper makes the GUID comparison ignore case.
                    object classGUID = device["ClassGUID"];
                    object description = device["Description"];
                    object name = device["Name"];

                    // Only ports whose class GUID matches and whose description starts with the AT
                    // command prefix are kept.
                    if (classGUID != null && description != null && name != null
                        && classGUID.ToString().ToUpper() == "{4D36E978-E325-11CE-BFC1-08002BE10318}"
                        && description.ToString().StartsWith("Sierra Wireless AT Command"))
                    {
                        string strName = name.ToString();
                        // extract port inside parens
                        int indexStart = strName.LastIndexOf('(') + 1;
                        int count = strName.LastIndexOf(')') - indexStart;
                        string strPort = strName.Substring(indexStart, count);
                        devicePorts.Add(new KeyValuePair<string, string>(description.ToString(), strPort));
                    }
                }
                catch (Exception)
                {
                    // continue on
                }
            }

            // Modems on the mux bus are found through their own class, and AttachedTo gives the
            // port directly.
            strQuery = @"SELECT * FROM Win32_POTSModem";
            searcher = new ManagementObjectSearcher(scope, strQuery);

            foreach (ManagementObject modem in searcher.Get())
            {
                try
                {
                    object pnpDeviceID = modem["PNPDeviceID"];
                    object name = modem["Name"];
                    object attachedTo = modem["AttachedTo"];

                    if (pnpDeviceID != null && name != null && attachedTo != null
                        && pnpDeviceID.ToString().StartsWith(@"SWMUXBUS\SW_MODEM"))
                    {
                        // The modem's Name is used as the label and AttachedTo as the port name,
                        // with no parsing.
                        devicePorts.Add(new KeyValuePair<string, string>(name.ToString(), attachedTo.ToString()));
                    }
                }
                catch (Exception)
                {
                    // continue on
                }
            }

            return devicePorts;
        }

        private void SendData(string message)
        {
            // In Collect this exception is caught by the per-port catch, so that port is
            // abandoned.
            if (m_port == null || !m_port.IsOpen)
            {
                throw new Exception("Port not open.");
            }

            try
            {
                // Each command ends with the platform newline, CR LF on Windows.
                byte[] buffer = Encoding.ASCII.GetBytes(message + Environment.NewLine);
                m_port.Write(buffer, 0, buffer.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
                // The exception is rethrown after logging, so Collect's per-port catch logs it a
                // second time.
                throw;
            }
        }

        private string ReceiveData()
        {
            if (m_port == null || !m_port.IsOpen)
            {
                throw new Exception("Port not open.");
            }

            try
            {
                StringBuilder value = new StringBuilder();

                // wait for device to respond
                if (m_port.BytesToRead == 0)
                {
                    // The first wait polls up to five times at 150 ms, about 750 ms in total. If
                    // no bytes come, the while loop is skipped and an empty string is returned.
                    for (int i = 0; i < 5; i++)
                    {
                        Thread.Sleep(150);
                        if (m_port.BytesToRead > 0)
                        {
                            break;
                        }
                    }
                }

                while (m_port.BytesToRead > 0)
                {
                    // The buffer is sized to the bytes pending right now. Read may return fewer,
                    // so only ncountOfBytesRead bytes are decoded.
                    byte[] databuffer = new byte[m_port.BytesToRead];
                    int ncountOfBytesRead = m_port.Read(databuffer, 0, databuffer.Length);
                    if (ncountOfBytesRead == 0)
                    {
                        break;
                    }
                    value.Append(Encoding.ASCII.GetString(databuffer, 0, ncountOfBytesRead));

                    // The read ends once 150 ms pass with no new bytes, so a reply paused longer
                    // than that is cut short.
                    Thread.Sleep(150);  // additional wait for more bytes to be received
                }

                return value.ToString();
            }
            catch (TimeoutException)
            {
                // A read timeout yields an empty reply instead of an error, so Collect writes a
                // blank line and goes on to the next command.
                return "";
            }
            catch (Exception e)
            {
                // Any other failure is rethrown with the same message and the original exception
                // as the inner exception.
                throw new Exception(e.Message, e);
            }
        }

        /// <summary>
        /// This property is only assigned in the constructor, and Collect reads it once per port.
        /// </summary>
        private string[] ATCmds
        {
            get
            {
                return m_arrATCmds;
            }

            set
            {
                m_arrATCmds = value;
            }
        }

        /// <summary>
        /// Collect sets this field and the send and receive helpers read it. It is null outside the
        /// per-port try block.
        /// </summary>
        private SerialPort m_port;
        private string[] m_arrATCmds;
    }
}
