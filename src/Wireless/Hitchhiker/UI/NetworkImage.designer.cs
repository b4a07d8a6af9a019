using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.Hitchhiker.UI
{
	partial class NetworkImage
	{
		private IContainer components;

		private ImageList imageList;
		
		#region Overrides

		protected override void Dispose( bool disposing )
		{
			if ( disposing && (components != null) )
				components.Dispose();

			if ( disposing && (_backBuffer != null) )
			{
				_backBuffer.Dispose();
				_backBuffer = null;
			}

			base.Dispose( disposing );
		}
		
		#endregion

		private void InitializeComponent()
		{ 
			ComponentResourceManager resources = 
				new ComponentResourceManager( typeof( NetworkImage ) );
			
			this.imageList = new ImageList();
			this.SuspendLayout();
            // 
            // imageList
            // 
            this.imageList.ImageSize = new System.Drawing.Size( 48, 48 );
			this.imageList.Images.Clear();
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource1") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource2") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource3") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource4") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource5") ));
			this.imageList.Images.Add((System.Drawing.Image)(
				resources.GetObject("resource6") ));
			// 
			// NetworkImage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Name = "NetworkImage";
			this.Size = new System.Drawing.Size( 48, 48 );
			this.ResumeLayout(false);
        }
	}
}
