using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.Hitchhiker

{
	partial class WarningForm
	{
		private System.ComponentModel.IContainer components;

		private CheckBox doNotShowCheckBox;
		private Label warningLabel;
		private System.Windows.Forms.MainMenu mainMenu;
        private Button hideButton;

        protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
				components.Dispose();
			
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.warningLabel = new Label();
            this.hideButton = new Button();
			this.doNotShowCheckBox = new CheckBox();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.SuspendLayout();
			// 
			// warningLabel
			// 
			this.warningLabel.ForeColor = System.Drawing.Color.Red;
			this.warningLabel.Location = new System.Drawing.Point(8, 8);
			this.warningLabel.Name = "warningLabel";
			this.warningLabel.Size = new System.Drawing.Size( 192, 64 );
			this.warningLabel.Text =
				"Public networks are not secure by any means. You are strongly " +
				"advised not to disclose any sensitive data while connected.";
			// 
			// hideButton
			// 
			this.hideButton.Location = new System.Drawing.Point(104, 96);
			this.hideButton.Name = "hideButton";
			this.hideButton.Size = new System.Drawing.Size(96, 20);
			this.hideButton.TabIndex = 1;
			this.hideButton.Text = "&I understand";
			this.hideButton.Click += new System.EventHandler(this.hideButton_Click);
			// 
			// doNotShowCheckBox
			// 
			this.doNotShowCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular);
			this.doNotShowCheckBox.Location = new System.Drawing.Point(8, 68);
			this.doNotShowCheckBox.Name = "doNotShowCheckBox";
			this.doNotShowCheckBox.Size = new System.Drawing.Size(192, 20);
			this.doNotShowCheckBox.TabIndex = 0;
			this.doNotShowCheckBox.Text = "Do not show this warning again";
			this.doNotShowCheckBox.CheckStateChanged += new System.EventHandler(this.doNotShowCheckBox_CheckStateChanged);
			// 
			// WarningForm
			//
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(210, 124);
			this.ControlBox = false;
			this.Controls.Add(this.doNotShowCheckBox);
			this.Controls.Add(this.hideButton);
			this.Controls.Add(this.warningLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Menu = this.mainMenu;
			this.MinimizeBox = false;
			this.Name = "WarningForm";
			this.Text = "Warning";
			this.ResumeLayout(false);

		}
	}
}
