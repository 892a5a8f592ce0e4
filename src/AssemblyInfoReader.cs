/*
 * Reads descriptive metadata for the running program. Most methods read one attribute type from
 * the entry assembly and return its first value, falling back to another attribute, to the
 * assembly name's version or to null when none is present. GetExecutingAssemblyPath instead
 * reports the assembly that holds this code. GetCompany reads the file's version resource rather
 * than attributes. The methods share no state and can be called in any order.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Reflection;

/// <summary>Assembly metadata.</summary>
internal class AssemblyInfoReader
{
	public static string GetExecutingAssemblyPath()
	{
		string retval = null;
		// Any exception from reading the location is swallowed, so callers get null instead of an
		// exception.
		try { retval = Assembly.GetExecutingAssembly().Location; } catch { }
		return retval;
	}

	public static string GetFileVersion()
	{
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
		if (attributes != null && attributes.Length != 0)
			return ((AssemblyFileVersionAttribute)attributes[0]).Version;
		else
			return Assembly.GetEntryAssembly().GetName().Version.ToString();
	}

	public static string GetInformationalVersion()
	{
		// The lookup runs in three steps: informational version, then file version, then assembly
		// name version. The last two steps repeat GetFileVersion.
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyInformationalVersionAttribute)
				attributes[0]).InformationalVersion;
		else  // fall back to AssemblyFileVersion if attribute not found
		{
			attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
			if (attributes != null && attributes.Length != 0)
				return ((AssemblyFileVersionAttribute)attributes[0]).Version;
			else
				return Assembly.GetEntryAssembly().GetName().Version.ToString();
		}
	}

	// Return value of AssemblyConfigurationAttribute if found
	public static string GetConfiguration()
	{
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyConfigurationAttribute)attributes[0]).Configuration;
		else
			return null;
	}

	// Return the FileVersionInfo companyName field of the entry assembly
	public static string GetCompany()
	{
		// This reads the version resource of the file on disk at the entry assembly's location,
		// not its attributes.
		return FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).CompanyName;
	}

	// Return value of AssemblyProductAttribute if found, else that of AssemblyTitleAttribute
	public static string GetTitleOrProduct()
	{
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyProductAttribute)attributes[0]).Product;

		// This step is reached only when no product attribute exists. The title is used next, and
		// the result is null when both are missing.
		attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyTitleAttribute)attributes[0]).Title;
		else
			return null;
	}

	// Return value of AssemblyDescriptionAttribute if found
	public static string GetDescription()
	{
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyDescriptionAttribute)attributes[0]).Description;
		else
			return null;
	}

	// Return value of AssemblyCopyrightAttribute if found
	public static string GetCopyright()
	{
		object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
		if (attributes != null && attributes.Length > 0)
			return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
		else
			return null;
	}
}
