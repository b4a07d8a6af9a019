/*
 * Borderless dialog that keeps trying to create the default WzcService until it succeeds or the
 * user cancels. While the dialog is visible, a 250 ms timer retries the creation. An
 * InvalidOperationException means the dialog keeps waiting. Success stores the service, sets
 * DialogResult.OK and closes, after which callers read WzcService. Cancel closes with
 * DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Quanonor.PocketPC.Wireless.Wzc;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public class RetryWlanForm : Form
	{
		private WzcService            _wzcService;
		private System.ComponentModel.IContainer components;
		private Button cancelButton;
		private Label captionLabel;
		private Label label;
		private Timer retryTimer;

		public RetryWlanForm()
		{
			InitializeComponent();

			int    height  = OrientationAware.GetScreenHeight();
			int    width   = OrientationAware.GetScreenWidth();
			int    factor  = OrientationAware.GetFactor();

			// Centers the dialog on a 240×320, 320×240 or 240×240 logical screen, scaled by
			// factor. For example, with factor 2 and Width 400: (240 − 200) / 2 × 2 = 40. Math.Max
			// clamps a dialog larger than the screen to 0.
			if( height > width )
			{
				Left    =  System.Math.Max( 0, ( ( ( 240 - Width  / factor ) / 2 ) * factor ) );
				Top     =  System.Math.Max( 0, ( ( ( 320 - Height / factor ) / 2 ) * factor ) );
			}
			else if( height < width )
			{
				Left    =  System.Math.Max( 0, ( ( ( 320 - Width  / factor ) / 2 ) * factor ) );
				Top     =  System.Math.Max( 0, ( ( ( 240 - Height / factor ) / 2 ) * factor ) );
			}
			else
			{
				Left    =  System.Math.Max( 0, ( ( ( 240 - Width  / factor ) / 2 ) * factor ) );
				Top     =  System.Math.Max( 0, ( ( ( 240 - Height / factor ) / 2 ) * factor ) );
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint( e );

			using( Pen pen = new Pen( this.ForeColor ) )
			{
				// Two nested one-pixel rectangles stand in for the frame that FormBorderStyle.None
				// removes.
				e.Graphics.DrawRectangle( pen, new Rectangle( 1, 1, this.Width - 3, this.Height - 3 ) );
				e.Graphics.DrawRectangle( pen, new Rectangle( 2, 2, this.Width - 5, this.Height - 5 ) );
			}
		}

		/// <summary>
		/// Polls only while shown: closing the dialog hides it and stops the timer, showing it again
		/// starts it.
		/// </summary>
		protected override void OnVisibleChanged( EventArgs e )
		{
			base.OnVisibleChanged( e );

			retryTimer.Enabled = this.Visible;
		}

		private void cancelButton_Click( object sender, EventArgs e )
		{
			this.DialogResult   = DialogResult.Cancel;
			Close();
		}

		public WzcService WzcService
		{
			get
			{
				return( _wzcService );
			}
		}

		private void retryTimer_Tick( object sender, EventArgs e )
		{
			try
			{
				// Each tick retries the creation, and the exception returns early to wait for the
				// next tick.
				_wzcService = WzcService.CreateDefaultWzcService();
			}
			catch( System.InvalidOperationException )
			{
				return;
			}

			this.DialogResult = DialogResult.OK;
			Close();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.captionLabel            =  new System.Windows.Forms.Label();
			this.cancelButton            =  new System.Windows.Forms.Button();
			this.label                   =  new System.Windows.Forms.Label();
			this.retryTimer              =  new System.Windows.Forms.Timer();
			this.SuspendLayout();
//
// captionLabel
//
			this.captionLabel.Location       =  new System.Drawing.Point( 8, 8 );
			this.captionLabel.Name           =  "captionLabel";
			this.captionLabel.Size           =  new System.Drawing.Size( 184, 20 );
			this.captionLabel.Text           =  "No WLAN device was found";
//
// cancelButton
//
			this.cancelButton.Anchor         =  ( (System.Windows.Forms.AnchorStyles) ( System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right ) );
			this.cancelButton.Location       =  new System.Drawing.Point( 120, 75 );
			this.cancelButton.Name           =  "cancelButton";
			this.cancelButton.Size           =  new System.Drawing.Size( 72, 20 );
			this.cancelButton.TabIndex       =  1;
			this.cancelButton.Text           =  "Cancel";
			this.cancelButton.Click          += new System.EventHandler( this.cancelButton_Click );
//
// label
//
			this.label.Anchor                =  ( (System.Windows.Forms.AnchorStyles) ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) );
			this.label.Location              =  new System.Drawing.Point( 8, 28 );
			this.label.Name                  =  "label";
			this.label.Size                  =  new System.Drawing.Size( 184, 33 );
			this.label.Text                  =  "Please turn on Wireless LAN now or click Cancel to quit";
//
// retryTimer
//
			this.retryTimer.Enabled          =  true;
			this.retryTimer.Interval         =  250;
			this.retryTimer.Tick             += new System.EventHandler( this.retryTimer_Tick );
//
// RetryWlanForm
//
			this.AutoScaleDimensions         =  new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode               =  System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll                  =  true;
			this.ClientSize                  =  new System.Drawing.Size( 200, 104 );
			this.Controls.Add( this.label );
			this.Controls.Add( this.cancelButton );
			this.Controls.Add( this.captionLabel );
			this.FormBorderStyle             =  System.Windows.Forms.FormBorderStyle.None;
			this.StartPosition               =  System.Windows.Forms.FormStartPosition.Manual;
			this.MinimizeBox                 =  false;
			this.Name                        =  "RetryWlanForm";
			this.Text                        =  "Hitchhiker";
			this.ResumeLayout( false );

		}

		#endregion
	}
}
