/*
 * Edits the IP settings of the first interface name that WzcService reports, using a
 * NetworkProfile loaded in the constructor as both the starting values and the baseline for change
 * detection. Load copies the profile into the text boxes, and every edit recomputes IsChanged to
 * enable OK. Edits to the IP address or subnet mask recompute the network address (address AND
 * mask) and refill the mask guess, the gateway guess and the suggestion combo boxes. OK validates
 * the boxes, writes them back to the profile and calls Configure. It then either starts a
 * CycleWlanPowerThread, whose state events tick the status check boxes and close the form at
 * Finish, or shows a message and closes. Closing is cancelled for as long as that thread reference
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Microsoft.Win32;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;
using Quanonor.PocketPC.Wireless.Wzc;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
   public partial class SetIPForm : Form
    {
        /// <summary>
        /// Interface name taken from the first enumerated entry; used to load the profile, to apply
        /// it in Configure and to build the power-cycle thread.
        /// </summary>
        private string _adapterName;
        /// <summary>
        /// Loaded once in the constructor and stays null when no interface was found, which
        /// SetIPForm_Load checks before touching it; IsChanged compares the boxes against its
        /// fields.
        /// </summary>
        private NetworkProfile _networkProfile;
        /// <summary>
        /// Set only while a power cycle runs; InitializeCycleWlanPowerThread uses it to refuse a
        /// second start, and SetIPForm_Closing cancels every close while it is non-null.
        /// </summary>
        private CycleWlanPowerThread _cycleWlanPowerThread;
        /// <summary>
        /// Network address text (IP AND mask) seen before the latest edit, or empty when it could
        /// not be computed; the IP and mask handlers refill suggestions only when the new value
        /// differs from it.
        /// </summary>
        private string _oldNetwork;

        /// <summary>
        /// The pattern is unanchored, so it only requires a dotted run of four 1-3 digit groups
        /// somewhere in the text; IPAddress.Parse in ValidateIPAddress does the stricter check.
        /// </summary>
        static System.Text.RegularExpressions.Regex IPAddressRegex = new System.Text.RegularExpressions.Regex(@"\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}");

        /// <summary>
        /// Shared source of the random host offsets that CreateRandomIPAddress adds to the current
        /// network.
        /// </summary>
        static Random Randomizer = new Random();

        static readonly long ClassASubnetMaskNumber = GetAddressAsNumber("255.0.0.0");
        static readonly long ClassBSubnetMaskNumber = GetAddressAsNumber("255.255.0.0");
        static readonly long ClassCSubnetMaskNumber = GetAddressAsNumber("255.255.255.0");

        public SetIPForm()
        {
            InitializeComponent();

            //
            // Center on screen
            //
            int screenHeight = OrientationAware.GetScreenHeight();
            int screenWidth = OrientationAware.GetScreenWidth();
            int factor = OrientationAware.GetFactor();
            // App in Portrait mode
            if (screenHeight > screenWidth)
            {
                // Position is worked out in unscaled units and multiplied back by factor; with
                // factor 1, Width 232 and Height 184 this gives Left (240-232)/2 = 4 and Top
                // (188-184)/2+26 = 28.
                Left = Math.Max(0, ((240 - Width / factor) / 2) * factor);
                Top = Math.Max(0, (((188 - Height / factor) / 2) + 26) * factor);
            }
            // App in Landscape mode
            else if (screenHeight < screenWidth)
            {
                // With Height 184 and factor 1 the top is (108-184)/2+26 = -12, which Math.Max
                // clamps to 0; the same clamp keeps Left at 0 for forms wider than the area.
                Left = Math.Max(0, ((320 - Width / factor) / 2) * factor);
                Top = Math.Max(0, (((108 - Height / factor) / 2) + 26) * factor);
            }
            // App in 480x480 Desktop Mode
            else
            {
                // A square screen takes the portrait width of 240 and the landscape height of 108.
                Left = Math.Max(0, ((240 - Width / factor) / 2) * factor);
                Top = Math.Max(0, (((108 - Height / factor) / 2) + 26) * factor);
            }

            //
            // Get adapter, and close this form when none available
            //
            String[] adapterNames = WzcService.EnumInterfaceGuids();
            // An empty list means there is no interface to configure, so the form warns and stops
            // before _networkProfile is set.
            if (adapterNames.Length == 0)
            {
                MessageBox.Show("No active interfaces", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                // Close from the constructor disposes the form, or leaves it unusable where Load
                // then closes it; return stops setup so the profile is never loaded.
                Close();
                return;
            }

            //
            // Assume using first one
            //
            _adapterName = adapterNames[0];

            //
            // Load network profile
            //
            _networkProfile = NetworkProfile.GetCurrent(_adapterName);

            // Rebuilds both button fonts on the generic sans-serif family while keeping the size
            // and bold style set in InitializeComponent.
            okButton.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, okButton.Font.Size, okButton.Font.Style);
            cancelButton.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, cancelButton.Font.Size, cancelButton.Font.Style);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Draw a border with 2-pixel width
            using (Pen pen = new Pen(ForeColor))
            {
                // The two outlines run at x = 1 and 2 on the left and x = Width-3 and Width-2 on
                // the right (likewise vertically), giving a two-pixel frame just inside the form
                // edge.
                e.Graphics.DrawRectangle(pen, new Rectangle(1, 1, Width - 3, Height - 3));
                e.Graphics.DrawRectangle(pen, new Rectangle(2, 2, Width - 5, Height - 5));
            }
        }

        private bool ValidateIPAddress(TextBox value, string errorMessage, bool allowsEmpty, bool allowsLoopback)
        {
            // Trim makes text holding only spaces count as blank for the optional fields.
            if (allowsEmpty && value.Text.Trim().Length == 0)
                return true;
            // For optional fields the regex is not consulted, so IPAddress.Parse alone decides
            // what text is accepted.
            if (allowsEmpty || IPAddressRegex.IsMatch(value.Text))
            {
                try
                {
                    System.Net.IPAddress ipAddress = System.Net.IPAddress.Parse(value.Text);
                    bool isBadAddress =
                        ipAddress.Equals(System.Net.IPAddress.Broadcast) ||
                        (!allowsEmpty && ipAddress.Equals(System.Net.IPAddress.Any)) ||
                        ipAddress.Equals(System.Net.IPAddress.None) ||
                        (!allowsLoopback && ipAddress.Equals(System.Net.IPAddress.Loopback));
                    if (!isBadAddress)
                        return true;
                }
                catch (FormatException) { }
            }
            // Reached on a regex mismatch, a FormatException from Parse or a rejected special
            // address.
            MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            value.Focus();
            return false;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure with focus on the failing box:
        /// the five address checks, distinct DNS servers, then the gateway network. Only after all
        /// pass are the profile fields overwritten and applied.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            //
            // Validate user inputs
            //
            if (!ValidateIPAddress(ipAddressTextBox, "Invalid IP Address", false, false))
                return;
            if (!ValidateIPAddress(subnetMaskTextBox, "Invalid Subnet Mask", false, false))
                return;
            // Gateway and both DNS servers may be blank; only the DNS boxes accept 127.0.0.1.
            if (!ValidateIPAddress(defaultGatewayTextBox, "Invalid Default Gateway", true, false))
                return;
            if (!ValidateIPAddress(dnsServer1TextBox, "Invalid DNS Server", true, true))
                return;
            if (!ValidateIPAddress(dnsServer2TextBox, "Invalid DNS Server", true, true))
                return;

            //
            // DNS servers must differ
            //
            if (this.dnsServer1TextBox.Text.Trim().Length > 0 && this.dnsServer1TextBox.Text.Trim() == this.dnsServer2TextBox.Text.Trim())
            {
                MessageBox.Show("DNS Servers should be different", "Error", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                this.dnsServer2TextBox.Focus();
                return;
            }

            //
            // Default gateway must lie in the same network as the IP address
            //
            if (defaultGatewayTextBox.Text.Trim().Length > 0)
            {
                string routerAddress = GuessRouterAndDnsAddress(this.ipAddressTextBox.Text, 0);
                if (routerAddress != GuessRouterAndDnsAddress(this.defaultGatewayTextBox.Text, 0))
                {
                    MessageBox.Show(String.Format(System.Globalization.CultureInfo.InvariantCulture, "Default Gateway must lies in network {0}/{1}", routerAddress, this.subnetMaskTextBox.Text), "Error", MessageBoxButtons.OK, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    defaultGatewayTextBox.Focus();
                    return;
                }
            }

            //
            // Save form values to network profile
            //
            _networkProfile.EnableDhcp = enableDhcpAutoConfigurationCheckBox.Checked;
            // Each field is stored as a one-element array of the raw box text; a blank gateway is
            // stored as a one-element array holding that blank text.
            _networkProfile.IPAddress = new String[] { ipAddressTextBox.Text };
            _networkProfile.SubnetMask = new String[] { subnetMaskTextBox.Text };
            _networkProfile.DefaultGateway = new String[] { defaultGatewayTextBox.Text };
            // Blank DNS boxes are skipped, so Dns ends with 0, 1 or 2 entries; a value only in the
            // second box becomes the sole entry.
            List<String> dns = new List<String>();
            if ((dnsServer1TextBox.Text != null) && (dnsServer1TextBox.Text.Trim().Length > 0))
                dns.Add(dnsServer1TextBox.Text);
            if ((dnsServer2TextBox.Text != null) && (dnsServer2TextBox.Text.Trim().Length > 0))
                dns.Add(dnsServer2TextBox.Text);
            _networkProfile.Dns = dns.ToArray();

            //
            // Configure network settings
            //
            _networkProfile.Configure(_adapterName);

            //
            // Disable 'OK' button
            //
            okButton.Enabled = false;

            //
            // Check whether to cycle WLAN power
            //
            if (GlobalSettings.Default.ControlWirelessLanPower)
                InitializeCycleWlanPowerThread();
            else MessageBox.Show(
                "You have disabled \"Control Wireless LAN Power\" option.\r\n\r\n" +
                "To apply the new DHCP settings, you have to manually cycle WLAN power " +
                "by turning it off and then on again."
                , "Information", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1);

            // After the power-cycle thread has started, this Close is cancelled by
            // SetIPForm_Closing, and the form closes later from the Finish state; on the message
            // path it closes at once.
            Close();
        }

        /// <summary>
        /// Shows the progress panel and subscribes before Start, so state events raised as soon as
        /// the thread runs reach the handler.
        /// </summary>
        private void InitializeCycleWlanPowerThread()
        {
            if (_cycleWlanPowerThread == null)
            {
                statusPanel.Visible = true;
                _cycleWlanPowerThread = new CycleWlanPowerThread(_adapterName);
                _cycleWlanPowerThread.StateChanged += new CycleWlanPowerStateChangedEventHandler(CycleWlanPowerThread_StateChanged);
                _cycleWlanPowerThread.Start();
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the thread, then clears the field; clearing it is what lets
        /// the next Close pass SetIPForm_Closing.
        /// </summary>
        private void DestroyCycleWlanPowerThread()
        {
            if (_cycleWlanPowerThread != null)
            {
                _cycleWlanPowerThread.Interrupt();
                _cycleWlanPowerThread.StateChanged -= new CycleWlanPowerStateChangedEventHandler(CycleWlanPowerThread_StateChanged);
                _cycleWlanPowerThread.Dispose();
                _cycleWlanPowerThread = null;
                statusPanel.Visible = false;
            }
        }

        /// <summary>
        /// Invoke runs the switch on the form's UI thread, whatever thread raised the event; if the
        /// form is already disposed, Invoke throws ObjectDisposedException, which is swallowed.
        /// </summary>
        private void CycleWlanPowerThread_StateChanged(object sender, CycleWlanPowerStateChangedEventArgs args)
        {
            try
            {
                Invoke(new ThreadStart(() =>
                {
                    // Each state checks the step just finished and marks the next one
                    // indeterminate; for example Unbinding checks "Unloading device driver" and
                    // marks "Turning on WLAN device" indeterminate.
                    switch (args.State)
                    {
                        case CycleWlanPowerState.Initial:
                            turnOffWlanCheckBox.CheckState = CheckState.Indeterminate;
                            break;
                        case CycleWlanPowerState.TurningOff:
                            turnOffWlanCheckBox.CheckState = CheckState.Checked;
                            waitUnbindDriverCheckBox.CheckState = CheckState.Indeterminate;
                            break;
                        case CycleWlanPowerState.Unbinding:
                            waitUnbindDriverCheckBox.CheckState = CheckState.Checked;
                            turnOnWlanCheckBox.CheckState = CheckState.Indeterminate;
                            break;
                        case CycleWlanPowerState.TurningOn:
                            turnOnWlanCheckBox.CheckState = CheckState.Checked;
                            waitBindDriverCheckBox.CheckState = CheckState.Indeterminate;
                            break;
                        case CycleWlanPowerState.Binding:
                            waitBindDriverCheckBox.CheckState = CheckState.Checked;
                            break;
                        case CycleWlanPowerState.Finish:
                            // Must come before Close: with the field still set, SetIPForm_Closing
                            // would cancel this close.
                            DestroyCycleWlanPowerThread();
                            Close();
                            break;
                    }
                }));
            }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Turning DHCP on disables all ten address inputs and turning it off enables them; OK is
        /// refreshed because the DHCP flag alone can make IsChanged true.
        /// </summary>
        private void enableDhcpAutoConfigurationCheckBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (enableDhcpAutoConfigurationCheckBox.Checked)
            {
                ipAddressTextBox.Enabled = false;
                ipAddressComboBox.Enabled = false;
                subnetMaskTextBox.Enabled = false;
                subnetMaskComboBox.Enabled = false;
                defaultGatewayTextBox.Enabled = false;
                defaultGatewayComboBox.Enabled = false;
                dnsServer1TextBox.Enabled = false;
                dnsServer1ComboBox.Enabled = false;
                dnsServer2TextBox.Enabled = false;
                dnsServer2ComboBox.Enabled = false;
            }
            else
            {
                ipAddressTextBox.Enabled = true;
                ipAddressComboBox.Enabled = true;
                subnetMaskTextBox.Enabled = true;
                subnetMaskComboBox.Enabled = true;
                defaultGatewayTextBox.Enabled = true;
                defaultGatewayComboBox.Enabled = true;
                dnsServer1TextBox.Enabled = true;
                dnsServer1ComboBox.Enabled = true;
                dnsServer2TextBox.Enabled = true;
                dnsServer2ComboBox.Enabled = true;
            }
            okButton.Enabled = IsChanged;
        }

        /// <summary>
        /// True when any box differs from the profile. IP, mask and gateway compare only with the
        /// first array element and are skipped when the profile array is null or empty, so typing
        /// into such a box does not enable OK by itself. DNS is compared as an ordered list.
        /// </summary>
        private bool IsChanged
        {
            get
            {
                if (_networkProfile.EnableDhcp != enableDhcpAutoConfigurationCheckBox.Checked)
                    return true;
                if ((_networkProfile.IPAddress != null) && (_networkProfile.IPAddress.Length > 0) && (ipAddressTextBox.Text != _networkProfile.IPAddress[0]))
                    return true;
                if ((_networkProfile.SubnetMask != null) && (_networkProfile.SubnetMask.Length > 0) && (subnetMaskTextBox.Text != _networkProfile.SubnetMask[0]))
                    return true;
                if ((_networkProfile.DefaultGateway != null) && (_networkProfile.DefaultGateway.Length > 0) && (defaultGatewayTextBox.Text != _networkProfile.DefaultGateway[0]))
                    return true;
                IList<String> dns = new List<String>();
                if (dnsServer1TextBox.Text.Trim().Length > 0)
                    dns.Add(dnsServer1TextBox.Text);
                if (dnsServer2TextBox.Text.Trim().Length > 0)
                    dns.Add(dnsServer2TextBox.Text);
                if (dns.Count == 0)
                {
                    if ((_networkProfile.Dns == null) || (_networkProfile.Dns.Length == 0))
                        // Check that both lists are in fact empty
                        return false;
                }
                // Reached with an empty list only when the profile has servers, and with a
                // non-empty list also when the profile has none.
                if ((_networkProfile.Dns == null) || (dns.Count != _networkProfile.Dns.Length))
                    return true;
                // Position matters, so swapping the two servers counts as a change.
                if ((dns.Count > 0) && (dns[0] != _networkProfile.Dns[0]))
                    return true;
                if ((dns.Count > 1) && (dns[1] != _networkProfile.Dns[1]))
                    return true;
                return false;
            }
        }

        private void CreateRandomIPAddress()
        {
            while (this.ipAddressComboBox.Items.Count > 5)
                this.ipAddressComboBox.Items.RemoveAt(5);

            int[] octets = new int[4];
            for (int i = 0; i < octets.Length; i++)
                octets[i] = Randomizer.Next(256);
            // Sorting lists the suggestions in ascending order.
            Array.Sort(octets);

            for (int i = 0; i < octets.Length; i++)
            {
                string router = GuessRouterAndDnsAddress(octets[i]);
                // An empty result means the IP or mask does not parse; it would be empty for every
                // octet, so the loop stops and only the fixed items remain.
                if (router.Length == 0)
                    break;
                this.ipAddressComboBox.Items.Add(router);
            }
        }

        private void UpdateSubnetMaskComboBox()
        {
            this.subnetMaskComboBox.Items.Clear();
            switch (GetAddressClass(this.ipAddressTextBox.Text))
            {
                case 0:
                    this.subnetMaskComboBox.Items.Add("255.0.0.0");
                    this.subnetMaskComboBox.Items.Add("255.255.0.0");
                    this.subnetMaskComboBox.Items.Add("255.255.255.0");
                    break;
                case 1:
                    this.subnetMaskComboBox.Items.Add("255.255.0.0");
                    this.subnetMaskComboBox.Items.Add("255.255.255.0");
                    break;
                case 2:
                    this.subnetMaskComboBox.Items.Add("255.255.255.0");
                    break;
                case -1:
                    break;
                default:
                    this.subnetMaskComboBox.Items.Add("255.255.255.255");
                    break;
            }
        }

        private void ipAddressTextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsChanged;

            GuessDefaultGatewayIfInvalid();

            string newNetwork = this.GuessRouterAndDnsAddress(0);
            if (newNetwork != _oldNetwork || newNetwork.Length == 0)
            {
                this.UpdateSubnetMaskComboBox();
                if (newNetwork.Length == 0)
                {
                    this.subnetMaskTextBox.Text = String.Empty;
                    this.defaultGatewayTextBox.Text = String.Empty;
                    this.dnsServer1TextBox.Text = String.Empty;
                    this.dnsServer2TextBox.Text = String.Empty;
                }
                this.CreateRandomIPAddress();
                this.GuessSubnetMaskIfInvalid();
                this.GuessDefaultGatewayIfInvalid();
                this.CreateServerComboBoxItems(this.defaultGatewayComboBox);
                this.CreateServerComboBoxItems(this.dnsServer1ComboBox);
                this.CreateServerComboBoxItems(this.dnsServer2ComboBox);
            }
            // Stored after the refill, so the next keystroke is compared against this network.
            _oldNetwork = newNetwork;
        }

        /// <summary>
        /// Same network test as the IP handler, but the mask list is left alone because it depends
        /// only on the IP's class, and a blank network does not clear the other boxes.
        /// </summary>
        private void subnetMaskTextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsChanged;

            string newNetwork = this.GuessRouterAndDnsAddress(0);
            if (newNetwork != _oldNetwork)
            {
                this.CreateRandomIPAddress();
                this.GuessDefaultGatewayIfInvalid();
                this.CreateServerComboBoxItems(this.defaultGatewayComboBox);
                this.CreateServerComboBoxItems(this.dnsServer1ComboBox);
                this.CreateServerComboBoxItems(this.dnsServer2ComboBox);
            }
            _oldNetwork = newNetwork;
        }

        /// <summary>
        /// The gateway and DNS boxes do not change the network address, so only the OK state is
        /// refreshed.
        /// </summary>
        private void defaultGatewayTextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsChanged;
        }

        private void dnsServer1TextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsChanged;
        }

        private void dnsServer2TextBox_TextChanged(object sender, EventArgs e)
        {
            okButton.Enabled = IsChanged;
        }

        /// <summary>
        /// A null profile means the constructor found no interface, so the form closes before any
        /// field is read.
        /// </summary>
        private void SetIPForm_Load(object sender, EventArgs e)
        {
            if (_networkProfile == null)
            {
                Close();
                return;
            }
            int cx = 13;
            try
            {
                using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"System\GWE"))
                {
                    // Any failure here, such as a missing key or value or a value that is not an
                    // int, leaves the default width of 13.
                    cx = (int)rk.GetValue("cxVScr"); //get system verticle scrollbar width
                }
            }
            catch { }
            // Each text box sits at the same location as its combo box; shortening it by cx leaves
            // the combo box's rightmost cx pixels uncovered, for example 112 - 13 = 99.
            this.ipAddressTextBox.Width = this.ipAddressComboBox.Width - cx;
            this.subnetMaskTextBox.Width = this.subnetMaskComboBox.Width - cx;
            this.defaultGatewayTextBox.Width = this.defaultGatewayComboBox.Width - cx;
            this.dnsServer1TextBox.Width = this.dnsServer1ComboBox.Width - cx;
            this.dnsServer2TextBox.Width = this.dnsServer2ComboBox.Width - cx;

            // Assigning the boxes here raises their TextChanged handlers, so guessing and
            // IsChanged run against the freshly loaded values.
            LoadNetworkProfile();
        }

        /// <summary>
        /// Assignment order matters. The IP is set while the mask is still blank, so its handler
        /// finds no network, clears the other boxes and may guess a class mask. The mask, gateway
        /// and DNS values that follow then overwrite those guesses. A profile field that is null or
        /// empty leaves whatever the handlers filled in.
        /// </summary>
        private void LoadNetworkProfile()
        {
            enableDhcpAutoConfigurationCheckBox.Checked = _networkProfile.EnableDhcp;
            if (enableDhcpAutoConfigurationCheckBox.Checked)
            {
                ipAddressTextBox.Enabled = false;
                ipAddressComboBox.Enabled = false;
                subnetMaskTextBox.Enabled = false;
                subnetMaskComboBox.Enabled = false;
                defaultGatewayTextBox.Enabled = false;
                defaultGatewayComboBox.Enabled = false;
                dnsServer1TextBox.Enabled = false;
                dnsServer1ComboBox.Enabled = false;
                dnsServer2TextBox.Enabled = false;
                dnsServer2ComboBox.Enabled = false;
            }
            if ((_networkProfile.IPAddress != null) && (_networkProfile.IPAddress.Length > 0))
                ipAddressTextBox.Text = _networkProfile.IPAddress[0];
            if ((_networkProfile.SubnetMask != null) && (_networkProfile.SubnetMask.Length > 0))
                subnetMaskTextBox.Text = _networkProfile.SubnetMask[0];
            if ((_networkProfile.DefaultGateway != null) && (_networkProfile.DefaultGateway.Length > 0))
                defaultGatewayTextBox.Text = _networkProfile.DefaultGateway[0];
            String[] dns = _networkProfile.Dns;
            if ((dns != null) && (dns.Length >= 1))
            {
                dnsServer1TextBox.Text = dns[0];
                if (dns.Length >= 2)
                    dnsServer2TextBox.Text = dns[1];
                else dnsServer2TextBox.Text = String.Empty;
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Records the network in effect before editing, so the first keystroke is compared against
        /// the current value and not a stale one.
        /// </summary>
        private void ipAddressTextBox_GotFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = true;
            _oldNetwork = GuessRouterAndDnsAddress(0);
        }

        private void GuessSubnetMaskIfInvalid()
        {
            bool isSubnetMaskEmpty = (subnetMaskTextBox.Text.Trim().Length == 0);
            long subnetMask = GetAddressAsNumber(subnetMaskTextBox.Text);
            // long.MinValue is GetAddressAsNumber's failure marker.
            if (!isSubnetMaskEmpty && subnetMask == long.MinValue) { return; }
            switch (GetAddressClass(ipAddressTextBox.Text))
            {
                case 0:
                    if (isSubnetMaskEmpty || subnetMask < ClassASubnetMaskNumber)
                        subnetMaskTextBox.Text = "255.0.0.0";
                    break;
                case 1:
                    if (isSubnetMaskEmpty || subnetMask < ClassBSubnetMaskNumber)
                        subnetMaskTextBox.Text = "255.255.0.0";
                    break;
                case 2:
                    if (isSubnetMaskEmpty || subnetMask < ClassCSubnetMaskNumber)
                        subnetMaskTextBox.Text = "255.255.255.0";
                    break;
                case -1: break;
                default:
                    if (isSubnetMaskEmpty)
                        subnetMaskTextBox.Text = "255.255.255.255";
                    break;
            }
            // Selecting the text lets the next typed character replace the guess.
            subnetMaskTextBox.SelectAll();
        }

        private void subnetMaskTextBox_GotFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = true;
            // Only a blank mask is guessed on focus, so a typed mask is never overwritten here.
            if (subnetMaskTextBox.Text.Trim().Length == 0)
            {
                GuessSubnetMaskIfInvalid();
                subnetMaskTextBox.SelectAll();
            }
        }

        /// <summary>
        /// Both IPAddress.Parse and a split into exactly four byte-sized tokens must succeed; only
        /// the first octet's value is kept for the class decision.
        /// </summary>
        private int GetAddressClass(String addressString)
        {
            try
            {
                System.Net.IPAddress.Parse(addressString);
            }
            catch (System.FormatException) { return -1; }
            String[] tokens = addressString.Split(new char[] { '.' });
            if (tokens.Length != 4) { return -1; }
            int firstOctetValue = -1;
            for (int i = 0; i < tokens.Length; i++)
            {
                int octetValue;
                try
                {
                    octetValue = Byte.Parse(tokens[i], System.Globalization.NumberStyles.Number);
                }
                catch (System.FormatException) { return -1; }
                if (i == 0) { firstOctetValue = octetValue; }
            }
            // Classful ranges by first octet: below 128 returns 0, below 192 returns 1, below 224
            // returns 2, below 248 returns 3, otherwise 4; -1 means the text did not parse as four
            // byte-sized octets.
            if (firstOctetValue < 128) { return 0; }
            else if (firstOctetValue < 192) { return 1; }
            else if (firstOctetValue < 224) { return 2; }
            else if (firstOctetValue < 248) { return 3; }
            else { return 4; }
        }

        private void defaultGatewayTextBox_GotFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = true;
            if (defaultGatewayTextBox.Text.Trim().Length == 0)
            {
                defaultGatewayTextBox.Text = GuessRouterAndDnsAddress(1);
                defaultGatewayTextBox.SelectAll();
            }
        }

        private void dnsServer1TextBox_GotFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = true;
            // Uses the same network-plus-one guess as the gateway, but only while DHCP is off; the
            // second DNS box gets no guess.
            if (enableDhcpAutoConfigurationCheckBox.Checked == false && dnsServer1TextBox.Text.Trim().Length == 0)
            {
                dnsServer1TextBox.Text = GuessRouterAndDnsAddress(1);
                dnsServer1TextBox.SelectAll();
            }
        }

        private void dnsServer2TextBox_GotFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = true;
        }

        private string GuessRouterAndDnsAddress(int serverNumber)
        {
            return this.GuessRouterAndDnsAddress(this.ipAddressTextBox.Text, serverNumber);
        }

        private string GuessRouterAndDnsAddress(string addressString, int serverNumber)
        {
            long ipAddress = GetAddressAsNumber(addressString);
            long subnetMask = GetAddressAsNumber(this.subnetMaskTextBox.Text);
            if (ipAddress == long.MinValue || subnetMask == long.MinValue)
                return string.Empty;
            // The offset is added to the whole number, so one larger than the host part carries
            // into the higher octets.
            long router = (ipAddress & subnetMask) + serverNumber;
            string[] octets = new string[4];
            octets[0] = ((router & 0xFF000000) >> 24).ToString();
            octets[1] = ((router & 0x00FF0000) >> 16).ToString();
            octets[2] = ((router & 0x0000FF00) >> 8).ToString();
            octets[3] = ((router & 0x000000FF)).ToString();
            return String.Format("{0}.{1}.{2}.{3}", octets[0], octets[1], octets[2], octets[3]);
        }

        private static long GetAddressAsNumber(string address)
        {
            try
            {
                System.Net.IPAddress.Parse(address);
            }
            catch (System.FormatException) { return long.MinValue; }
            String[] tokens = address.Split(new char[] { '.' });
            if (tokens.Length != 4) { return long.MinValue; }
            byte[] octets = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                try
                {
                    octets[i] = Byte.Parse(tokens[i], System.Globalization.NumberStyles.Number);
                }
                catch (System.FormatException) { return long.MinValue; }
            }
            return
                ((long)octets[0] << 24) |
                ((long)octets[1] << 16) |
                ((long)octets[2] << 8) |
                ((long)octets[3]);
        }

        /// <summary>
        /// A blank or unparseable gateway yields an empty network that never equals a real one, so
        /// it is also replaced with network plus one; nothing happens while the IP's own network
        /// cannot be computed.
        /// </summary>
        private void GuessDefaultGatewayIfInvalid()
        {
            string ipAddressRouter = GuessRouterAndDnsAddress(this.ipAddressTextBox.Text, 0);
            string defaultGatewayRouter = GuessRouterAndDnsAddress(this.defaultGatewayTextBox.Text, 0);
            if (ipAddressRouter.Length > 0 && ipAddressRouter != defaultGatewayRouter) // Network not equals
                this.defaultGatewayTextBox.Text = GuessRouterAndDnsAddress(1);
        }

        private void CreateServerComboBoxItems(ComboBox value)
        {
            value.Items.Clear();
            value.Items.Add(string.Empty);
            for (int i = 0; i < 5; i++)
                value.Items.Add(GuessRouterAndDnsAddress(i + 1));
        }

        /// <summary>
        /// Each address box's GotFocus turns the input panel on again.
        /// </summary>
        private void ipAddressTextBox_LostFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = false;
        }

        private void subnetMaskTextBox_LostFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = false;
        }

        private void defaultGatewayTextBox_LostFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = false;
        }

        private void dnsServer1TextBox_LostFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = false;
        }

        private void dnsServer2TextBox_LostFocus(object sender, EventArgs e)
        {
            inputPanel.Enabled = false;
        }

        private void SetIPForm_Closing(object sender, CancelEventArgs e)
        {
            // Cancels every close, including the one from OK and from the cancel button, until
            // DestroyCycleWlanPowerThread clears the field.
            e.Cancel = (_cycleWlanPowerThread != null);
        }

        private void ipAddressComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Copying the choice into the text box raises its TextChanged handler, so choosing an
            // address runs the same guessing as typing it.
            this.ipAddressTextBox.Text = this.ipAddressComboBox.SelectedItem.ToString();
        }

        private void subnetMaskComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.subnetMaskTextBox.Text = this.subnetMaskComboBox.SelectedItem.ToString();
        }

        private void defaultGatewayComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.defaultGatewayTextBox.Text = this.defaultGatewayComboBox.SelectedItem.ToString();
        }

        private void dnsServer1ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.dnsServer1TextBox.Text = this.dnsServer1ComboBox.SelectedItem.ToString();
        }

        private void dnsServer2ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.dnsServer2TextBox.Text = this.dnsServer2ComboBox.SelectedItem.ToString();
        }
    }
}
