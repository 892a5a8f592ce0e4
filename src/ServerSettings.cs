using Microsoft.Win32;

/// <summary>The keys that the installation leaves under NativeInterop.SettingsKeyPath; an absent one is null.</summary>
internal class ServerSettings
{
	public string Quaternary { get; private set; }

	public string Quinary { get; private set; }

	public string Senary { get; private set; }

	public string Septenary { get; private set; }

	public string Octonary { get; private set; }

	public ServerSettings()
	{
		using (RegistryKey key = Registry.CurrentUser.OpenSubKey(NativeInterop.SettingsKeyPath))
		{
			if (key == null)
			{
				return;
			}
			Quaternary = key.GetValue("Quaternary") as string;
			Quinary = key.GetValue("Quinary") as string;
			Senary = key.GetValue("Senary") as string;
			Septenary = key.GetValue("Septenary") as string;
			Octonary = key.GetValue("Octonary") as string;
		}
	}
}
