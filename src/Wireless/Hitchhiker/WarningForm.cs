/*
 * A borderless warning dialog placed by screen orientation. Toggling its check box stores the
 * opposite value in GlobalSettings.Default.ShowWarningDialogBox immediately, and the button only
 * closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public partial class WarningForm : Form
	{
		public WarningForm()
		{
			InitializeComponent();

			int screenHeight = OrientationAware.GetScreenHeight();
			int screenWidth = OrientationAware.GetScreenWidth();
			int factor = OrientationAware.GetFactor();

			// Uses integer division, then multiplies by factor and clamps at 0. For the 210×124
			// form with factor 1, portrait gives Left 15 and Top 98, and landscape gives Left 55
			// and Top 58.
			if ((screenHeight > screenWidth) )
			{
				this.Left = Math.Max( 0, (240 - (this.Width / factor)) / 2 * factor );
				this.Top = Math.Max( 0, (320 - (this.Height / factor)) / 2 * factor );
			}
			else if ((screenHeight < screenWidth) )
			{
				this.Left = Math.Max( 0, (320 - (this.Width / factor)) / 2 * factor );
				this.Top = Math.Max( 0, (240 - (this.Height / factor)) / 2 * factor );
			}
			else
			{
				this.Left = Math.Max( 0, (240 - (this.Width / factor)) / 2 * factor );
				this.Top = Math.Max( 0, (240 - (this.Height / factor)) / 2 * factor );
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint( e );

			using( Pen pen = new Pen( this.ForeColor ) )
			{
				e.Graphics.DrawRectangle( pen, new Rectangle( 1, 1, this.Width-3, this.Height-3  ) );
				e.Graphics.DrawRectangle( pen, new Rectangle( 2, 2, this.Width-5, this.Height-5 ) );
			}
		}


		private void hideButton_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		private void doNotShowCheckBox_CheckStateChanged(object sender, EventArgs e)
		{
			// Saved on every toggle, not on close. A checked box stores false.
			GlobalSettings.Default.ShowWarningDialogBox = !doNotShowCheckBox.Checked;
		}
	}
}
