/*
 * A Label drawn as a link, underlined and blue, or light gray when disabled. It raises Click when
 * a mouse press on its parent falls inside its bounds, so it hooks the parent's MouseDown event
 * instead of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quanonor.PocketPC.TheLibrary.Windows
{
	/// <summary>
	/// LinkButton - looks like a link
	/// </summary>
	public class LinkButton : Label
	{   
		public LinkButton()
		{
			this.Font = new Font( this.Font.Name, this.Font.Size, FontStyle.Underline );
			this.ForeColor = Color.Blue;
		}

		protected override void OnParentChanged(EventArgs e)
		{
			// Each new parent gets a handler. A former parent's handler is removed the next time
			// it fires, when sender no longer matches Parent.
			if (Parent != null)
				Parent.MouseDown += new MouseEventHandler(Parent_MouseDown);

			base.OnParentChanged (e);
		}

		private void Parent_MouseDown(object sender, MouseEventArgs e)
		{
			if (sender != Parent)
			{
				((Control)sender).MouseDown -= new MouseEventHandler(Parent_MouseDown);
				return;
			}

			if (! this.Enabled || ! this.Visible)
				return;

			// Bounds and the parent's event coordinates are both in the parent's client space, so
			// they can be compared directly.
			if (this.Bounds.Contains(e.X, e.Y))
			{
				this.OnClick(EventArgs.Empty);
			}
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			if (this.Enabled)
			{
				this.ForeColor = Color.Blue;
			}
			else
			{
				this.ForeColor = Color.LightGray;
			}

			base.OnEnabledChanged (e);
		}
	}
}
