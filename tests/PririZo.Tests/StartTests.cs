using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;

namespace PririZo.Tests
{
	public class StartTests
	{
		[Fact]
		public void UnsignedFilesAreNotTrusted()
		{
			string program = AssemblyInfoReader.GetExecutingAssemblyPath();
			Assert.Equal("PririZo.exe", Path.GetFileName(program));
			Assert.False(FileSignatureVerifier.IsTrusted(program));
			Assert.True(updateComplete.Unstable());

			string text = Path.GetTempFileName();
			File.WriteAllText(text, "MZ but no PE file");
			Assert.False(FileSignatureVerifier.IsTrusted(text));
			File.Delete(text);
			Assert.False(FileSignatureVerifier.IsTrusted(text));
		}

		[Fact]
		public void SecondInstanceTimesOutUntilTheFirstEnds()
		{
			string name = "PririZo.Tests." + Guid.NewGuid();
			Exception second = null;
			Action secondInstance = () =>
			{
				try
				{
					new PerformanceMonitor(name, 50).Dispose();
				}
				catch (Exception ex)
				{
					second = ex;
				}
			};
			using (new PerformanceMonitor(name, 1000))
			{
				Thread thread = new Thread(() => secondInstance());
				thread.Start();
				thread.Join();
				Assert.IsType<TimeoutException>(second);
			}
			second = null;
			Thread later = new Thread(() => secondInstance());
			later.Start();
			later.Join();
			Assert.Null(second);
		}

		[Fact]
		public void AssemblyFactsComeFromTheEntryAssembly()
		{
			Assembly entry = Assembly.GetEntryAssembly();
			Assert.Equal(FileVersionInfo.GetVersionInfo(entry.Location).FileVersion, AssemblyInfoReader.GetFileVersion());
			Assert.Equal(FileVersionInfo.GetVersionInfo(entry.Location).CompanyName, AssemblyInfoReader.GetCompany());
			Assert.Equal(entry.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion, AssemblyInfoReader.GetInformationalVersion());
			Assert.Equal(entry.GetCustomAttribute<AssemblyProductAttribute>().Product, AssemblyInfoReader.GetTitleOrProduct());
			Assert.Equal(entry.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright, AssemblyInfoReader.GetCopyright());
			Assert.Equal(entry.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description, AssemblyInfoReader.GetDescription());
			Assert.Equal(entry.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration, AssemblyInfoReader.GetConfiguration());
		}
	}
}
