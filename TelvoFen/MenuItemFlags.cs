/// <summary>
/// Bit flags for menu items; three names share zero, so they add nothing.
/// </summary>
public enum MenuItemFlags
{
    mfUnchecked = 0,
    mfString = 0,
    mfChecked = 8,
    mfDisabled = 2,
    mfGrayed = 1,
    mfPopup = 0x10,
    mfBarBreak = 0x20,
    mfBreak = 0x40,
    mfByPosition = 0x400,
    mfByCommand = 0,
    mfSeparator = 0x800
}
