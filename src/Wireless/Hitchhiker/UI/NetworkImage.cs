/*
 * A user control, 48 pixels square by default, that draws one network icon chosen by State. It
 * then overlays a managed icon and a failure icon when those flags are set, and each setter
 * invalidates the control so the next paint shows the change. Background and icons are drawn into
 * a reusable off-screen bitmap, which is copied to the screen in a single draw. Cyan pixels are
 * skipped so each overlay lets lower layers show through.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Windows.Forms;

namespace Quanonor.PocketPC.Wireless.Hitchhiker.UI
{
	/// <summary>
	/// A UserControl that displays an image representing the NetworkState provided.
	/// </summary>
	public partial class NetworkImage: UserControl
	{
		private BitmapResourceManager _bitmapManager;
		private bool _isFailed;
		private bool _isManaged;
		private NetworkState _state;
		private ImageAttributes _imageAttributes;
		private Bitmap _backBuffer;

		#region Constructors
		
		/// <summary>
		/// Initializes a new instance of the NetworkImage class.
		/// </summary>
		public NetworkImage()
		{
			InitializeComponent();

			_bitmapManager = new BitmapResourceManager();

			// Create a colour map to remove the cyan.
			_imageAttributes = new ImageAttributes();
			// Low and high keys are both cyan, so only exactly that colour is skipped wherever
			// DrawImage passes these attributes.
			_imageAttributes.SetColorKey( Color.Cyan, Color.Cyan);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets whether the network has a failure.
		/// </summary>
		[DefaultValue(false)]
		public bool IsFailed
		{
			get { return _isFailed; }
			set
			{
				_isFailed = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets wheteher the network is managed by XP.
		/// </summary>
		[DefaultValue(false)]
		public bool IsManaged
		{
			get { return _isManaged; }
			set
			{
				_isManaged = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Gets or sets the state of the network.
		/// </summary>
		[DefaultValue(NetworkState.Open)]
		public NetworkState State
		{
			get { return _state; }
			set
			{
				_state = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// The bitmap only grows. Resizing from 48×48 to 64×48 replaces it, but shrinking to 32×32
		/// keeps the 64×48 one. Dispose releases it.
		/// </summary>
		public Bitmap BackBuffer
		{
			get
			{
				// If the current backbuffer is smaller than the control, recreate it.
				if (_backBuffer != null)
				{
					if ((_backBuffer.Width < this.Width) || (_backBuffer.Height < this.Height))
					{
						_backBuffer.Dispose();
						_backBuffer = null;
					}
				}

				if (_backBuffer == null)
				{
					_backBuffer = new Bitmap( this.Width, this.Height );
				}

				return _backBuffer;
			}
		}
		#endregion

		#region Protected methods

		/// <summary>
		/// Paint handlers receive the buffer's Graphics, so they draw off-screen too. The buffer is
		/// not cleared here, because OnPaintBackground fills the same bitmap. The state icon goes
		/// first and the managed and failure overlays go on top. A State with no case gets no base
		/// icon.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			using (Graphics g = Graphics.FromImage(this.BackBuffer))
			{
				base.OnPaint(new PaintEventArgs(g, e.ClipRectangle));

				switch ( this.State )
				{
					case NetworkState.Open:
						DrawImage( g, this.OpenBitmap, 0, 0 );
						break;
				
					case NetworkState.ProtectedNoKey:
						DrawImage( g, this.ProtectedNoKeyBitmap, 0, 0 );
						break;
				
					case NetworkState.ProtectedHaveKey:
						DrawImage( g, this.ProtectedHaveKeyBitmap, 0, 0 );
						break;
				
					case NetworkState.DirectConnection:
						DrawImage( g, this.DirectConnectionBitmap, 0, 0 );
						break;
				
					case NetworkState.RedirectedConnection:
						DrawImage( g, this.RedirectedConnectionBitmap, 0, 0 );
						break;
				}

				if ( this.IsManaged )
				{
					DrawImage( g, this.ManagedBitmap, 0, 0 );
				}

				if ( this.IsFailed )
				{
					DrawImage( g, this.UnknownFailureBitmap, 0, 0 );
				}
			}

			// Composite the backbuffer
			Rectangle boundries = new Rectangle( 0, 0, this.Width, this.Height );
			// Copies only the control-sized top-left area, since the buffer may be larger than the
			// control.
			e.Graphics.DrawImage( this.BackBuffer,
				boundries,
				boundries,
				GraphicsUnit.Pixel );
		}

		/// <summary>
		/// The background goes into the buffer rather than onto e.Graphics, so the screen is drawn
		/// only by the copy at the end of OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			using (Graphics g = Graphics.FromImage(this.BackBuffer))
			{
				base.OnPaintBackground(new PaintEventArgs(g, e.ClipRectangle));
			}
		}

		#endregion

		/// <summary>
		/// Stretches the whole image over a control-sized rectangle at (x, y). A 48×48 icon on a
		/// 96×96 control is drawn at twice its size.
		/// </summary>
		private void DrawImage( Graphics g, Image image, int x, int y )
		{
			Rectangle boundries = new Rectangle( x, y, this.Width, this.Height );
			
			g.DrawImage( image, boundries,
				0, 0, image.Width, image.Height, GraphicsUnit.Pixel, _imageAttributes );
		}

		#region Properties

		/// <summary>
		/// These indexes follow the order in which InitializeComponent adds the images, so changing
		/// that order changes which icon each property returns.
		/// </summary>
		public Image OpenBitmap { get { return imageList.Images[0]; } }

		public Image UnknownFailureBitmap { get { return imageList.Images[5]; } }

		public Image ProtectedHaveKeyBitmap { get { return imageList.Images[2]; } }

		public Image DirectConnectionBitmap { get { return imageList.Images[3]; } }

		public Image RedirectedConnectionBitmap { get { return imageList.Images[4]; } }

		public Image ProtectedNoKeyBitmap { get { return imageList.Images[1]; } }

		public Image ManagedBitmap { get { return imageList.Images[6]; } }

		#endregion
	}
}
