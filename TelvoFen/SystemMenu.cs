/*
 * Wraps the handle of a form's system menu, got with bRevert false, so that items can be appended,
 * checked and given bitmaps. FromForm is the only way to build one, and it throws when the window
 * has no menu, so an instance holds a non-zero handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Thrown when a form has no system menu.
/// </summary>
public class NoSystemMenuException : Exception
{
}

/// <summary>
/// A form's system menu, changed through user32.
/// </summary>
public class SystemMenu
{
    [DllImport("user32.dll")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    [DllImport("user32.dll", CharSet = CharSet.Unicode, EntryPoint = "AppendMenuW")]
    private static extern bool AppendMenu(IntPtr hMenu, MenuItemFlags uFlags, int uIDNewItem, string lpNewItem);

    [DllImport("user32.dll")]
    private static extern int CheckMenuItem(IntPtr hMenu, int uIDCheckItem, MenuItemFlags uCheck);

    [DllImport("user32.dll")]
    private static extern bool SetMenuItemBitmaps(IntPtr hMenu, int uPosition, MenuItemFlags uFlags, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked);

    private readonly IntPtr m_hSystemMenu;

    private SystemMenu(IntPtr hSystemMenu)
    {
        m_hSystemMenu = hSystemMenu;
    }

    public static SystemMenu FromForm(Form form)
    {
        // Reading form.Handle creates the window if it does not exist yet.
        IntPtr hSystemMenu = GetSystemMenu(form.Handle, false);
        if (hSystemMenu == IntPtr.Zero)
        {
            throw new NoSystemMenuException();
        }
        return new SystemMenu(hSystemMenu);
    }

    public bool AppendSeparator()
    {
        return AppendMenu(m_hSystemMenu, MenuItemFlags.mfSeparator, 0, "");
    }

    public bool AppendMenu(int id, string text)
    {
        return AppendMenu(m_hSystemMenu, MenuItemFlags.mfString, id, text);
    }

    public void CheckMenuItem(int id, bool bChecked)
    {
        // The item is found by command id, not position; the previous state that CheckMenuItem
        // returns is dropped.
        CheckMenuItem(m_hSystemMenu, id, MenuItemFlags.mfByCommand | (bChecked ? MenuItemFlags.mfChecked : MenuItemFlags.mfUnchecked));
    }

    public bool SetMenuItemBitmaps(int id, IntPtr hBitmapUnchecked, IntPtr hBitmapChecked)
    {
        return SetMenuItemBitmaps(m_hSystemMenu, id, MenuItemFlags.mfByCommand, hBitmapUnchecked, hBitmapChecked);
    }
}
