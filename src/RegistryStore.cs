/*
 * Stores named configuration subkeys under a single per-user registry root and uses the root's
 * default value to name the current one. KeyNames, Count and DeleteKey work directly on the root's
 * children. MigrateKey moves a subkey to a new name through a recursive copy followed by a delete,
 * and keeps the default value and SharedWindowState.CurrentKeyName pointing at it. The class also
 * holds a public static ScreenMagnifier reference.
 */
using System;
using Microsoft.Win32;

static public class RegistryStore
{
    internal static RegistryKey RootKey;

    public static ScreenMagnifier Magnifier;

    /// <summary>
    /// Executes once at type initialization and creates the root under HKEY_CURRENT_USER if needed,
    /// with the whole subtree writable.
    /// </summary>
    static RegistryStore()
    {
        RootKey = Registry.CurrentUser.CreateSubKey(Module.DecodeString("", 17), RegistryKeyPermissionCheck.ReadWriteSubTree);
    }

    public static int Count
    {
        // Goes through KeyNames, so every call enumerates and sorts the subkeys.
        get { return KeyNames.Length; }
    }

    public static string DefaultValue
    {
        // Probes the named subkey; if it is missing, the stale name is overwritten with an empty
        // string both in the registry and in the result, otherwise the probe handle is closed.
        get
        {
            string value = (string)RootKey.GetValue(string.Empty, string.Empty);
            RegistryKey registryKey = value.Length > 0 ? RootKey.OpenSubKey(value) : null;
            if (value.Length > 0 && registryKey == null)
            {
                RootKey.SetValue(string.Empty, string.Empty, RegistryValueKind.String);
                value = string.Empty;
            }
            else if (registryKey != null)
            {
                registryKey.Close();
            }
            return value;
        }
        set
        {
            RootKey.SetValue(string.Empty, value, RegistryValueKind.String);
        }
    }

    public static void DeleteKey(string name)
    {
        RootKey.DeleteSubKeyTree(name);
    }

    public static string[] KeyNames
    {
        get
        {
            string[] names = RootKey.GetSubKeyNames();
            Array.Sort<string>(names);
            return names;
        }
    }

    /// <summary>
    /// Both checks come before any write: a missing source or an existing target returns false with
    /// the registry untouched.
    /// </summary>
    public static bool MigrateKey(string oldName, string newName)
    {
        bool result = false;
        RegistryKey registryKey = RootKey.OpenSubKey(oldName, RegistryKeyPermissionCheck.ReadSubTree);
        if (registryKey == null)
        {
            return result;
        }
        registryKey.Close();
        registryKey = RootKey.OpenSubKey(newName);
        if (registryKey != null)
        {
            registryKey.Close();
            return result;
        }
        if (!CopyKey(RootKey, oldName, newName))
        {
            return result;
        }
        // Reading the default after DeleteKey would let the getter blank it, because the old
        // subkey would no longer exist. With default "X" and a move from "X" to "Y", capturing it
        // first lets the final step store "Y".
        string defaultName = DefaultValue;
        DeleteKey(oldName);
        if (oldName == SharedWindowState.CurrentKeyName)
        {
            SharedWindowState.CurrentKeyName = newName;
        }
        if (oldName == defaultName)
        {
            DefaultValue = newName;
        }
        result = true;
        return result;
    }

    private static bool CopyKey(RegistryKey root, string oldName, string newName)
    {
        RegistryKey registryKey;
        registryKey = root.CreateSubKey(newName);
        CopyTree(root.OpenSubKey(oldName), registryKey);
        return true;
    }

    /// <summary>
    /// Walks the source depth-first, copying values with their kinds before their subkeys, and
    /// closes both the source and the target once its level is done.
    /// </summary>
    private static void CopyTree(RegistryKey source, RegistryKey target)
    {
        string[] valueNames = source.GetValueNames();
        for (int i = 0; i < valueNames.Length; i++)
        {
            string text = valueNames[i];
            object value = source.GetValue(text);
            RegistryValueKind valueKind = source.GetValueKind(text);
            target.SetValue(text, value, valueKind);
        }

        string[] subKeyNames = source.GetSubKeyNames();
        for (int i = 0; i < subKeyNames.Length; i++)
        {
            string text = subKeyNames[i];
            RegistryKey sourceSubKey = source.OpenSubKey(text);
            RegistryKey targetSubKey = target.CreateSubKey(text);
            CopyTree(sourceSubKey, targetSubKey);
        }
        source.Close();
        target.Close();
    }
}
