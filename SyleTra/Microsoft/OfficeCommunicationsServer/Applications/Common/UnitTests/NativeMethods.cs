/*
 * Declares the advapi32 calls that start, flush and stop an event trace session and enable a
 * provider on it, with the structures they pass. StartTrace fills the session handle that
 * IsValidHandle checks and that EnableTrace, FlushTrace and StopTrace then take. Each call returns
 * a Win32 error code, zero on success.
 */
namespace Microsoft.OfficeCommunicationsServer.Applications.Common.UnitTests
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The advapi32 event tracing calls and structures used by <see cref="EtwTraceController"/>.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("advapi32.dll", EntryPoint = "StartTraceW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint StartTrace(out ulong sessionHandle, string sessionName, ref EVENT_TRACE_PROPERTIES properties);

        [DllImport("advapi32.dll", EntryPoint = "StopTraceW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint StopTrace(ulong sessionHandle, string sessionName, ref EVENT_TRACE_PROPERTIES properties);

        [DllImport("advapi32.dll", EntryPoint = "FlushTraceW", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint FlushTrace(ulong sessionHandle, string sessionName, ref EVENT_TRACE_PROPERTIES properties);

        /// <summary>
        /// enable is 1 to enable the provider on the session and 0 to disable it; enableFlag and
        /// enableLevel reach the provider as its flags and level.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern uint EnableTrace(uint enable, uint enableFlag, uint enableLevel, ref InternalGuid controlGuid, ulong sessionHandle);

        /// <summary>
        /// A session handle is neither zero nor INVALID_PROCESSTRACE_HANDLE.
        /// </summary>
        internal static bool IsValidHandle(ulong handle)
        {
            return handle != 0 && handle != ulong.MaxValue;
        }

        [Flags]
        internal enum WNodeFlags : uint
        {
            TracedGuid = 0x00020000
        }

        internal enum ClientContext
        {
            Qpc = 1
        }

        [Flags]
        internal enum EventTraceFileMode : uint
        {
            Circular = 0x00000002
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct InternalGuid
        {
            /// <summary>
            /// Marshaled inline as exactly 16 bytes where a GUID sits in the native structure, so
            /// the bytes should be in a GUID's memory order, as Guid.ToByteArray gives them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            private byte[] _bytes;

            internal InternalGuid(byte[] bytes)
            {
                _bytes = bytes;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct WNODE_HEADER
        {
            /// <summary>
            /// For StartTrace this is the size of the whole EVENT_TRACE_PROPERTIES, name buffers
            /// included.
            /// </summary>
            public uint BufferSize;
            public uint ProviderId;
            public ulong HistoricalContext;
            public long TimeStamp;
            public InternalGuid Guid;
            /// <summary>
            /// ClientContext.Qpc (1) stamps events with the performance counter.
            /// </summary>
            public int ClientContext;
            /// <summary>
            /// Event tracing requires TracedGuid here for a trace session.
            /// </summary>
            public WNodeFlags Flags;
        }

        /// <summary>
        /// The properties block (120 bytes) followed by room for the log file name and the logger
        /// name, 1024 characters each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct EVENT_TRACE_PROPERTIES
        {
            public WNODE_HEADER WNode;
            public uint BufferSize;
            public uint MinimumBuffers;
            public uint MaximumBuffers;
            public uint MaximumFileSize;
            public EventTraceFileMode LogFileMode;
            public uint FlushTimer;
            public uint EnableFlags;
            public int AgeLimit;
            public uint NumberOfBuffers;
            public uint FreeBuffers;
            public uint EventsLost;
            public uint BuffersWritten;
            public uint LogBuffersLost;
            public uint RealTimeBuffersLost;
            public IntPtr LoggerThreadId;
            /// <summary>
            /// Both offsets count bytes from the start of the structure, and the names follow the
            /// last offset field; in a 64-bit process that gives 120 and 120 + 1024 × 2 = 2168.
            /// </summary>
            public uint LogFileNameOffset;
            public uint LoggerNameOffset;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string LogFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            public string LoggerName;
        }
    }
}
