using System;
using System.IO;
using Microsoft.Win32;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Xunit;

namespace Hitchhiker.Tests
{
    /// <summary>
    /// Before the tests, puts aside what they touch: the settings folder is moved aside, and Mono's
    /// registry (where the adapter's key is, see stubs/device/setup), the device stand-in's air and
    /// preferred list files and the tests' other files are in a folder of the tests' own. After the
    /// run the settings folder is put back as it was and that folder is removed.
    /// </summary>
    public sealed class PutAsideFixture : IDisposable
    {
        internal static readonly string OwnFolder = Path.Combine(Path.GetTempPath(), "Hitchhiker.Tests-" + Guid.NewGuid().ToString("N"));
        internal static readonly string AirFile = Path.Combine(OwnFolder, "air.txt");
        private readonly string _settingsAside = GlobalSettings.BasePath + ".aside-" + Guid.NewGuid().ToString("N");

        public PutAsideFixture()
        {
            if (Directory.Exists(GlobalSettings.BasePath))
            {
                Directory.Move(GlobalSettings.BasePath, _settingsAside);
            }
            Directory.CreateDirectory(OwnFolder);
            File.WriteAllText(AirFile, string.Empty);
            Environment.SetEnvironmentVariable("HITCHHIKER_AIR", AirFile);
            Environment.SetEnvironmentVariable("HITCHHIKER_PREFERRED", Path.Combine(OwnFolder, "preferred"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(OwnFolder, "registry"));
            // The adapter's key as stubs/device/setup creates it.
            using (RegistryKey tcpip = Registry.LocalMachine.CreateSubKey(@"Comm\WLAN1\Parms\TCPIP"))
            {
                tcpip.SetValue("EnableDhcp", 1);
                tcpip.SetValue("AutoCfg", 1);
                tcpip.SetValue("IPAddress", new string[] { "0.0.0.0" });
                tcpip.SetValue("SubnetMask", new string[] { "0.0.0.0" });
            }
        }

        public void Dispose()
        {
            Directory.Delete(OwnFolder, true);
            if (Directory.Exists(GlobalSettings.BasePath))
            {
                Directory.Delete(GlobalSettings.BasePath, true);
            }
            if (Directory.Exists(_settingsAside))
            {
                Directory.Move(_settingsAside, GlobalSettings.BasePath);
            }
        }
    }

    [CollectionDefinition("Device")]
    public class DeviceCollection : ICollectionFixture<PutAsideFixture>
    {
    }
}
