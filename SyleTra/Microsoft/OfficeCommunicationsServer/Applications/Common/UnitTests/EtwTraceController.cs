/*
 * Drives one named ETW trace session through native calls. The constructor first asks the system
 * to stop any session already running under that name. StartTrace starts a fresh session that
 * writes to a circular .etl file and keeps its handle; EnableTrace turns the provider GUID on or
 * off for that handle, and FlushTrace flushes buffers. StopTrace or Cleanup ends the session, and
 * since EnableTrace does nothing until StartTrace has produced a valid handle, calls run start,
 * enable, then disable and stop.
 */
namespace Microsoft.OfficeCommunicationsServer.Applications.Common.UnitTests
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Controls an ETW trace.
    /// </summary>
    internal sealed class EtwTraceController
    {
        private ulong _handle;
        private string _sessionName;
        private Guid _guid;
        private string _path;
        private bool _bInitiallyStarted;
        /// <summary>
        /// Initializes a new instance of the <see cref="EtwTraceController"/> class.
        /// </summary>
        /// <param name="sessionName">Name of the session.</param>
        /// <param name="guid">The GUID.</param>
        /// <param name="path">The path.</param>
        internal EtwTraceController(string sessionName, string guid, string path)
        {
            _sessionName = sessionName;
            _guid = new Guid(guid);
            // The session name also serves as the log file's base name inside the given folder.
            _path = System.IO.Path.Combine(path, _sessionName);
            try
            {
                // Stopping by name with handle 0 clears a leftover session of the same name.
                // Status 4201 is accepted along with 0 and 1223; any other status throws from the
                // constructor.
                uint uiResult = StopTrace(0, _sessionName);
                _bInitiallyStarted = !(uiResult == 4201);
            }
            finally
            {
                _bInitiallyStarted = false;
            }
        }
        /// <summary>
        /// Starts the trace.
        /// </summary>
        internal void StartTrace()
        {
            NativeMethods.EVENT_TRACE_PROPERTIES etp = CommonEventTraceProperties();
            etp.WNode.Flags = NativeMethods.WNodeFlags.TracedGuid;
            etp.WNode.ClientContext = (int)NativeMethods.ClientContext.Qpc;
            etp.LogFileMode = NativeMethods.EventTraceFileMode.Circular;
            etp.MaximumFileSize = 10; // in MB
            // The file name is _path plus the local start time in _yyyyMMdd_HHmmss form plus .etl,
            // so each start in a new second gets its own file.
            etp.LogFileName = _path + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".etl";
            uint status = NativeMethods.StartTrace(out _handle, _sessionName, ref etp);
            // The last error is read right after the native call, before anything else can
            // overwrite it, and is used only if the returned handle is invalid.
            int lasterror = Marshal.GetLastWin32Error();
            if (!NativeMethods.IsValidHandle(_handle))
            {
                throw new System.ComponentModel.Win32Exception(lasterror);
            }
            switch (status)
            {
                case 0:
                    break;
                case 1223:
                    break;
                default:
                    throw new Win32Exception((int)status);
            }
        }
        /// <summary>
        /// Stops the trace.
        /// </summary>
        internal void StopTrace()
        {
            if (_handle != 0 && NativeMethods.IsValidHandle(_handle))
            {
                // Stopping by handle resets it to 0, so a later StopTrace goes by session name and
                // a later Cleanup does nothing.
                StopTrace(_handle, null);
                _handle = 0;
            }
            else
            {
                StopTrace(0, _sessionName);
            }
        }
        /// <summary>
        /// Stops the trace.
        /// </summary>
        /// <param name="sessionName">Name of the session.</param>
        internal static void StopTrace(string sessionName)
        {
            StopTrace(0, sessionName);
        }
        /// <summary>
        /// Enables the trace.
        /// </summary>
        /// <param name="enable">if set to <c>true</c>, enabled; otherwise, disable.</param>
        internal void EnableTrace(bool enable)
        {
            if (_handle != 0 && NativeMethods.IsValidHandle(_handle))
            {
                NativeMethods.InternalGuid controlGuid = new NativeMethods.InternalGuid(_guid.ToByteArray());
                // Passes 1 or 0 for enable, followed by the fixed values 0 and 5, with the GUID
                // converted to the native layout.
                uint status = NativeMethods.EnableTrace((enable ? 1U : 0U), 0U, 5U, ref controlGuid, _handle);
                switch (status)
                {
                    case 0:
                        break;
                    case 1223:
                        break;
                    default:
                        throw new Win32Exception((int)status);
                }
            }
        }
        /// <summary>
        /// Flushes the trace.
        /// </summary>
        internal void FlushTrace()
        {
            // The provider GUID is placed in the properties block before flushing by handle and
            // session name.
            NativeMethods.EVENT_TRACE_PROPERTIES etp = CommonEventTraceProperties();
            etp.WNode.Guid = new NativeMethods.InternalGuid(_guid.ToByteArray());
            uint status = NativeMethods.FlushTrace(_handle, _sessionName, ref etp);
            switch (status)
            {
                case 0:
                    break;
                case 1223:
                    break;
                default:
                    throw new Win32Exception((int)status);
            }
        }
        /// <summary>
        /// Cleanups this instance.
        /// </summary>
        internal void Cleanup()
        {
            // Runs only when a handle is held and _bInitiallyStarted is false. Errors from
            // disabling or stopping are swallowed, so Cleanup doesn't throw.
            if (!_bInitiallyStarted && _handle != 0)
            {
                try
                {
                    EnableTrace(false);
                    StopTrace();
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Stops the trace.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <param name="sessionName">Name of the session.</param>
        private static uint StopTrace(ulong handle, string sessionName)
        {
            // Unlike the public overloads, this returns the status so the constructor can compare
            // it against 4201.
            NativeMethods.EVENT_TRACE_PROPERTIES etp = CommonEventTraceProperties();
            uint status = NativeMethods.StopTrace(handle, sessionName, ref etp);
            switch (status)
            {
                case 0:
                    break;
                case 1223:
                    break;
                case 4201:
                    break;
                default:
                    throw new Win32Exception((int)status);
            }
            return status;
        }
        /// <summary>
        /// The properties every trace call starts from.
        /// </summary>
        /// <returns></returns>
        private static NativeMethods.EVENT_TRACE_PROPERTIES CommonEventTraceProperties()
        {
            // Every call builds a new block with the same buffer size and name offsets, leaving
            // all other fields at their defaults, so each native call gets a structure laid out
            // the same way.
            NativeMethods.EVENT_TRACE_PROPERTIES etp = new NativeMethods.EVENT_TRACE_PROPERTIES();
            etp.WNode.BufferSize = 4216;
            etp.LogFileNameOffset = 120;
            etp.LoggerNameOffset = 2168;
            return etp;
        }
    }
}
