/*
 * Drives the main window and its dialogs on the test thread's own message loop, with the networks
 * in the air set by UseAir at the start of each test. A click that opens a modal dialog blocks the
 * caller, so WhenOpen arms a Windows Forms timer first, and its tick acts from inside the dialog's
 * loop. WaitFor pumps messages until the scan or connection, which finishes later, reaches the
 * expected state. Rows reads the list as name plus status text, and AgentOf reaches a row's agent
 * by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.Hitchhiker;
using Quanonor.PocketPC.Wireless.Hitchhiker.Notifications;
using Xunit;

namespace Hitchhiker.Tests
{
    /// <summary>
    /// xUnit never runs tests of one collection in parallel. These tests need that because they
    /// share the air file, GlobalSettings.Default, the adapter and port 80.
    /// </summary>
    [Collection("Device")]
    public class MainFormTests
    {
        /// <summary>
        /// Puts the given access points in the air, forgets their saved settings, points the web
        /// test at this machine and sets the settings the tests rely on.
        /// </summary>
        internal static void UseAir(params string[] accessPoints)
        {
            // Each air line gives an SSID, a BSSID, a signal, a security type, the key the network
            // expects ('-' for none) and the address it hands out, or none. The tests below rely
            // on these fields: -85 shows as Weak, and none ends as Failed.
            File.WriteAllLines(PutAsideFixture.AirFile, accessPoints);
            // Creating the folder first keeps GetFiles from throwing DirectoryNotFoundException
            // when the folder is missing.
            Directory.CreateDirectory(GlobalSettings.BasePath);
            // The pattern needs an underscore, so files without one, such as SettingsTests.config
            // and Hitchhiker.config, are kept.
            foreach (string file in Directory.GetFiles(GlobalSettings.BasePath, "*_*.config"))
            {
                File.Delete(file);
            }
            // Only these settings are reset on every call. Others a test sets, such as
            // ShowConnectedBox, stay as that test left them.
            GlobalSettings.Default.ShowDisclaimer = false;
            GlobalSettings.Default.AutoConnectOnStartup = false;
            GlobalSettings.Default.AllowTrustedNetworksOnly = false;
            GlobalSettings.Default.IgnoreWeakAccessPoint = true;
            // The connection test goes to this machine, where TestWebServer answers on port 80.
            GlobalSettings.Default.TargetWebServer = "localhost/pda";
        }

        /// <summary>
        /// Runs the message loop until the condition holds, at most 30 seconds.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition() && DateTime.Now < end)
            {
                // DoEvents lets timers, list updates and dialogs on this thread run while waiting;
                // without it the condition could never change.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checked once more so that a timeout fails the test instead of returning quietly.
            Assert.True(condition());
        }

        /// <summary>
        /// Acts on the first form of type T once it is open, e.g. inside a modal dialog's loop.
        /// </summary>
        private static void WhenOpen<T>(Action<T> action) where T : Form
        {
            // A Windows Forms timer ticks on this thread even inside a modal dialog's nested loop,
            // so the action can run while ShowDialog blocks the caller.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form != null)
                {
                    // Disposed before the action, so the action runs only once, even if it opens
                    // its own loop and more ticks would arrive.
                    timer.Dispose();
                    action(form);
                }
            };
            timer.Start();
        }

        private static T Find<T>(Control parent, string text) where T : Control
        {
            // Searches direct children only. First throws InvalidOperationException when no
            // control has exactly this text, for example when the '&' of an accelerator is left
            // out.
            return parent.Controls.OfType<T>().First(delegate(T c) { return c.Text == text; });
        }

        private static void Click(Menu menu, string text)
        {
            // Walks the whole menu tree and clicks every item with this text. A click that opens a
            // modal dialog returns only after the dialog closes.
            foreach (MenuItem item in menu.MenuItems)
            {
                if (item.Text == text)
                {
                    item.PerformClick();
                }
                Click(item, text);
            }
        }

        private static ListView List(MainForm form)
        {
            // The list view is taken to be the form's first control.
            return (ListView)form.Controls[0];
        }

        private static WlanAgent AgentOf(ListViewItem item)
        {
            // ListViewItem has no Agent property, so the property is read by reflection from the
            // row's runtime type.
            return (WlanAgent)item.GetType().GetProperty("Agent").GetValue(item, null);
        }

        private static string[] Rows(MainForm form)
        {
            // Joins the name with the status column, e.g. "Alpha Available".
            return List(form).Items.Cast<ListViewItem>().Select(delegate(ListViewItem i) { return i.Text + " " + i.SubItems[1].Text; }).ToArray();
        }

        [Fact]
        public void DisagreeingWithTheDisclaimerEndsTheProgram()
        {
            UseAir("Disagree 02:00:00:00:04:01 -60 open - 192.168.1.20");
            GlobalSettings.Default.ShowDisclaimer = true;
            // Armed before the window opens, so a tick finds the disclaimer whenever it appears.
            WhenOpen<DisclaimerForm>(delegate(DisclaimerForm f) { Find<Button>(f, "I &Disagree").PerformClick(); });
            MainForm form = new MainForm();
            form.Show();
            // The form disposing itself is how the program's end shows here.
            WaitFor(delegate { return form.IsDisposed; });
            // Disagreeing stores nothing, so the disclaimer will be shown again.
            Assert.True(GlobalSettings.Default.ShowDisclaimer);
        }

        [DllImport("coredll.dll")]
        private static extern int SetDevicePower(string device, uint flags, int state);

        [Fact]
        public void WithoutAWlanAdapterTheProgramWaitsForOne()
        {
            UseAir("Later 02:00:00:00:08:01 -60 open - 192.168.1.20");
            // Only the part after the backslash, WLAN1, is expected back as LastAdapterName.
            string adapter = "{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\WLAN1";
            // Takes the adapter away before start-up; the RetryWlanForm that then opens brings it
            // back.
            SetDevicePower(adapter, 1, 4);
            WhenOpen<RetryWlanForm>(delegate { SetDevicePower(adapter, 1, 0); });
            using (MainForm form = new MainForm())
            {
                form.Show();
                // A single row means the adapter was found again and the scan ran.
                WaitFor(delegate { return List(form).Items.Count == 1; });
                Assert.Equal("WLAN1", GlobalSettings.Default.LastAdapterName);
            }

            // Once closed, the dialog stops looking for the adapter.
            using (RetryWlanForm retry = new RetryWlanForm())
            {
                Assert.Equal(DialogResult.OK, retry.ShowDialog());
                Quanonor.PocketPC.Wireless.Wzc.WzcService found = retry.WzcService;
                // Pumps messages for 600 ms, giving any tick still looking for the adapter its
                // chance to run. Assert.Same then shows the service was not replaced.
                DateTime end = DateTime.Now.AddMilliseconds(600);
                while (DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                Assert.Same(found, retry.WzcService);
                found.Dispose();
            }
        }

        [Fact]
        public void SetIPWithoutAWlanAdapterOnlySaysSo()
        {
            UseAir("Gone 02:00:00:00:08:02 -60 open - 192.168.1.20");
            string adapter = "{98C5250D-C29A-4985-AE5F-AFE5367E5006}\\WLAN1";
            string caption = null;
            using (MainForm form = new MainForm())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                form.Show();
                WaitFor(delegate { return List(form).Items.Count == 1; });
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    // The first modal form is taken to be the message box. Closing it keeps the
                    // Set IP... click from blocking forever.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(delegate(Form f) { return f.Modal; });
                    if (box != null)
                    {
                        caption = box.Text;
                        box.Close();
                    }
                };
                timer.Start();
                // The adapter is taken away only after the list has loaded, so it is the menu
                // command that meets its absence.
                SetDevicePower(adapter, 1, 4);
                try
                {
                    Click(form.Menu, "Set IP...");
                }
                finally
                {
                    // Power comes back even if the click throws, since later tests need the
                    // adapter.
                    SetDevicePower(adapter, 1, 0);
                }
            }
            // An Error box, not a SetIPForm, is the only modal form expected.
            Assert.Equal("Error", caption);
        }

        [Fact]
        public void AgreeingStoresTheChoiceAndListsTheAccessPointsRankedWithTheirStatus()
        {
            // Alpha is strongest and open, Gamma needs a WEP key that has not been saved, and Beta
            // at -85 is weak. The expected order is therefore Alpha, Gamma, Beta.
            UseAir("Alpha 02:00:00:00:05:01 -50 open - 192.168.1.20",
                "Beta 02:00:00:00:05:02 -85 open - 192.168.1.21",
                "Gamma 02:00:00:00:05:03 -60 wep abcde 10.0.0.15");
            GlobalSettings.Default.ShowDisclaimer = true;
            WhenOpen<DisclaimerForm>(delegate(DisclaimerForm f)
            {
                // Ticking the box before agreeing is what stores ShowDisclaimer as false.
                Find<CheckBox>(f, "&Do not show disclaimer next time").Checked = true;
                Find<Button>(f, "I &Agree").PerformClick();
            });
            using (MainForm form = new MainForm())
            {
                form.Show();
                WaitFor(delegate { return List(form).Items.Count == 3; });
                Assert.False(GlobalSettings.Default.ShowDisclaimer);
                Assert.Equal(new string[] { "Alpha Available", "Gamma No WEP Key", "Beta Weak" }, Rows(form));
                Assert.Equal(new int[] { 0, 1, 27 }, List(form).Items.Cast<ListViewItem>().Select(delegate(ListViewItem i) { return i.ImageIndex; }).ToArray());
            }
        }

        [Fact]
        public void RowsTiedOnScoreGoBySsidThenBssid()
        {
            // Rows still loading have no agent and score 0; a settings change sorts every row.
            Type rowType = typeof(MainForm).Assembly.GetType("Quanonor.PocketPC.Wireless.Hitchhiker.WlanAgentListViewItem");
            // These rows belong to no MainForm; only the settings change below sorts them.
            using (ListView list = new ListView())
            {
                foreach (string row in new string[] { "Other 9", "Twin 9", "Twin 258", "Twin 513" })
                {
                    // The number after the name becomes the BSSID's last two bytes: 9 gives 00 09,
                    // 258 (0x0102) gives 01 02, and 513 gives 02 01.
                    int low = int.Parse(row.Split(' ')[1]);
                    byte[] mac = { 2, 0, 0, 0, (byte)(low >> 8), (byte)low };
                    // Other 9 and Twin 9 share a BSSID, so only the SSID separates them. The three
                    // Twin rows differ only by BSSID.
                    list.Items.Add((ListViewItem)Activator.CreateInstance(rowType, null, row.Split(' ')[0], mac));
                }
                try
                {
                    // Flipping the setting twice raises two settings changes, each of which sorts
                    // the rows, and leaves the value as it was.
                    GlobalSettings.Default.IgnoreWeakAccessPoint = !GlobalSettings.Default.IgnoreWeakAccessPoint;
                    GlobalSettings.Default.IgnoreWeakAccessPoint = !GlobalSettings.Default.IgnoreWeakAccessPoint;
                    // Twin rows come before Other, and within Twin the BSSIDs rise from 0009 to
                    // 0102 to 0201.
                    Assert.Equal(new string[] { "Twin 0009", "Twin 0102", "Twin 0201", "Other 0009" },
                        list.Items.Cast<ListViewItem>().Select(delegate(ListViewItem i)
                        {
                            byte[] mac = (byte[])rowType.GetProperty("MacAddress").GetValue(i, null);
                            return i.Text + " " + mac[4].ToString("X2") + mac[5].ToString("X2");
                        }).ToArray());
                }
                finally
                {
                    list.Items.Clear();
                }
            }
        }

        [Fact]
        public void BestUsableAccessPointConnectsAndAFailureLetsTheNextOneTry()
        {
            // Locked is strongest but has no saved WPA key, so only NoDhcp and Cafe can connect.
            // NoDhcp is handed no address and fails, which lets Cafe try.
            UseAir("NoDhcp 02:00:00:00:06:01 -50 open - none",
                "Cafe 02:00:00:00:06:02 -60 open - 192.168.1.20",
                "Locked 02:00:00:00:06:03 -40 wpa-psk correcthorse 172.16.5.30");
            GlobalSettings.Default.AutoConnectOnStartup = true;
            // UseAir does not reset these two, so they stay set for the tests that follow.
            GlobalSettings.Default.ShowConnectedBox = true;
            GlobalSettings.Default.ShowWarningDialogBox = true;
            // The server is up before the form, so the connection test finds port 80 answering.
            using (TestWebServer server = new TestWebServer("HTTP/1.0 200 OK\r\n\r\n"))
            using (MainForm form = new MainForm())
            {
                form.Show();
                WaitFor(delegate { return Rows(form).Contains("Cafe Successful"); });
                Assert.Contains("NoDhcp Failed", Rows(form));
                Assert.Contains("Locked No WPA Key", Rows(form));
                // Single also checks that exactly one notification and one warning were opened.
                ConnectedNotificationView box = form.OwnedForms.OfType<ConnectedNotificationView>().Single();
                Assert.True(box.Visible);
                Assert.Equal("Cafe", box.Agent.Config.Ssid);
                Assert.True(form.OwnedForms.OfType<WarningForm>().Single().Visible);
            }
        }

        [Fact]
        public void MenuActsOnTheSelectedAccessPoint()
        {
            UseAir("Home 02:00:00:00:07:01 -50 wep abcde 10.0.0.15",
                "Other 02:00:00:00:07:02 -60 open - 192.168.1.20");
            using (MainForm form = new MainForm())
            {
                form.Show();
                WaitFor(delegate { return List(form).Items.Count == 2; });
                ListViewItem home = List(form).Items.Cast<ListViewItem>().First(delegate(ListViewItem i) { return i.Text == "Home"; });
                WlanAgent agent = AgentOf(home);
                // The menu commands below act on this selected row.
                home.Selected = true;

                // Armed first, because Click returns only once the Set Key dialog is done.
                WhenOpen<SetKeyForm>(delegate(SetKeyForm f)
                {
                    // abcde is the key Home's air line expects, which turns the row Available.
                    f.Controls.OfType<TextBox>().First().Text = "abcde";
                    Find<Button>(f, "&Save").PerformClick();
                });
                Click(form.Menu, "Set Key...");
                Assert.True(agent.HaveKey);
                Assert.Equal("Home Available", home.Text + " " + home.SubItems[1].Text);

                Click(form.Menu, "High");
                Assert.Equal(Priority.High, agent.Settings.Priority);
                Click(form.Menu, "Ignore");
                Assert.True(agent.Settings.IsIgnored);
                Assert.Equal("Ignored", home.SubItems[1].Text);

                // No TestWebServer runs here, so the connection gets Home's address but its web
                // test fails.
                Click(form.Menu, "Connect");
                Assert.True(agent.IsBoost);
                WaitFor(delegate { return agent.State == AgentState.FailedConnectWebServer; });
                Assert.Equal("10.0.0.15", agent.IPAddress);
            }
        }
    }
}
