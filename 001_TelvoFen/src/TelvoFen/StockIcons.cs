using System;
using System.Runtime.CompilerServices;

namespace TelvoFen
{
    /// <summary>
    /// Values are OR-combined and passed as the flags of a stock icon request.
    /// </summary>
    [Flags]
    public enum StockIconOptions : uint
    {
        Small = 0x1,
        ShellSize = 0x4,
        Handle = 0x100,
        SystemIndex = 0x4000,
        LinkOverlay = 0x8000,
        Selected = 0x10000
    }

    /// <summary>Stock icon identifiers (SHSTOCKICONID)</summary>
    public enum StockIconIdentifier : uint
    {
        /// <summary>
        /// Identifies the elevation shield icon.
        /// </summary>
        Shield = 77,
    }
}
