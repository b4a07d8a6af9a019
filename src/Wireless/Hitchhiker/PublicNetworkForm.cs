/*
 * A borderless dialog that edits two settings: whether only listed networks may be joined, and the
 * list itself. Load copies both settings from GlobalSettings.Default into the controls and keeps
 * them in fields. OK writes the controls back to the settings and closes, while Cancel just
 * closes. Closing then checks the stored settings. If the restriction is on with an empty list,
 * the user must confirm, and No restores the opened-with values and keeps the form open.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;


namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public partial class PublicNetworkForm : Form
	{
		// The stored settings the form opened with, put back when a close is not confirmed.
		private bool _allowTrustedNetworksOnly;
		private string[] _trustedNetworks;

		public PublicNetworkForm()
		{
			InitializeComponent();

			int screenHeight = OrientationAware.GetScreenHeight();
			int screenWidth = OrientationAware.GetScreenWidth();
			int factor = OrientationAware.GetFactor();

			// Positions are worked out in unscaled units, multiplied by factor and clamped at 0.
			// For a 216×176 form with factor 1 in portrait, Left = (240 - 216) / 2 = 12 and Top =
			// (188 - 176) / 2 + 26 = 32. In landscape, Top = (108 - 176) / 2 + 26 = -8, so it is
			// clamped to 0.
			if ((screenHeight > screenWidth) )
			{
				this.Left = Math.Max( 0, ((240-(this.Width/factor))/2)*factor );
				this.Top  = Math.Max( 0, ((188-(this.Height/factor))/2 + 26)*factor );
			}
			else if ((screenHeight < screenWidth) )
			{
				this.Left = Math.Max( 0, ((320-(this.Width/factor))/2)*factor );
				this.Top  = Math.Max( 0, ((108-(this.Height/factor))/2 + 26)*factor );
			}
			else
			{
				this.Left = Math.Max( 0, ((240-(this.Width/factor))/2)*factor );
				this.Top  = Math.Max( 0, ((108-(this.Height/factor))/2 + 26)*factor );
			}

			// Swaps the named font family set in InitializeComponent for the generic sans-serif
			// family, keeping each control's designed size and style.
			this.enableAllowedNetworksCheckBox.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, this.enableAllowedNetworksCheckBox.Font.Size, this.enableAllowedNetworksCheckBox.Font.Style);
			this.cancelButton.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, this.cancelButton.Font.Size, this.cancelButton.Font.Style);
			this.okButton.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, this.okButton.Font.Size, this.okButton.Font.Style);
			this.instructionLabel.Font = new System.Drawing.Font(FontFamily.GenericSansSerif, this.instructionLabel.Font.Size, this.instructionLabel.Font.Style);

		}

		/// <summary>
		/// Two nested rectangles one pixel apart draw a two-pixel frame just inside the edge of the
		/// borderless form.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint( e );

			using( Pen pen = new Pen( this.ForeColor ) )
			{
				e.Graphics.DrawRectangle( pen, new Rectangle( 1, 1, this.Width-3, this.Height-3 ) );
				e.Graphics.DrawRectangle( pen, new Rectangle( 2, 2, this.Width-5, this.Height-5 ) );
			}
		}

		private void PublicNetworkForm_Load(object sender, EventArgs e)
		{
			this.enableAllowedNetworksCheckBox.Checked = GlobalSettings.Default.AllowTrustedNetworksOnly;
			// Setting the box to its current value raises no change, so the text box is set here too.
			this.allowedNetworksTextBox.Enabled = this.enableAllowedNetworksCheckBox.Checked;
			string[] trustedNetworks = GlobalSettings.Default.TrustedNetworks;
			_allowTrustedNetworksOnly = GlobalSettings.Default.AllowTrustedNetworksOnly;
			_trustedNetworks = trustedNetworks;

			System.Text.StringBuilder trustedNetworksBuilder = new System.Text.StringBuilder();
			// Sorting works in place on the array also held in _trustedNetworks. Each name is
			// followed by "\r\n", so the text ends with a line break.
			Array.Sort( trustedNetworks );
			
			foreach (string network in trustedNetworks)
			{
				trustedNetworksBuilder.Append( network );
				trustedNetworksBuilder.Append( "\r\n" );
			}

			allowedNetworksTextBox.Text = trustedNetworksBuilder.ToString();
		}

		private void okButton_Click(object sender, EventArgs e)
		{
			// Written before Close so the Closing check sees the new values; answering No there puts
			// back the values the form opened with. Cancel closes without saving, but Closing still
			// checks the stored settings.
			GlobalSettings.Default.AllowTrustedNetworksOnly = this.enableAllowedNetworksCheckBox.Checked;
			// Splitting on both characters leaves an empty entry for every "\r\n" pair and at the
			// end. "a\r\nb\r\n" gives "a", "", "b", "", "", and the loop below removes every empty
			// entry to leave "a" and "b". Duplicates and surrounding spaces are kept.
			string[] trustedNetworks = this.allowedNetworksTextBox.Text.Split( new char[]{'\r', '\n'} );
			System.Collections.Generic.List<string> networksToTrust = new System.Collections.Generic.List<string>( trustedNetworks );

			while ( networksToTrust.Contains( string.Empty ) )
				networksToTrust.Remove( string.Empty );
			
			GlobalSettings.Default.TrustedNetworks = networksToTrust.ToArray();
			this.Close();
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void enableAllowedNetworksCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
			this.allowedNetworksTextBox.Enabled = this.enableAllowedNetworksCheckBox.Checked;
		}

		/// <summary>
		/// The soft input panel is on only while the text box has focus. LostFocus turns it off
		/// again.
		/// </summary>
		private void allowedNetworksTextBox_GotFocus(object sender, EventArgs e)
		{
			this.inputPanel.Enabled = true;
		}

		private void allowedNetworksTextBox_LostFocus(object sender, EventArgs e)
		{
			this.inputPanel.Enabled = false;
		}

		/// <summary>
		/// Answering No cancels the close, keeps the form open and puts back the stored settings it
		/// opened with. Yes, or a non-empty list, lets it close.
		/// </summary>
		private void PublicNetworkForm_Closing(object sender, CancelEventArgs e)
		{
			if (GlobalSettings.Default.AllowTrustedNetworksOnly &&
				GlobalSettings.Default.TrustedNetworks.Length == 0 )
			{
				if ( DialogResult.No == MessageBox.Show(
					"You have enabled the allowed list but the list was empty. " +
					"You will not able to connect to any networks.\r\n\r\n"+
					"Are you sure?", "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 ) )
				{
					GlobalSettings.Default.AllowTrustedNetworksOnly = _allowTrustedNetworksOnly;
					GlobalSettings.Default.TrustedNetworks = _trustedNetworks;
					// Cancelling keeps the form open, so the user can fix the list and press OK
					// again.
					e.Cancel = true;
					return;
				}
			}
		}
	}
}
