/*
 * Finds a named service through a WMI query and records its executable and the file version of the
 * path found for it. The constructor runs Load at once. Load passes the name to GetPathForService,
 * keeps the value returned through the out parameter, and reads the version from the returned
 * path. The getters return these cached values, so Load must run again to refresh them.
 */
using System;
using System.Diagnostics;
using System.Management;

/// <summary>Looks up an installed service and the file version of its executable.</summary>
internal class ServiceInfo
{
	public ServiceInfo(string serviceName = "SydatecVdmSvc")
	{
		this.ServiceName = serviceName;
		Load();
	}

	private readonly string ServiceName;
	private string _currentServiceExecutable;
	private string _currentServiceVersion;

	private string GetServiceName()
	{
		return ServiceName;
	}

	public string GetBinaryPath()
	{
		return _currentServiceExecutable;
	}

	public string GetFileVersionText()
	{
		return _currentServiceVersion;
	}

	public void Load()
	{
		string executable;
		var path = GetPathForService(GetServiceName(), out executable);
		_currentServiceExecutable = executable;
		_currentServiceVersion = GetVersionForService(path);
	}

	static string GetVersionForService(string path)
	{
		// A null or empty path yields a null version and skips FileVersionInfo.
		if (!string.IsNullOrEmpty(path))
			return FileVersionInfo.GetVersionInfo(path)
				.FileVersion;

		return null;
	}

	static string GetPathForService(string serviceName, out string executable)
	{
		const int key = 18;
		// The path starts empty rather than null, so the Replace below still runs safely when no
		// service matches.
		string path = "";
		executable = null;

		string[] properties = new string[] { Module.DecodeString("", key), Module.DecodeString("", key) };
		using (var searcher = new ManagementObjectSearcher(new SelectQuery(Module.DecodeString("", key),
			string.Format(Module.DecodeString("", key), EscapeWql(serviceName)), properties)))
		{
			// When several objects match, later ones overwrite earlier values.
			foreach (ManagementObject service in searcher.Get())
			{
				foreach (PropertyData property in service.Properties)
				{
					string name = property.Name;
					if (name == Module.DecodeString("", key))
					{
						if (property.Value != null)
							path = property.Value.ToString();
					}
					else if (name == Module.DecodeString("", key))
					{
						if (property.Value != null)
							executable = property.Value.ToString();
					}
				}
			}
		}

		path = path.Replace(Module.DecodeString("", key), "");
		return path;
	}

	static string EscapeWql(string value)
	{
		if (string.IsNullOrEmpty(value))
			return value;

		// Backslashes are escaped first, so those added for quotes are not doubled again. For
		// example, O'x becomes O\'x.
		return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
	}
}
