/*
 * Exercises the static address dialog, the network profile it writes under the adapter's TCPIP
 * registry key, and the power cycle that applies it. Each form test opens SetIPForm with DHCP
 * unchecked. It types the address one key at a time, so the dialog's mask and gateway guesses fire
 * on every change. It clicks OK while a timer closes any message box and records its caption.
 * Tests that change the adapter's profile read it first and configure it back in a finally block,
 * so later tests start from the device's own addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Quanonor.PocketPC.TheLibrary.Messaging;
using Quanonor.PocketPC.TheLibrary.NdisUio;
using Quanonor.PocketPC.TheLibrary.NdisUio.Interop;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Wzc;
using Xunit;

namespace Hitchhiker.Tests
{
    [Collection("Device")]
    public class SetIPTests
    {
        /// <summary>
        /// The first WZC interface GUID serves as the adapter name in registry paths and in the
        /// profile and power calls.
        /// </summary>
        static readonly string Adapter = WzcService.EnumInterfaceGuids()[0];

        static T Find<T>(Form form, string name) where T : Control
        {
            // With true, Controls.Find also searches nested containers. Indexing [0] throws if no
            // control has this name.
            return (T)form.Controls.Find(name, true)[0];
        }

        static SetIPForm OpenForm()
        {
            // The device's key (stubs/device/setup); an existing one is kept.
            Registry.LocalMachine.CreateSubKey(@"Comm\" + Adapter + @"\Parms\TCPIP").Close();
            SetIPForm form = new SetIPForm();
            form.Show();
            // With DHCP off, the form works with the static address fields the tests fill in.
            Find<CheckBox>(form, "enableDhcpAutoConfigurationCheckBox").Checked = false;
            return form;
        }

        /// <summary>
        /// Replaces the text one key at a time, as the user types it.
        /// </summary>
        static void Type(TextBox box, string text)
        {
            // Clearing first makes every prefix a real change, so each one raises TextChanged:
            // "1", "10", "10.", "10.1" and so on.
            box.Text = string.Empty;
            for (int i = 1; i <= text.Length; i++)
            {
                box.Text = text.Substring(0, i);
            }
        }

        /// <summary>
        /// Clicks OK and closes the message box it shows; returns the box's caption, or null.
        /// </summary>
        static string ClickOk(Form form)
        {
            string caption = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // The form under test is skipped; the first other modal form is taken as the
                    // message box.
                    foreach (Form open in Application.OpenForms)
                    {
                        if (open != form && open.Modal)
                        {
                            caption = open.Text;
                            open.Close();
                            break;
                        }
                    }
                };
                timer.Start();
                // PerformClick returns only after the OK handler does, so the ticks close any box
                // the handler shows. A box shown later is not seen, because the timer is disposed
                // next.
                Find<Button>(form, "okButton").PerformClick();
            }
            return caption;
        }

        [Fact]
        public void StaticAddressIsWrittenAndThePowerCycled()
        {
            NetworkProfile before = NetworkProfile.GetCurrent(Adapter);
            bool controlPower = GlobalSettings.Default.ControlWirelessLanPower;
            // With power control on, OK also runs the power cycle whose four step boxes are
            // checked below.
            GlobalSettings.Default.ControlWirelessLanPower = true;
            try
            {
                SetIPForm form = OpenForm();
                Type(Find<TextBox>(form, "ipAddressTextBox"), "192.168.7.20");
                Find<TextBox>(form, "dnsServer1TextBox").Text = "192.168.7.53";
                // The step boxes are fetched before OK, because the form disposes itself when the
                // cycle ends.
                CheckBox[] steps = { Find<CheckBox>(form, "turnOffWlanCheckBox"), Find<CheckBox>(form, "waitUnbindDriverCheckBox"),
                    Find<CheckBox>(form, "turnOnWlanCheckBox"), Find<CheckBox>(form, "waitBindDriverCheckBox") };
                Assert.Null(ClickOk(form));
                // Allows up to 10 s of pumped messages for the cycle to finish and close the form.
                DateTime end = DateTime.Now.AddSeconds(10);
                while (!form.IsDisposed && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.True(form.IsDisposed);
                foreach (CheckBox step in steps)
                {
                    Assert.Equal(CheckState.Checked, step.CheckState);
                }

                NetworkProfile after = NetworkProfile.GetCurrent(Adapter);
                Assert.False(after.EnableDhcp);
                Assert.Equal(new string[] { "192.168.7.20" }, after.IPAddress);
                Assert.Equal(new string[] { "255.255.255.0" }, after.SubnetMask);
                Assert.Equal(new string[] { "192.168.7.1" }, after.DefaultGateway);
                Assert.Equal(new string[] { "192.168.7.53" }, after.Dns);
            }
            finally
            {
                // Writes back the profile read at the start and restores the power setting.
                before.Configure(Adapter);
                GlobalSettings.Default.ControlWirelessLanPower = controlPower;
            }
        }

        [Fact]
        public void TypingADnsServerWhereNoneIsStoredEnablesOk()
        {
            NetworkProfile before = NetworkProfile.GetCurrent(Adapter);
            // A second read is the one changed, so before stays untouched for the restore.
            NetworkProfile profile = NetworkProfile.GetCurrent(Adapter);
            profile.EnableDhcp = false;
            profile.IPAddress = new string[] { "192.168.7.20" };
            profile.SubnetMask = new string[] { "255.255.255.0" };
            profile.DefaultGateway = new string[] { "192.168.7.1" };
            // No DNS is stored, so OK starts disabled and typing a DNS server is what enables it.
            profile.Dns = null;
            profile.Configure(Adapter);
            try
            {
                using (SetIPForm form = OpenForm())
                {
                    Assert.False(Find<Button>(form, "okButton").Enabled);
                    Find<TextBox>(form, "dnsServer1TextBox").Text = "192.168.7.53";
                    Assert.True(Find<Button>(form, "okButton").Enabled);
                }
            }
            finally
            {
                before.Configure(Adapter);
            }
        }

        [Fact]
        public void ProfileWritesOnlyWhatDiffersFromTheDefaults()
        {
            NetworkProfile before = NetworkProfile.GetCurrent(Adapter);
            try
            {
                // A new profile starts at the defaults. Changing AutoMask and dropping AutoIP
                // leaves only AutoMask differing from them.
                NetworkProfile profile = new NetworkProfile();
                profile.AutoMask[0] = "255.255.255.0";
                profile.AutoIP = null;
                profile.Configure(Adapter);
                // DefaultAutoMask is unchanged, so editing the new profile's AutoMask did not edit
                // the shared default.
                Assert.Equal(new string[] { "255.255.0.0" }, NetworkProfile.DefaultAutoMask);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Comm\" + Adapter + @"\Parms\TCPIP"))
                {
                    Assert.Equal(new string[] { "255.255.255.0" }, (string[])key.GetValue("AutoMask"));
                    // Null values and values equal to the defaults are not written to the key.
                    Assert.Null(key.GetValue("AutoIP"));
                    Assert.Null(key.GetValue("AutoSubnet"));
                }
            }
            finally
            {
                before.Configure(Adapter);
            }
        }

        [Fact]
        public void DeviceNotificationWritesTheBytesItWasReadFrom()
        {
            // The layout: the type goes in the first byte, the UTF-16 name starts at offset 4,
            // Size is at 524, and the status length 2 is at 528. The two status bytes sit at 532
            // and 533, which is what the two extra bytes of the array are for.
            byte[] data = new byte[NdisUioDeviceNotification.Size + 2];
            data[0] = (byte)NotificationType.Bind;
            Encoding.Unicode.GetBytes(Adapter).CopyTo(data, 4);
            BitConverter.GetBytes(NdisUioDeviceNotification.Size).CopyTo(data, 524);
            BitConverter.GetBytes(2).CopyTo(data, 528);
            data[532] = 7;
            data[533] = 9;
            // GetBytes must reproduce the bytes the notification was parsed from exactly.
            Assert.Equal(data, new NdisUioDeviceNotification(data, MessageQueueFlags.None).GetBytes());

            // A notification that ends after the name has an empty status buffer.
            NdisUioDeviceNotification truncated = new NdisUioDeviceNotification(data.Take(524).ToArray(), MessageQueueFlags.None);
            Assert.Empty(truncated.GetStatusBuffer());
            // The name also survives a second round trip through the truncated notification's
            // bytes.
            Assert.Equal(Adapter, new NdisUioDeviceNotification(truncated.GetBytes(), MessageQueueFlags.None).DeviceName);
        }

        [Fact]
        public void PowerCycleRaisesEveryStateInOrder()
        {
            List<CycleWlanPowerState> states = new List<CycleWlanPowerState>();
            using (ManualResetEvent finished = new ManualResetEvent(false))
            using (CycleWlanPowerThread thread = new CycleWlanPowerThread(Adapter))
            {
                // WaitOne below blocks this thread without pumping messages, so the test relies on
                // the handler being called on the cycle's own thread.
                thread.StateChanged += delegate(object sender, CycleWlanPowerStateChangedEventArgs args)
                {
                    states.Add(args.State);
                    if (args.State == CycleWlanPowerState.Finish)
                    {
                        finished.Set();
                    }
                };
                thread.Start();
                // Fails if Finish is not raised within 10 s.
                Assert.True(finished.WaitOne(10000));
            }
            // Each state is raised once, in this order from Initial to Finish.
            Assert.Equal(new CycleWlanPowerState[] { CycleWlanPowerState.Initial, CycleWlanPowerState.TurningOff,
                CycleWlanPowerState.Unbinding, CycleWlanPowerState.TurningOn, CycleWlanPowerState.Binding,
                CycleWlanPowerState.Finish }, states.ToArray());
        }

        [Fact]
        public void MaskAndGatewayFollowTheAddressAndAForeignGatewayIsRefused()
        {
            NetworkProfile before = NetworkProfile.GetCurrent(Adapter);
            using (SetIPForm form = OpenForm())
            {
                TextBox address = Find<TextBox>(form, "ipAddressTextBox");
                TextBox mask = Find<TextBox>(form, "subnetMaskTextBox");
                TextBox gateway = Find<TextBox>(form, "defaultGatewayTextBox");
                string[,] guesses = { { "10.1.2.3", "255.0.0.0", "10.0.0.1" },
                    { "172.16.5.4", "255.255.0.0", "172.16.0.1" }, { "192.168.1.20", "255.255.255.0", "192.168.1.1" } };
                for (int i = 0; i < guesses.GetLength(0); i++)
                {
                    Type(address, guesses[i, 0]);
                    Assert.Equal(guesses[i, 1], mask.Text);
                    Assert.Equal(guesses[i, 2], gateway.Text);
                }

                gateway.Text = "192.168.2.1";
                Assert.Equal("Error", ClickOk(form));
                Assert.False(form.IsDisposed);
            }
            // Nothing was written, so the stored address is still the original one.
            Assert.Equal(before.IPAddress, NetworkProfile.GetCurrent(Adapter).IPAddress);
        }
    }
}
