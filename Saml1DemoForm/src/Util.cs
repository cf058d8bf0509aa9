using System.Reflection;
using Microsoft.Win32;

/// <summary>
/// Keeps a demo form's fields for the user between runs, in a per-user registry key named
/// after the demo's assembly (Mono keeps it under ~/.mono/registry). Both form demos compile it.
/// </summary>
internal static class Util
{
    private static RegistryKey OpenKey()
    {
        return Registry.CurrentUser.CreateSubKey(@"Software\ComponentPro\" + Assembly.GetExecutingAssembly().GetName().Name);
    }

    public static object GetProperty(string name, object defaultValue)
    {
        using (RegistryKey key = OpenKey())
        {
            return key.GetValue(name, defaultValue);
        }
    }

    public static int GetIntProperty(string name, int defaultValue)
    {
        return (int)GetProperty(name, defaultValue);
    }

    public static void SaveProperty(string name, object value)
    {
        using (RegistryKey key = OpenKey())
        {
            key.SetValue(name, value);
        }
    }
}
