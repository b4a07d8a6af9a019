/*
 * Shows one WLAN agent's connection in a small fixed-layout form and passes the user on to a
 * second view for launching an application. Setting Agent copies the agent's SSID, state, address
 * and signal into the controls once, so later changes to the agent only appear when Agent is set
 * again. Launch gives the same agent to LaunchApplicationView, shows that view and hides this
 * form. Hide never closes the form, so it can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Quanonor.PocketPC.Wireless.Hitchhiker.UI;

namespace Quanonor.PocketPC.Wireless.Hitchhiker.Notifications
{
    /// <summary>
    /// The connected box: the agent's SSID, state and address, its state as a NetworkImage and its
    /// signal as a MeterImage. Launch hands on to the LaunchApplicationView.
    /// </summary>
    public class ConnectedNotificationView : Form, IConnectedNotificationView
    {
        private WlanAgent _agent;
        private ILaunchApplicationNotificationView _launchApplicationView;

        private NetworkImage networkImage;
        private MeterImage meterImage;
        private Label ssidLabel;
        private Label stateLabel;
        private Label addressLabel;
        private Button launchButton;
        private Button hideButton;

        public ConnectedNotificationView()
        {
            InitializeComponent();
        }

        public WlanAgent Agent
        {
            get { return _agent; }
            // The value must not be null, because every control is filled from it straight away.
            // Only SuccessfulRedirectedConnection is drawn as a redirected connection. Every other
            // state, failed ones included, is drawn as direct, and IsFailed marks the failure
            // separately.
            set
            {
                _agent = value;

                ssidLabel.Text = _agent.Config.Ssid;
                stateLabel.Text = _agent.State.ToString();
                addressLabel.Text = _agent.IPAddress;
                meterImage.Rssi = _agent.Config.Rssi;
                networkImage.State = (_agent.State == AgentState.SuccessfulRedirectedConnection) ?
                    NetworkState.RedirectedConnection : NetworkState.DirectConnection;
                networkImage.IsManaged = _agent.IsWzcManaged;
                networkImage.IsFailed = _agent.IsFailed;
            }
        }

        public ILaunchApplicationNotificationView LaunchApplicationView
        {
            get { return _launchApplicationView; }
            set { _launchApplicationView = value; }
        }

        private void launchButton_Click(object sender, EventArgs e)
        {
            // LaunchApplicationView must be set before Launch is clicked. The agent is passed
            // before Show so that the caption already names the right network when the view
            // appears.
            LaunchApplicationView.Agent = Agent;
            LaunchApplicationView.Show();
            Hide();
        }

        private void hideButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void InitializeComponent()
        {
            this.networkImage = new NetworkImage();
            this.meterImage = new MeterImage();
            this.ssidLabel = new Label();
            this.stateLabel = new Label();
            this.addressLabel = new Label();
            this.launchButton = new Button();
            this.hideButton = new Button();
            this.SuspendLayout();
            this.networkImage.Location = new Point(8, 8);
            this.meterImage.Location = new Point(170, 8);
            this.ssidLabel.Font = new Font(FontFamily.GenericSansSerif, 9F, FontStyle.Bold);
            this.ssidLabel.Bounds = new Rectangle(64, 8, 104, 20);
            this.addressLabel.Bounds = new Rectangle(64, 30, 104, 18);
            this.stateLabel.Bounds = new Rectangle(8, 60, 194, 18);
            this.launchButton.Bounds = new Rectangle(8, 82, 96, 22);
            this.launchButton.Text = "&Launch...";
            this.launchButton.Click += new EventHandler(this.launchButton_Click);
            this.hideButton.Bounds = new Rectangle(112, 82, 90, 22);
            this.hideButton.Text = "&Hide";
            this.hideButton.Click += new EventHandler(this.hideButton_Click);
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(210, 112);
            this.Controls.AddRange(new Control[] { networkImage, meterImage, ssidLabel, stateLabel, addressLabel, launchButton, hideButton });
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Connected";
            this.ResumeLayout(false);
        }
    }
}
