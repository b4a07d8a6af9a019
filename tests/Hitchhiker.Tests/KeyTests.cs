/*
 * Device tests for SetKeyForm. Each test types a key into the form's named controls, turns it into
 * an INetworkKey and applies it to a WlanConfig, then checks the key material, key index, privacy
 * and authentication mode. The tests also check which lengths and characters each key type refuses
 * with FormatException.
 */
using System;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Ndis80211;
using Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc;
using Xunit;

namespace Hitchhiker.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one at a time, so these tests never overlap with the
    /// other Device tests.
    /// </summary>
    [Collection("Device")]
    public class KeyTests
    {
        /// <summary>
        /// Fills the form by control name, as a user would, with slot chosen as the key index.
        /// GetNetworkKey throws FormatException for text the key type refuses, and the form is
        /// disposed either way.
        /// </summary>
        static INetworkKey Enter(KeyType type, string text, int slot)
        {
            using (SetKeyForm form = new SetKeyForm())
            {
                form.KeyType = type;
                ((ComboBox)form.Controls["keyIndexComboBox"]).SelectedIndex = slot;
                form.Controls["keyTextBox"].Text = text;
                return form.GetNetworkKey();
            }
        }

        [Fact]
        public void HexWepKeyGoesIntoTheConfig()
        {
            WlanConfig config = SettingsTests.Visible("OfficeWep");
            INetworkKey key = Enter(KeyType.Wep, "7365637231", 1);
            key.Apply(ref config);

            Assert.Equal(1, ((WepHexKey)key).KeyIndex);
            // Ten hex digits make five key bytes. The sixth byte is checked to be zero, so the key
            // writes nothing past its own length.
            byte[] material = new byte[6];
            Array.Copy(config.KeyMaterial, material, 6);
            Assert.Equal(new byte[] { 0x73, 0x65, 0x63, 0x72, 0x31, 0 }, material);
            Assert.Equal(WepStatus.WepEnabled, config.Privacy);
        }

        [Fact]
        public void WpaPassphraseBecomesThePreSharedKey()
        {
            using (IPAddressMonitor address = new IPAddressMonitor(WzcService.EnumInterfaceGuids()[0]))
            using (WzcMessageQueueMonitor log = new WzcMessageQueueMonitor())
            using (WlanAgent agent = new WlanAgent(SettingsTests.Visible("IEEE"), address, log, false, false))
            using (SetKeyForm form = new SetKeyForm())
            {
                form.Agent = agent;
                // Setting an agent for the IEEE network selects the WPA-PSK key type on its own.
                Assert.Equal(KeyType.WpaPsk, form.KeyType);
            }
            // Passphrases of 7 and of 64 characters are both refused.
            Assert.Throws<FormatException>(delegate { Enter(KeyType.WpaPsk, "seven77", 0); });
            Assert.Throws<FormatException>(delegate { Enter(KeyType.WpaPsk, new string('k', 64), 0); });

            WlanConfig config = SettingsTests.Visible("IEEE");
            Enter(KeyType.WpaPsk, "password", 0).Apply(ref config);
            // The IEEE 802.11i test vector for passphrase "password" and SSID "IEEE".
            Assert.Equal("F4-2C-6F-C5-2D-F0-EB-EF-9E-BB-4B-90-B3-8A-5F-90-2E-83-FE-1B-13-5A-70-E2-3A-ED-76-2E-97-10-A1-2E",
                BitConverter.ToString(config.KeyMaterial));
            Assert.Equal(AuthenticationMode.WpaPsk, config.AuthenticationMode);
        }

        [Fact]
        public void WepKeysOfOtherLengthsOrDigitsAreRefused()
        {
            // Five characters are read as a WEP alphabet key. Ten characters that are not all hex
            // digits are refused, and so are six characters.
            Assert.IsType<WepAlphabetKey>(Enter(KeyType.Wep, "secr1", 0));
            Assert.Throws<FormatException>(delegate { Enter(KeyType.Wep, "73656372zz", 0); });
            Assert.Throws<FormatException>(delegate { Enter(KeyType.Wep, "secret", 0); });
        }
    }
}
