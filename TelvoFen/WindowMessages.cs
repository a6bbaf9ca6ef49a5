/// <summary>
/// Window message numbers; only the system-command message is defined.
/// </summary>
public enum WindowMessages
{
    wmSysCommand = 0x112
}
