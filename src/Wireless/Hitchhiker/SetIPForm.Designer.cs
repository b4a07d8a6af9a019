namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    partial class SetIPForm
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.ipAddressTextBox = new System.Windows.Forms.TextBox();
            this.ipAddressLabel = new System.Windows.Forms.Label();
            this.subnetMaskLabel = new System.Windows.Forms.Label();
            this.subnetMaskTextBox = new System.Windows.Forms.TextBox();
            this.defaultGatewayLabel = new System.Windows.Forms.Label();
            this.defaultGatewayTextBox = new System.Windows.Forms.TextBox();
            this.enableDhcpAutoConfigurationCheckBox = new System.Windows.Forms.CheckBox();
            this.dnsServerLabel = new System.Windows.Forms.Label();
            this.dnsServer1TextBox = new System.Windows.Forms.TextBox();
            this.dnsServer2TextBox = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
            this.statusPanel = new System.Windows.Forms.Panel();
            this.statusLabel = new System.Windows.Forms.Label();
            this.waitUnbindDriverCheckBox = new System.Windows.Forms.CheckBox();
            this.turnOffWlanCheckBox = new System.Windows.Forms.CheckBox();
            this.turnOnWlanCheckBox = new System.Windows.Forms.CheckBox();
            this.waitBindDriverCheckBox = new System.Windows.Forms.CheckBox();
            this.ipAddressComboBox = new System.Windows.Forms.ComboBox();
            this.subnetMaskComboBox = new System.Windows.Forms.ComboBox();
            this.defaultGatewayComboBox = new System.Windows.Forms.ComboBox();
            this.dnsServer1ComboBox = new System.Windows.Forms.ComboBox();
            this.dnsServer2ComboBox = new System.Windows.Forms.ComboBox();
            this.statusPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ipAddressTextBox
            // 
            this.ipAddressTextBox.Location = new System.Drawing.Point(112, 32);
            this.ipAddressTextBox.Name = "ipAddressTextBox";
            this.ipAddressTextBox.Size = new System.Drawing.Size(88, 21);
            this.ipAddressTextBox.TabIndex = 1;
            this.ipAddressTextBox.LostFocus += new System.EventHandler(this.ipAddressTextBox_LostFocus);
            this.ipAddressTextBox.GotFocus += new System.EventHandler(this.ipAddressTextBox_GotFocus);
            this.ipAddressTextBox.TextChanged += new System.EventHandler(this.ipAddressTextBox_TextChanged);
            // 
            // ipAddressLabel
            // 
            this.ipAddressLabel.Location = new System.Drawing.Point(8, 32);
            this.ipAddressLabel.Name = "ipAddressLabel";
            this.ipAddressLabel.Size = new System.Drawing.Size(104, 20);
            this.ipAddressLabel.Text = "IP Address:";
            // 
            // subnetMaskLabel
            // 
            this.subnetMaskLabel.Location = new System.Drawing.Point(8, 56);
            this.subnetMaskLabel.Name = "subnetMaskLabel";
            this.subnetMaskLabel.Size = new System.Drawing.Size(104, 20);
            this.subnetMaskLabel.Text = "Subnet Mask:";
            // 
            // subnetMaskTextBox
            // 
            this.subnetMaskTextBox.Location = new System.Drawing.Point(112, 56);
            this.subnetMaskTextBox.Name = "subnetMaskTextBox";
            this.subnetMaskTextBox.Size = new System.Drawing.Size(88, 21);
            this.subnetMaskTextBox.TabIndex = 3;
            this.subnetMaskTextBox.LostFocus += new System.EventHandler(this.subnetMaskTextBox_LostFocus);
            this.subnetMaskTextBox.GotFocus += new System.EventHandler(this.subnetMaskTextBox_GotFocus);
            this.subnetMaskTextBox.TextChanged += new System.EventHandler(this.subnetMaskTextBox_TextChanged);
            // 
            // defaultGatewayLabel
            // 
            this.defaultGatewayLabel.Location = new System.Drawing.Point(8, 80);
            this.defaultGatewayLabel.Name = "defaultGatewayLabel";
            this.defaultGatewayLabel.Size = new System.Drawing.Size(104, 20);
            this.defaultGatewayLabel.Text = "Default Gateway:";
            // 
            // defaultGatewayTextBox
            // 
            this.defaultGatewayTextBox.Location = new System.Drawing.Point(112, 80);
            this.defaultGatewayTextBox.Name = "defaultGatewayTextBox";
            this.defaultGatewayTextBox.Size = new System.Drawing.Size(88, 21);
            this.defaultGatewayTextBox.TabIndex = 5;
            this.defaultGatewayTextBox.LostFocus += new System.EventHandler(this.defaultGatewayTextBox_LostFocus);
            this.defaultGatewayTextBox.GotFocus += new System.EventHandler(this.defaultGatewayTextBox_GotFocus);
            this.defaultGatewayTextBox.TextChanged += new System.EventHandler(this.defaultGatewayTextBox_TextChanged);
            // 
            // enableDhcpAutoConfigurationCheckBox
            // 
            this.enableDhcpAutoConfigurationCheckBox.Location = new System.Drawing.Point(8, 8);
            this.enableDhcpAutoConfigurationCheckBox.Name = "enableDhcpAutoConfigurationCheckBox";
            this.enableDhcpAutoConfigurationCheckBox.Size = new System.Drawing.Size(200, 20);
            this.enableDhcpAutoConfigurationCheckBox.TabIndex = 0;
            this.enableDhcpAutoConfigurationCheckBox.Text = "&Enable DHCP auto configuration";
            this.enableDhcpAutoConfigurationCheckBox.CheckStateChanged += new System.EventHandler(this.enableDhcpAutoConfigurationCheckBox_CheckStateChanged);
            // 
            // dnsServerLabel
            // 
            this.dnsServerLabel.Location = new System.Drawing.Point(8, 104);
            this.dnsServerLabel.Name = "dnsServerLabel";
            this.dnsServerLabel.Size = new System.Drawing.Size(104, 20);
            this.dnsServerLabel.Text = "DNS Server:";
            // 
            // dnsServer1TextBox
            // 
            this.dnsServer1TextBox.Location = new System.Drawing.Point(112, 104);
            this.dnsServer1TextBox.Name = "dnsServer1TextBox";
            this.dnsServer1TextBox.Size = new System.Drawing.Size(88, 21);
            this.dnsServer1TextBox.TabIndex = 7;
            this.dnsServer1TextBox.LostFocus += new System.EventHandler(this.dnsServer1TextBox_LostFocus);
            this.dnsServer1TextBox.GotFocus += new System.EventHandler(this.dnsServer1TextBox_GotFocus);
            this.dnsServer1TextBox.TextChanged += new System.EventHandler(this.dnsServer1TextBox_TextChanged);
            // 
            // dnsServer2TextBox
            // 
            this.dnsServer2TextBox.Location = new System.Drawing.Point(112, 128);
            this.dnsServer2TextBox.Name = "dnsServer2TextBox";
            this.dnsServer2TextBox.Size = new System.Drawing.Size(88, 21);
            this.dnsServer2TextBox.TabIndex = 9;
            this.dnsServer2TextBox.LostFocus += new System.EventHandler(this.dnsServer2TextBox_LostFocus);
            this.dnsServer2TextBox.GotFocus += new System.EventHandler(this.dnsServer2TextBox_GotFocus);
            this.dnsServer2TextBox.TextChanged += new System.EventHandler(this.dnsServer2TextBox_TextChanged);
            // 
            // okButton
            // 
            this.okButton.Enabled = false;
            this.okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.okButton.Location = new System.Drawing.Point(72, 152);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(72, 20);
            this.okButton.TabIndex = 11;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.cancelButton.Location = new System.Drawing.Point(152, 152);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(72, 20);
            this.cancelButton.TabIndex = 12;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // statusPanel
            // 
            this.statusPanel.Controls.Add(this.statusLabel);
            this.statusPanel.Controls.Add(this.waitUnbindDriverCheckBox);
            this.statusPanel.Controls.Add(this.turnOffWlanCheckBox);
            this.statusPanel.Controls.Add(this.turnOnWlanCheckBox);
            this.statusPanel.Controls.Add(this.waitBindDriverCheckBox);
            this.statusPanel.Location = new System.Drawing.Point(8, 8);
            this.statusPanel.Name = "statusPanel";
            this.statusPanel.Size = new System.Drawing.Size(216, 168);
            this.statusPanel.Visible = false;
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(8, 8);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(200, 32);
            this.statusLabel.Text = "Please wait while applying new network configurations";
            // 
            // waitUnbindDriverCheckBox
            // 
            this.waitUnbindDriverCheckBox.ThreeState = true;
            this.waitUnbindDriverCheckBox.Location = new System.Drawing.Point(8, 80);
            this.waitUnbindDriverCheckBox.Name = "waitUnbindDriverCheckBox";
            this.waitUnbindDriverCheckBox.Size = new System.Drawing.Size(200, 20);
            this.waitUnbindDriverCheckBox.TabIndex = 1;
            this.waitUnbindDriverCheckBox.Text = "Unloading device driver";
            // 
            // turnOffWlanCheckBox
            // 
            this.turnOffWlanCheckBox.ThreeState = true;
            this.turnOffWlanCheckBox.Location = new System.Drawing.Point(8, 56);
            this.turnOffWlanCheckBox.Name = "turnOffWlanCheckBox";
            this.turnOffWlanCheckBox.Size = new System.Drawing.Size(200, 20);
            this.turnOffWlanCheckBox.TabIndex = 0;
            this.turnOffWlanCheckBox.Text = "Turning off WLAN device";
            // 
            // turnOnWlanCheckBox
            // 
            this.turnOnWlanCheckBox.ThreeState = true;
            this.turnOnWlanCheckBox.Location = new System.Drawing.Point(8, 104);
            this.turnOnWlanCheckBox.Name = "turnOnWlanCheckBox";
            this.turnOnWlanCheckBox.Size = new System.Drawing.Size(200, 20);
            this.turnOnWlanCheckBox.TabIndex = 2;
            this.turnOnWlanCheckBox.Text = "Turning on WLAN device";
            // 
            // waitBindDriverCheckBox
            // 
            this.waitBindDriverCheckBox.ThreeState = true;
            this.waitBindDriverCheckBox.Location = new System.Drawing.Point(8, 128);
            this.waitBindDriverCheckBox.Name = "waitBindDriverCheckBox";
            this.waitBindDriverCheckBox.Size = new System.Drawing.Size(200, 20);
            this.waitBindDriverCheckBox.TabIndex = 3;
            this.waitBindDriverCheckBox.Text = "Loading device driver";
            // 
            // ipAddressComboBox
            // 
            this.ipAddressComboBox.Items.Add("192.168.0.254");
            this.ipAddressComboBox.Items.Add("192.168.1.254");
            this.ipAddressComboBox.Items.Add("172.16.0.254");
            this.ipAddressComboBox.Items.Add("10.0.0.254");
            this.ipAddressComboBox.Items.Add("169.254.0.1");
            this.ipAddressComboBox.Location = new System.Drawing.Point(112, 32);
            this.ipAddressComboBox.Name = "ipAddressComboBox";
            this.ipAddressComboBox.Size = new System.Drawing.Size(112, 22);
            this.ipAddressComboBox.TabIndex = 2;
            this.ipAddressComboBox.SelectedIndexChanged += new System.EventHandler(this.ipAddressComboBox_SelectedIndexChanged);
            // 
            // subnetMaskComboBox
            // 
            this.subnetMaskComboBox.Location = new System.Drawing.Point(112, 56);
            this.subnetMaskComboBox.Name = "subnetMaskComboBox";
            this.subnetMaskComboBox.Size = new System.Drawing.Size(112, 22);
            this.subnetMaskComboBox.TabIndex = 4;
            this.subnetMaskComboBox.SelectedIndexChanged += new System.EventHandler(this.subnetMaskComboBox_SelectedIndexChanged);
            // 
            // defaultGatewayComboBox
            // 
            this.defaultGatewayComboBox.Location = new System.Drawing.Point(112, 80);
            this.defaultGatewayComboBox.Name = "defaultGatewayComboBox";
            this.defaultGatewayComboBox.Size = new System.Drawing.Size(112, 22);
            this.defaultGatewayComboBox.TabIndex = 6;
            this.defaultGatewayComboBox.SelectedIndexChanged += new System.EventHandler(this.defaultGatewayComboBox_SelectedIndexChanged);
            // 
            // dnsServer1ComboBox
            // 
            this.dnsServer1ComboBox.Location = new System.Drawing.Point(112, 104);
            this.dnsServer1ComboBox.Name = "dnsServer1ComboBox";
            this.dnsServer1ComboBox.Size = new System.Drawing.Size(112, 22);
            this.dnsServer1ComboBox.TabIndex = 8;
            this.dnsServer1ComboBox.SelectedIndexChanged += new System.EventHandler(this.dnsServer1ComboBox_SelectedIndexChanged);
            // 
            // dnsServer2ComboBox
            // 
            this.dnsServer2ComboBox.Location = new System.Drawing.Point(112, 128);
            this.dnsServer2ComboBox.Name = "dnsServer2ComboBox";
            this.dnsServer2ComboBox.Size = new System.Drawing.Size(112, 22);
            this.dnsServer2ComboBox.TabIndex = 10;
            this.dnsServer2ComboBox.SelectedIndexChanged += new System.EventHandler(this.dnsServer2ComboBox_SelectedIndexChanged);
            // 
            // SetIPForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(232, 184);
            this.ControlBox = false;
            this.Controls.Add(this.statusPanel);
            this.Controls.Add(this.enableDhcpAutoConfigurationCheckBox);
            this.Controls.Add(this.ipAddressLabel);
            this.Controls.Add(this.ipAddressTextBox);
            this.Controls.Add(this.subnetMaskLabel);
            this.Controls.Add(this.subnetMaskTextBox);
            this.Controls.Add(this.defaultGatewayLabel);
            this.Controls.Add(this.defaultGatewayTextBox);
            this.Controls.Add(this.dnsServerLabel);
            this.Controls.Add(this.dnsServer1TextBox);
            this.Controls.Add(this.dnsServer2TextBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.ipAddressComboBox);
            this.Controls.Add(this.subnetMaskComboBox);
            this.Controls.Add(this.defaultGatewayComboBox);
            this.Controls.Add(this.dnsServer1ComboBox);
            this.Controls.Add(this.dnsServer2ComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "SetIPForm";
            this.Text = "Set IP Address";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.SetIPForm_Closing);
            this.Load += new System.EventHandler(this.SetIPForm_Load);
            this.statusPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.TextBox ipAddressTextBox;
        private System.Windows.Forms.Label ipAddressLabel;
        private System.Windows.Forms.Label subnetMaskLabel;
        private System.Windows.Forms.TextBox subnetMaskTextBox;
        private System.Windows.Forms.Label defaultGatewayLabel;
        private System.Windows.Forms.TextBox defaultGatewayTextBox;
        private System.Windows.Forms.CheckBox enableDhcpAutoConfigurationCheckBox;
        private System.Windows.Forms.TextBox dnsServer1TextBox;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private System.Windows.Forms.Panel statusPanel;
        private System.Windows.Forms.CheckBox turnOffWlanCheckBox;
        private System.Windows.Forms.CheckBox waitUnbindDriverCheckBox;
        private System.Windows.Forms.CheckBox turnOnWlanCheckBox;
        private System.Windows.Forms.CheckBox waitBindDriverCheckBox;
        private System.Windows.Forms.Label dnsServerLabel;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ComboBox ipAddressComboBox;
        private System.Windows.Forms.ComboBox subnetMaskComboBox;
        private System.Windows.Forms.ComboBox defaultGatewayComboBox;
        private System.Windows.Forms.ComboBox dnsServer1ComboBox;
        private System.Windows.Forms.ComboBox dnsServer2ComboBox;
        private System.Windows.Forms.TextBox dnsServer2TextBox;
    }
}
