/*
 * Tests how ConfigManager.GetConfig finds, caches and rejects settings files. The tests share the
 * registry value, the current directory and a static cache. So each constructor clears the cache
 * and moves into a fresh temporary folder, and Dispose removes the ConfigPath value and that
 * folder.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace ApiCaller.Conf.Tests
{
    public class ConfigManagerTests : IDisposable
    {
        private const string Key = @"Software\BRIVARIA SYLANO\Tamburello\STAF";
        private const string Unversioned = @"C:\BRIVARIA SYLANO\BrivariaData\Share\staf";
        /// <summary>
        /// A random folder per test instance; relative names such as "reg" or "missing.xml" resolve
        /// inside it once it is the current directory.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ConfigManagerTests()
        {
            ResetCache();
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
        }

        public void Dispose()
        {
            using (var regKey = Registry.CurrentUser.OpenSubKey(Key, true))
            {
                regKey.DeleteValue("ConfigPath", false);
            }
            // Leaves dir before deleting it, so the delete is not blocked by dir being the current
            // directory.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(dir, true);
        }

        private static void ResetCache()
        {
            // Nulls the private static "settings" field so the next GetConfig reads files again
            // instead of returning an earlier test's result.
            typeof(ConfigManager).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static void SetConfigPath(string path)
        {
            using (var regKey = Registry.CurrentUser.CreateSubKey(Key))
            {
                regKey.SetValue("ConfigPath", Path.GetFullPath(path));
            }
        }

        private static string Write(string folder, string protocol)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "ApiCallerSettings.xml");
            // UploadCheckTimeout is left out on purpose, so it keeps its default of 0.
            File.WriteAllText(path, "<ApiCallerSettings><Protocol>" + protocol + "</Protocol><UploadTimeout>30</UploadTimeout></ApiCallerSettings>");
            return path;
        }

        [Fact]
        public void ReadsTheRegistryFileAndKeepsIt()
        {
            SetConfigPath(Write("reg", "https"));
            var settings = ConfigManager.GetConfig();
            Assert.Equal("https", settings.Protocol);
            Assert.Equal(30, settings.UploadTimeout);
            Assert.Equal(0, settings.UploadCheckTimeout);

            Directory.Delete("reg", true);
            // The file is gone, yet the same instance comes back, which proves the first result is
            // cached.
            Assert.Same(settings, ConfigManager.GetConfig());
        }

        [Fact]
        public void FallsBackToTheUnversionedFolderAndPrefersTheVersionedOne()
        {
            SetConfigPath("missing.xml");
            Write(Unversioned, "unversioned");
            Assert.Equal("unversioned", ConfigManager.GetConfig().Protocol);

            ResetCache();
            // The fallback file from above still exists, so this shows the D: folder wins when
            // both are present.
            Write(@"D:\BrivariaData\Share\staf", "versioned");
            Assert.Equal("versioned", ConfigManager.GetConfig().Protocol);
        }

        [Fact]
        public void ThrowsWithNoFileAndKeepsNothing()
        {
            SetConfigPath("missing.xml");
            Assert.Throws<ArgumentNullException>(() => ConfigManager.GetConfig());

            // Succeeds after the failure, showing a thrown lookup leaves nothing cached.
            Write(Unversioned, "later");
            Assert.Equal("later", ConfigManager.GetConfig().Protocol);
        }
    }
}
