/*
 * Checks the settings kept on disk: migrating an older global file, falling back to defaults when
 * a file cannot be read, saving and reloading per-network AgentSettings, and the trusted-network
 * list that decides whether a network counts. Files are created under GlobalSettings.BasePath and
 * deleted in finally blocks. Shared values on GlobalSettings.Default are saved first and put back
 * afterwards. Visible fills the air with four networks and returns one as WZC reports it, so
 * agents can be built without the main window.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Xunit;

namespace Hitchhiker.Tests
{
    [Collection("Device")]
    public class SettingsTests
    {
        const string OldConfig =
            "<OldGlobalSettings><Version>1</Version>" +
            "<AbortConnectDnsInterval>00:00:08</AbortConnectDnsInterval><ScanInterval>00:00:30</ScanInterval>" +
            "<ShowDisclaimer>false</ShowDisclaimer><TargetWebServer>localhost</TargetWebServer>" +
            "<AllowedNetworks><Ssid>CafeNet</Ssid><Ssid>HomeWpa</Ssid></AllowedNetworks>" +
            "<EnableAllowedNetworks>true</EnableAllowedNetworks></OldGlobalSettings>";

        [Fact]
        public void OldConfigIsMigratedAndReadBack()
        {
            // The program's own file exists first, so only the test's file is migrated.
            Assert.NotNull(GlobalSettings.Default);
            string oldPath = Path.Combine(GlobalSettings.BasePath, "Hitchhiker.config");
            // Loading SettingsTests.config, which has no file yet, takes its values from this old
            // file.
            File.WriteAllText(oldPath, OldConfig);
            try
            {
                GlobalSettings migrated = GlobalSettings.CreateOrLoadFromFile("SettingsTests.config");
                // The second load reads the file the first one saved, so both must give the same
                // values.
                GlobalSettings reloaded = GlobalSettings.CreateOrLoadFromFile("SettingsTests.config");
                foreach (GlobalSettings settings in new GlobalSettings[] { migrated, reloaded })
                {
                    // Version 1 step: the old 8 s DNS default becomes 12 s.
                    Assert.Equal(TimeSpan.FromSeconds(12), settings.AbortConnectDnsInterval);
                    Assert.Equal(TimeSpan.FromSeconds(30), settings.ScanInterval);
                    Assert.False(settings.ShowDisclaimer);
                    Assert.Equal("http://localhost/", settings.TargetWebServer);
                    Assert.Equal(new string[] { "CafeNet", "HomeWpa" }, settings.TrustedNetworks);
                    Assert.True(settings.AllowTrustedNetworksOnly);
                }
                // The old file is rewritten at the current version.
                Assert.Contains("<Version>3</Version>", File.ReadAllText(oldPath));
            }
            finally
            {
                File.Delete(oldPath);
                File.Delete(Path.Combine(GlobalSettings.BasePath, "SettingsTests.config"));
            }
        }

        [Fact]
        public void UnreadableSettingsFileGivesTheDefaults()
        {
            Assert.NotNull(GlobalSettings.Default);
            string path = Path.Combine(GlobalSettings.BasePath, "SettingsTests.config");
            // XML cut off like this cannot be parsed, so the load falls back to the defaults, in
            // which ShowDisclaimer is true.
            File.WriteAllText(path, "<GlobalSettings><ShowDisclaimer>false");
            try
            {
                GlobalSettings settings = GlobalSettings.CreateOrLoadFromFile("SettingsTests.config");
                Assert.True(settings.ShowDisclaimer);
                // The defaults are also written over the broken file.
                Assert.Contains(">true</ShowDisclaimer>", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void AgentSettingsAreSavedAndLoadedAgain()
        {
            // The file is named from this SSID, which contains a space and a slash, and a BSSID of
            // twelve hex digits. FullPath gives the name back for deletion.
            AgentSettings settings = AgentSettings.CreateOrLoadFromFile("Test Net/1", "00005E0053FF");
            int modified = 0;
            settings.Modified += delegate { modified++; };
            try
            {
                settings.Priority = Priority.High;
                settings.Priority = Priority.High;
                settings.IsIgnored = true;
                settings.NumberOfFailedConnections++;
                settings.LastConnect = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Local);
                settings.LastIPAddressScope = IPAddressScope.Private;
                // Inside BeginUpdate a change sets IsModified. EndUpdate clears it, and the reload
                // below shows the value was saved by then.
                settings.BeginUpdate();
                settings.EnableDhcp = false;
                Assert.True(settings.IsModified);
                settings.EndUpdate();
                Assert.False(settings.IsModified);

                // A fresh load reads every value back from the file.
                AgentSettings reloaded = AgentSettings.CreateOrLoadFromFile("Test Net/1", "00005E0053FF");
                Assert.Equal(6, modified);
                Assert.Equal(Priority.High, reloaded.Priority);
                Assert.True(reloaded.IsIgnored);
                Assert.Equal(1, reloaded.NumberOfFailedConnections);
                Assert.Equal(settings.LastConnect, reloaded.LastConnect);
                Assert.Equal(IPAddressScope.Private, reloaded.LastIPAddressScope);
                Assert.False(reloaded.EnableDhcp);
            }
            finally
            {
                File.Delete(settings.FullPath);
            }
        }

        [Fact]
        public void OnlyListedNetworksAreAllowed()
        {
            GlobalSettings settings = GlobalSettings.Default;
            string[] trusted = settings.TrustedNetworks;
            bool trustedOnly = settings.AllowTrustedNetworksOnly;
            try
            {
                using (PublicNetworkForm form = new PublicNetworkForm())
                {
                    form.Show();
                    ((CheckBox)form.Controls["enableAllowedNetworksCheckBox"]).Checked = true;
                    // The blank middle line is dropped, leaving two names.
                    form.Controls["allowedNetworksTextBox"].Text = "CafeNet\r\n\r\nOffice";
                    ((Button)form.Controls["okButton"]).PerformClick();
                }
                Assert.True(settings.AllowTrustedNetworksOnly);
                Assert.Equal(new string[] { "CafeNet", "Office" }, settings.TrustedNetworks);

                // Both agents share one address monitor on the first WZC interface and one log
                // monitor.
                using (IPAddressMonitor address = new IPAddressMonitor(WzcService.EnumInterfaceGuids()[0]))
                using (WzcMessageQueueMonitor log = new WzcMessageQueueMonitor())
                using (WlanAgent cafe = new WlanAgent(Visible("CafeNet"), address, log, false, false))
                using (WlanAgent home = new WlanAgent(Visible("HomeWpa"), address, log, false, false))
                {
                    // Only CafeNet is listed, so HomeWpa is not trusted and its score falls below
                    // zero.
                    Assert.True(settings.IsTrusted(cafe));
                    Assert.False(settings.IsTrusted(home));
                    Assert.True(home.GetScore() < 0);
                }
            }
            finally
            {
                // Puts back the shared values read at the start.
                settings.TrustedNetworks = trusted;
                settings.AllowTrustedNetworksOnly = trustedOnly;
            }
        }

        internal static WlanConfig Visible(string ssid)
        {
            // Goes through UseAir, so each call also deletes saved agent settings and resets the
            // settings UseAir sets.
            MainFormTests.UseAir("CafeNet 00:00:5E:00:53:01 -58 open - 192.168.1.20",
                "OfficeWep 00:00:5E:00:53:02 -67 wep secr1 10.0.0.15",
                "HomeWpa 00:00:5E:00:53:03 -75 wpa-psk correcthorse 172.16.5.30",
                "IEEE 00:00:5E:00:53:04 -70 wpa-psk password 172.16.5.31");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            {
                // Returns the first visible network with this SSID; reaching the throw below means
                // none matched.
                foreach (WlanConfig config in wzc.GetVisibleNetworks())
                {
                    if (config.Ssid == ssid)
                    {
                        return config;
                    }
                }
            }
            throw new InvalidOperationException(ssid + " is not in the air file");
        }
    }
}
