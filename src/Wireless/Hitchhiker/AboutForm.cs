/*
 * Draws an About screen by hand in OnPaint rather than with controls. Each paint builds a UIHelper
 * over the supplied Graphics and the form's width, then draws, in order, centered header lines
 * with the assembly version, a ruler and a long wrapped message. InitializeComponent only sets the
 * size, title and DPI scaling.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public class AboutForm : Form
	{
		private System.ComponentModel.IContainer components = null;

		public AboutForm()
		{
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Base painting runs first, so the custom text lands on top of it.
			base.OnPaint(e);

			UIHelper uiHelper;
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
			
			// A new helper is created on every paint with the form's current Width, so nothing
			// from earlier paints is reused.
			uiHelper = new UIHelper(e.Graphics, Width);

			uiHelper.DrawStringCentered(string.Format("Hitchhiker {0}.{1}.{2} is proudly developed by",
				version.Major, version.Minor, version.Revision), UIHelper.NormalFont);
			uiHelper.DrawStringCentered("Quanonor Consultant Group", UIHelper.LargeBoldFont);
			uiHelper.DrawStringCentered("a group of programming enthusiasts from Hong Kong", UIHelper.NormalFont);

			uiHelper.DrawRuler();

			uiHelper.DrawString(
				"Quanonor is a small group of developers with passion. We love to develop application to " +
				"sharpen our coding skills and bring contribution to the community. Our financial and hardware " +
				"support come from our real world job and donations. If you like our software, please do send your cheers and " +
				"wishes and recommend our software to your friends. Once we accepted your suggestions, we will try our " + 
				"best to schedule your ideas into next release.\r\n\r\n" +
				"If you think realizing wishes is wonderful, please consider helping our developers to " +
				"fulfill their dreams: Devlan (Senior Developer), would like to get hired in reputable software " +
				"firm in the States or Japan. If you think you can help our developers, please send an e-mail to donate@studio.example.\r\n\r\n" +
				"Thanks again for your support. We hope you enjoy our product.",
				UIHelper.NormalFont);
			// This changes only the helper's OffsetY, and the helper is dropped when OnPaint
			// returns.
			uiHelper.OffsetY += 100;
		}

		protected override void Dispose( bool disposing )
		{
			// The components field stays null unless something assigns it, so this check guards
			// the Dispose call.
			if( disposing && components != null)
			{
				components.Dispose();
			}
			
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// AboutForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 294);
			this.MinimizeBox = false;
			this.Name = "AboutForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "About";
			this.ResumeLayout(false);

		}
	}
}
