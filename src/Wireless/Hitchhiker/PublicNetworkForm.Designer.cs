using System.Windows.Forms;
using System.ComponentModel;
using System;
using Microsoft.WindowsCE.Forms;

namespace Quanonor.PocketPC.Wireless.Hitchhiker

{
	partial class PublicNetworkForm
	{
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.CheckBox enableAllowedNetworksCheckBox;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.MainMenu mainMenu;
		private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
		private System.Windows.Forms.TextBox allowedNetworksTextBox;

		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
				components.Dispose();

			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.enableAllowedNetworksCheckBox = new System.Windows.Forms.CheckBox();
			this.allowedNetworksTextBox = new System.Windows.Forms.TextBox();
			this.cancelButton = new System.Windows.Forms.Button();
			this.okButton = new System.Windows.Forms.Button();
			this.instructionLabel = new System.Windows.Forms.Label();
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
			this.SuspendLayout();
			// 
			// enableAllowedNetworksCheckBox
			// 
			this.enableAllowedNetworksCheckBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.enableAllowedNetworksCheckBox.Location = new System.Drawing.Point(8, 8);
			this.enableAllowedNetworksCheckBox.Name = "enableAllowedNetworksCheckBox";
			this.enableAllowedNetworksCheckBox.Size = new System.Drawing.Size(200, 20);
			this.enableAllowedNetworksCheckBox.TabIndex = 0;
			this.enableAllowedNetworksCheckBox.Text = "Only connect to following networks:";
			this.enableAllowedNetworksCheckBox.CheckStateChanged += new System.EventHandler(this.enableAllowedNetworksCheckBox_CheckStateChanged);
			// 
			// allowedNetworksTextBox
			// 
			this.allowedNetworksTextBox.Location = new System.Drawing.Point(8, 48);
			this.allowedNetworksTextBox.Multiline = true;
			this.allowedNetworksTextBox.Name = "allowedNetworksTextBox";
			this.allowedNetworksTextBox.Size = new System.Drawing.Size(200, 88);
			this.allowedNetworksTextBox.TabIndex = 1;
			this.allowedNetworksTextBox.WordWrap = false;
			this.allowedNetworksTextBox.LostFocus += new System.EventHandler(this.allowedNetworksTextBox_LostFocus);
			this.allowedNetworksTextBox.GotFocus += new System.EventHandler(this.allowedNetworksTextBox_GotFocus);
			// 
			// cancelButton
			// 
			this.cancelButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.cancelButton.Location = new System.Drawing.Point(136, 144);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 20);
			this.cancelButton.TabIndex = 3;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// okButton
			// 
			this.okButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
			this.okButton.Location = new System.Drawing.Point(56, 144);
			this.okButton.Name = "okButton";
			this.okButton.Size = new System.Drawing.Size(72, 20);
			this.okButton.TabIndex = 2;
			this.okButton.Text = "OK";
			this.okButton.Click += new System.EventHandler(this.okButton_Click);
			// 
			// instructionLabel
			// 
			this.instructionLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular);
			this.instructionLabel.Location = new System.Drawing.Point(20, 28);
			this.instructionLabel.Name = "instructionLabel";
			this.instructionLabel.Size = new System.Drawing.Size(188, 20);
			this.instructionLabel.Text = "(One network per line, case sensitive)";
			// 
			// PublicNetworkForm
			//
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(216, 176);
			this.ControlBox = false;
			this.Controls.Add(this.instructionLabel);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.allowedNetworksTextBox);
			this.Controls.Add(this.enableAllowedNetworksCheckBox);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Menu = this.mainMenu;
			this.Name = "PublicNetworkForm";
			this.Text = "Allowed Public Networks";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PublicNetworkForm_Closing);
			this.Load += new System.EventHandler(this.PublicNetworkForm_Load);
			this.ResumeLayout(false);
		}
	}
}
