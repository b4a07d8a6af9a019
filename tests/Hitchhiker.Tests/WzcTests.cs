/*
 * Tests of the wireless service and address monitor against simulated access points, run on the
 * device. Each test first describes the air with MainFormTests.UseAir and then drives a fresh
 * WzcService. The private Connect helper subscribes to the peer message queue before connecting
 * and blocks until enough log records for the chosen SSID have arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Xunit;

namespace Hitchhiker.Tests
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, so these tests never share the
    /// simulated air or the adapter at the same time.
    /// </summary>
    [Collection("Device")]
    public class WzcTests
    {
        [DllImport("coredll.dll")]
        private static extern int SetDevicePower(string device, uint flags, int state);

        /// <summary>
        /// Connects and collects the log records of that SSID until count of them arrived.
        /// </summary>
        private static List<WzcLogEntry> Connect(WzcService wzc, WlanConfig config, int count)
        {
            List<WzcLogEntry> entries = new List<WzcLogEntry>();
            // The queue is created and its handler attached before wzc.Connect, so records written
            // during association are not missed; disposing it after the wait ends collection.
            using (PeerMessageQueue queue = new PeerMessageQueue())
            {
                queue.MessageReceived += delegate(object sender, MessageReceivedEventArgs e)
                {
                    // Records of other SSIDs are dropped, so only this connection's records are
                    // counted toward count.
                    if (e.LogEntry.Ssid == config.Ssid)
                        entries.Add(e.LogEntry);
                };
                wzc.Connect(config);
                // WaitFor blocks until at least count records are in, so the returned list may
                // hold more than count.
                MainFormTests.WaitFor(delegate { return entries.Count >= count; });
            }
            return entries;
        }

        [Fact]
        public void ScanListsTheAccessPointsInTheAir()
        {
            // Each UseAir line gives SSID, MAC, RSSI, security, key and address; the asserts below
            // trace Wep1's MAC to bytes 2,0,0,0,4,2 and Wpa1's -85 to Rssi.
            MainFormTests.UseAir("Open1 02:00:00:00:04:01 -48 open - 192.168.1.20",
                "Wep1 02:00:00:00:04:02 -70 wep abcde none",
                "Wpa1 02:00:00:00:04:03 -85 wpa-psk passphrase1 10.0.0.9");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            {
                wzc.Refresh();
                WlanConfig[] configs = wzc.GetVisibleNetworks();
                Assert.Equal(new[] { "Open1", "Wep1", "Wpa1" }, configs.Select(c => c.Ssid));
                Assert.Equal(new byte[] { 2, 0, 0, 0, 4, 2 }, configs[1].MacAddress);
                Assert.Equal(-85, configs[2].Rssi);
                // The three security kinds open, wep and wpa-psk map in order to these Privacy
                // values.
                Assert.Equal("WepDisabled WepEnabled Encryption2Enabled", string.Join(" ", configs.Select(c => c.Privacy)));
                Assert.Equal(AuthenticationMode.WpaPsk, configs[2].AuthenticationMode);
            }
        }

        [Fact]
        public void ConnectWritesTheLogRecordsIntoTheQueue()
        {
            MainFormTests.UseAir("Cafe 02:00:00:00:05:01 -60 open - 192.168.1.20");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            {
                List<WzcLogEntry> entries = Connect(wzc, wzc.GetVisibleNetworks()[0], 3);
                Assert.Equal("Associate AuthenticateOpen AuthenticateSuccessOpen", string.Join(" ", entries.Select(e => e.LogID)));
                Assert.Equal(new byte[] { 2, 0, 0, 0, 5, 1 }, entries[2].Bssid);
            }
        }

        [Fact]
        public void OnlyTheRightKeyAuthenticates()
        {
            MainFormTests.UseAir("Wpa 02:00:00:00:06:01 -60 wpa-psk rightpassphrase 10.0.0.9");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            {
                WlanConfig config = wzc.GetVisibleNetworks()[0];
                WlanConfig.SetWpaPsk(ref config, "wrongpassphrase");
                // The third record decides the outcome: a failed association with the wrong
                // passphrase, a successful authentication with the right one.
                Assert.Equal(LogID.DisassociateAssocFailure, Connect(wzc, config, 3)[2].LogID);
                WlanConfig.SetWpaPsk(ref config, "rightpassphrase");
                Assert.Equal(LogID.AuthenticateSuccessWep, Connect(wzc, config, 3)[2].LogID);
            }
        }

        [Fact]
        public void AddressScopeFollowsTheLease()
        {
            MainFormTests.UseAir("Pub 02:00:00:00:07:01 -60 open - 192.0.2.7",
                "Priv 02:00:00:00:07:02 -60 open - 172.20.1.2",
                "NoDhcp 02:00:00:00:07:03 -60 open - none");
            using (WzcService wzc = WzcService.CreateDefaultWzcService())
            using (IPAddressMonitor monitor = new IPAddressMonitor(wzc.AdapterName))
            {
                // Releasing the lease first starts the monitor from no address and Unknown scope,
                // so each connection below causes a change.
                monitor.Release();
                Assert.Null(monitor.IPAddress);
                Assert.Equal(IPAddressScope.Unknown, monitor.IPAddressScope);

                int changes = 0;
                monitor.IPAddressScopeChanged += delegate { changes++; };
                IPAddressScope[] scopes = { IPAddressScope.Public, IPAddressScope.Private, IPAddressScope.Auto };
                WlanConfig[] configs = wzc.GetVisibleNetworks();
                for (int i = 0; i < configs.Length; i++)
                {
                    Connect(wzc, configs[i], 3);
                    monitor.Renew(3);
                    Assert.Equal(scopes[i], monitor.IPAddressScope);
                }
                // After the last network the monitor holds a self-assigned 169.254 address.
                Assert.StartsWith("169.254.", monitor.IPAddress);
                // Unknown to Public, Public to Private and Private to Auto make three scope
                // changes, awaited rather than checked at once.
                MainFormTests.WaitFor(delegate { return changes == 3; });
            }
        }

        [Fact]
        public void NoAdapterWhileTheRadioIsOff()
        {
            // The fixed prefix joined with the first interface GUID forms the device name that
            // SetDevicePower takes.
            string device = "{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\" + WzcService.EnumInterfaceGuids()[0];
            SetDevicePower(device, 1, 4);
            try
            {
                Assert.Throws<InvalidOperationException>(delegate { WzcService.CreateDefaultWzcService(); });
            }
            finally
            {
                // Runs even when the assertion fails, so the radio's power state is set back for
                // the other tests in the collection.
                SetDevicePower(device, 1, 0);
            }
        }
    }
}
