/*
 * Draws a signal-strength meter for an Rssi value. The empty meter image is stretched over the
 * whole control, and the left part of the full meter image is laid over it, wider for stronger
 * signals. Background and foreground are both painted into a cached bitmap, which is then copied
 * to the screen in one call. Cyan pixels in the meter images are drawn transparent. Setting Rssi
 * triggers a repaint.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.Hitchhiker.UI
{
    public class MeterImage : System.Windows.Forms.UserControl
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ImageList imageList;
    
    public MeterImage()
    {
      // This call is required by the Windows Form Designer.
      InitializeComponent();

      _imageAttributes = new ImageAttributes();
      _imageAttributes.SetColorKey(Color.Cyan, Color.Cyan);
    }

    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( MeterImage ) );
        this.imageList = new System.Windows.Forms.ImageList();
        this.SuspendLayout();
        // 
        // imageList
        // 
        this.imageList.ImageSize = new System.Drawing.Size( 32, 32 );
        this.imageList.Images.Clear();
        this.imageList.Images.Add( (( System.Drawing.Image )( resources.GetObject( "resource" ) )) );
        this.imageList.Images.Add( (( System.Drawing.Image )( resources.GetObject( "resource1" ) )) );
        // 
        // MeterImage
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.BackColor = System.Drawing.SystemColors.Window;
        this.Name = "MeterImage";
        this.Size = new System.Drawing.Size( 32, 32 );
        this.ResumeLayout( false );

    }
    #endregion
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
        // The cached bitmap belongs to this control and is released with it.
        if (_backBuffer != null)
        {
          _backBuffer.Dispose();
        }
      }
      base.Dispose( disposing );
    }

        #region Rssi Property
        private int _rssi = 0;
        public int Rssi
        {
            get { return _rssi; }
            set 
            {
                // Invalidate schedules a repaint; the level is worked out in OnPaint.
                _rssi = value;
                Invalidate();
            }
        }
        #endregion

        #region BackBuffer Property
        Bitmap _backBuffer;
        
        public Bitmap BackBuffer
        {
            get 
            {
                if (_backBuffer != null)
                {
                    // Replaced only when smaller than the control in either direction. After a
                    // shrink, the larger bitmap is kept and only its top-left Width by Height area
                    // is used.
                    if ((_backBuffer.Width < Width) || (_backBuffer.Height < Height))
                    {
                        _backBuffer.Dispose();
                        _backBuffer = null;
                    }
                }
                if (_backBuffer == null)
                {
                    _backBuffer = new Bitmap(Width, Height);
                }
                return _backBuffer; 
            }
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            using (Graphics g = Graphics.FromImage(BackBuffer))
            {
                // Paint handlers receive the bitmap's Graphics, so whatever they draw ends up in
                // the buffer beneath the meter.
                base.OnPaint(new PaintEventArgs(g, e.ClipRectangle));

                int level = 0;
                // Each bound is exclusive: -90 falls in level 1 and -75 in level 2.
                if (Rssi < -90)
                    level = 0;
                else if (Rssi < -81)
                    level = 1;
                else if (Rssi < -71)
                    level = 2;
                else if (Rssi < -67)
                    level = 3;
                else if (Rssi < -57)
                    level = 4;
                else
                    level = 5;

                // This is integer division. With the 32-pixel images, each level adds 6 source
                // columns, so level 2 starts 12 columns in and level 5 covers 30.
                int startX = imageList.ImageSize.Width / 5 * level;

                g.DrawImage(
                    EmptyMeterBitmap,
                    new Rectangle(0, 0, Width, Height),
                    0, 0, imageList.ImageSize.Width, imageList.ImageSize.Height,
                    GraphicsUnit.Pixel,
                    Helper.CyanImageAttributes);
                // The destination width scales the same share to the control; for example, 12
                // source columns on a 64-pixel-wide control draw 24 pixels wide.
                g.DrawImage(
                    FullMeterBitmap,
                    new Rectangle(0, 0, startX * Width / imageList.ImageSize.Width, Height),
                    0, 0, startX, imageList.ImageSize.Height,
                    GraphicsUnit.Pixel,
                    Helper.CyanImageAttributes);
            }

            {
                Rectangle r = new Rectangle(0, 0, Width, Height);
                e.Graphics.DrawImage(BackBuffer, r, r, GraphicsUnit.Pixel);
            }

        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The background goes into the buffer too, so the screen is touched only by the single
            // copy in OnPaint.
            using (Graphics g = Graphics.FromImage(BackBuffer))
            {
                base.OnPaintBackground(new PaintEventArgs(g, e.ClipRectangle));
            }
        }

        private Image EmptyMeterBitmap
        {
            get { return imageList.Images[0]; }
        }

        private Image FullMeterBitmap
        {
            get { return imageList.Images[1]; }
        }

        private ImageAttributes _imageAttributes;

  }
}
