using System;
using Microsoft.Win32;
using Xunit;

namespace PririZo.Tests
{
	public class RegistryStoreTests
	{
		private static void CheckStore(RegistryKey root, Func<string[]> keyNames, Func<string> getDefault, Action<string> setDefault, Func<string, string, bool> migrateKey, Action<string> deleteKey)
		{
			root.CreateSubKey("alpha").CreateSubKey("0").SetValue("3", 7L, RegistryValueKind.QWord);
			root.CreateSubKey("beta");
			Assert.Equal(new[] { "alpha", "beta" }, Array.FindAll(keyNames(), name => name == "alpha" || name == "beta"));

			setDefault("alpha");
			SharedWindowState.CurrentKeyName = "alpha";
			Assert.True(migrateKey("alpha", "gamma"));
			Assert.Equal("gamma", getDefault());
			Assert.Equal("gamma", SharedWindowState.CurrentKeyName);
			Assert.Equal(7L, root.OpenSubKey("gamma\\0").GetValue("3"));
			Assert.DoesNotContain("alpha", keyNames());

			Assert.False(migrateKey("gamma", "beta"));
			Assert.False(migrateKey("alpha", "delta"));
			Assert.Contains("gamma", keyNames());

			// a default that names a deleted key reads as none
			deleteKey("gamma");
			deleteKey("beta");
			Assert.Equal(string.Empty, getDefault());
			Assert.DoesNotContain("gamma", keyNames());
		}

		[Fact]
		public void StoreListsDefaultsDeletesAndRenames()
		{
			CheckStore(RegistryStore.RootKey, () => RegistryStore.KeyNames, () => RegistryStore.DefaultValue, value => RegistryStore.DefaultValue = value, RegistryStore.MigrateKey, RegistryStore.DeleteKey);
		}

		[Fact]
		public void MirrorListsDefaultsDeletesAndRenames()
		{
			CheckStore(RegistryMirror.RootKey, () => RegistryMirror.KeyNames, () => RegistryMirror.DefaultValue, value => RegistryMirror.DefaultValue = value, RegistryMirror.MigrateKey, RegistryMirror.DeleteKey);
		}
	}
}
