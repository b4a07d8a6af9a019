/*
 * Collects a program name and its arguments once the user has reached a network, then starts that
 * program through the library's Process class. Setting Agent only changes the caption. The text
 * boxes are never cleared, so the last entry is offered again. Start hides the view when the
 * program starts and keeps it open when it fails, so the entry can be corrected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Diagnostics;

namespace Quanonor.PocketPC.Wireless.Hitchhiker.Notifications
{
    /// <summary>
    /// Asks for an application and its arguments and starts it over the agent's connection. The
    /// text boxes keep what was typed for the next time the view is shown.
    /// </summary>
    public class LaunchApplicationNotificationView : Form, ILaunchApplicationNotificationView
    {
        private WlanAgent _agent;

        private Label captionLabel;
        private TextBox fileNameTextBox;
        private TextBox argumentsTextBox;
        private Button startButton;
        private Button hideButton;

        public LaunchApplicationNotificationView()
        {
            InitializeComponent();
        }

        public WlanAgent Agent
        {
            get { return _agent; }
            set
            {
                _agent = value;
                // The value must not be null. Only its SSID is used here.
                captionLabel.Text = string.Format("Connected to {0}. Application and arguments to start:", _agent.Config.Ssid);
            }
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            Process process = new Process();
            process.StartInfo = new ProcessStartInfo(fileNameTextBox.Text, argumentsTextBox.Text);
            try
            {
                process.Start();
            }
            catch (Win32Exception ex)
            {
                MessageBox.Show(ex.Message, Text);
                return;
            }
            Hide();
        }

        private void hideButton_Click(object sender, EventArgs e)
        {
            Hide();
        }

        private void InitializeComponent()
        {
            this.captionLabel = new Label();
            this.fileNameTextBox = new TextBox();
            this.argumentsTextBox = new TextBox();
            this.startButton = new Button();
            this.hideButton = new Button();
            this.SuspendLayout();
            this.captionLabel.Bounds = new Rectangle(8, 8, 194, 32);
            this.fileNameTextBox.Bounds = new Rectangle(8, 44, 194, 20);
            this.argumentsTextBox.Bounds = new Rectangle(8, 68, 194, 20);
            this.startButton.Bounds = new Rectangle(8, 96, 96, 22);
            this.startButton.Text = "&Start";
            this.startButton.Click += new EventHandler(this.startButton_Click);
            this.hideButton.Bounds = new Rectangle(112, 96, 90, 22);
            this.hideButton.Text = "&Hide";
            this.hideButton.Click += new EventHandler(this.hideButton_Click);
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new Size(210, 126);
            this.Controls.AddRange(new Control[] { captionLabel, fileNameTextBox, argumentsTextBox, startButton, hideButton });
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Launch";
            this.ResumeLayout(false);
        }
    }
}
