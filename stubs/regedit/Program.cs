// Stand-in for the Windows registry editor's export: regedit.exe /E "<file>" "<key>" writes the
// key, its subkeys and their values from the registry (Mono's store off Windows) to the file in
// regedit's text format. A key that does not exist writes nothing and exits 1.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 3 || !args[0].Equals("/E", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: regedit.exe /E <file> <key>");
            return 2;
        }
        RegistryKey key = Open(args[2]);
        if (key == null)
        {
            Console.Error.WriteLine("Cannot export {0}: the key does not exist.", args[2]);
            return 1;
        }
        using (StreamWriter writer = new StreamWriter(args[1], false, Encoding.Unicode))
        {
            writer.WriteLine("Windows Registry Editor Version 5.00");
            Export(writer, key, args[2].TrimEnd('\\'));
        }
        return 0;
    }

    static RegistryKey Open(string path)
    {
        string[] parts = path.Split(new[] { '\\' }, 2);
        RegistryKey root;
        switch (parts[0].ToUpperInvariant())
        {
            case "HKEY_LOCAL_MACHINE": root = Registry.LocalMachine; break;
            case "HKEY_CURRENT_USER": root = Registry.CurrentUser; break;
            case "HKEY_USERS": root = Registry.Users; break;
            case "HKEY_CLASSES_ROOT": root = Registry.ClassesRoot; break;
            case "HKEY_CURRENT_CONFIG": root = Registry.CurrentConfig; break;
            default: return null;
        }
        return parts.Length == 1 || parts[1].Length == 0 ? root : root.OpenSubKey(parts[1].TrimEnd('\\'));
    }

    static void Export(StreamWriter writer, RegistryKey key, string path)
    {
        writer.WriteLine();
        writer.WriteLine("[{0}]", path);
        foreach (string name in key.GetValueNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
        {
            string quotedName = name.Length == 0 ? "@" : Quote(name);
            writer.WriteLine("{0}={1}", quotedName, Format(key, name));
        }
        foreach (string subKeyName in key.GetSubKeyNames().OrderBy(n => n, StringComparer.OrdinalIgnoreCase))
        {
            using (RegistryKey subKey = key.OpenSubKey(subKeyName))
            {
                Export(writer, subKey, path + "\\" + subKeyName);
            }
        }
    }

    static string Format(RegistryKey key, string name)
    {
        object value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
        switch (key.GetValueKind(name))
        {
            case RegistryValueKind.String:
                return Quote((string)value);
            case RegistryValueKind.DWord:
                return "dword:" + unchecked((uint)(int)value).ToString("x8");
            case RegistryValueKind.QWord:
                return "hex(b):" + Hex(BitConverter.GetBytes((long)value));
            case RegistryValueKind.ExpandString:
                return "hex(2):" + Hex(Encoding.Unicode.GetBytes((string)value + "\0"));
            case RegistryValueKind.MultiString:
                return "hex(7):" + Hex(Encoding.Unicode.GetBytes(string.Concat(((string[])value).Select(s => s + "\0")) + "\0"));
            // Every kind but the ones above, REG_NONE included, is written as hex:, whereas
            // regedit writes kinds other than binary as hex(n): with their type number.
            default:
                return "hex:" + Hex((byte[])value ?? new byte[0]);
        }
    }

    static string Quote(string text)
    {
        return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    static string Hex(byte[] bytes)
    {
        // All bytes go on one line, while regedit wraps long hex values onto indented lines that
        // end with a backslash.
        return string.Join(",", bytes.Select(b => b.ToString("x2")));
    }
}
