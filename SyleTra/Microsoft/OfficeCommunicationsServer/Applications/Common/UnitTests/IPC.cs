using System;

namespace Microsoft.OfficeCommunicationsServer.Applications.Common.UnitTests
{
    /// <summary>
    /// The values are fixed numbers that other code may depend on, so do not renumber them.
    /// </summary>
    enum EventTraceType : byte
    {
        Info = 0x0,         // no explicit type. An event (Default).
        Start = 0x01,       // Indicates Start of an activity.
        End = 0x02,         // Indicates the end of an activity.
        CollectionStart = 0x3, // Indicates the start of a collection event.
        CollectionEnd = 0x04, // Indicates the end of a collection event.
        Extension = 0x05,   // Indicates the use of the extended TraceEntry event with extra header information.
        Reply = 0x06,       // The event type for a response to a previously issued request.
        Dequeue = 0x07,     // An event generated when a request issued is stalled and then dequeued.
        Checkpoint = 0x08   // An event generated when completing a job. Can be used for sub job completions progress.
    }

    /// <summary>
    /// Flags can be combined, so each new member needs its own bit.
    /// </summary>
    [Flags]
    enum EventTraceFlags : ushort
    {
        ProcessorTimeValid = 0x0001,
        NoTimes = 0x0002
    }
}
