/*
 * Lays out text from top to bottom on a form. A helper holds a Graphics surface and a vertical
 * cursor (OffsetY), and each draw call paints at the cursor and then moves it down. Shared static
 * fonts, brushes and a pen give the drawing its look. Callers draw in reading order and may reset
 * OffsetY to start a new section.
 */
using System.Drawing;
using Quanonor.PocketPC.TheLibrary;
using Quanonor.PocketPC.TheLibrary.Screen;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
  internal class UIHelper
  {
    public static readonly Font NormalFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Regular);
    public static readonly Font NormalBoldFont = new Font(FontFamily.GenericSansSerif, 7, FontStyle.Bold);
    public static readonly Font LargeBoldFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
    public static readonly Brush DefaultFontBrush = new SolidBrush(Color.Black);

    public static readonly Font OptionsBoldFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);
    public static readonly Font OptionsRegularFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);
    public static readonly SolidBrush OptionsFontBrush = new SolidBrush(Color.Black);
    public static readonly Pen OptionsRulerPen = new Pen(Color.LightGray);

    int _formWidth;
    Graphics _graphics;
    int _offsetX;
    int _offsetY;

    public UIHelper(Graphics g, int formWidth)
    {
      this._formWidth = formWidth;
      this._graphics = g;

      // Both margins start at 8 pixels; OffsetX has no setter, so it never changes after
      // construction.
      this._offsetX = 8;
      this._offsetY = 8;
    }

    public int FormWidth
    {
      get
      {
        return _formWidth;
      }
    }

    public Graphics Graphics
    {
      get
      {
        return _graphics;
      }
    }

    public int OffsetX
    {
      get
      {
        return _offsetX;
      }
    }

    public int OffsetY
    {
      get
      {
        return _offsetY;
      }
      set
      {
        _offsetY = value;
      }
    }

    public void DrawString(string text, Font font)
    {
      // Text wraps inside the form width minus both margins, for example 240 - 16 = 224 pixels
      // wide, with the height capped at 640.
      Graphics.DrawString(
          text,
          font,
          UIHelper.DefaultFontBrush,
          new Rectangle(
              OffsetX,
              OffsetY,
              FormWidth - (OffsetX * 2),
              640
          )
      );
      // Moves the cursor down by the measured text height plus a 6-pixel gap.
      OffsetY += (int)(Graphics.MeasureString(text, font).Height + 6);
    }

    public void DrawRuler()
    {
      // The line starts one pixel left of the margin and ends at the right margin.
      Graphics.DrawLine(UIHelper.OptionsRulerPen, OffsetX - 1, OffsetY, FormWidth - OffsetX, OffsetY);
      OffsetY += 4;
    }

    public void DrawStringCentered(string text, Font font)
    {
      SizeF size = Graphics.MeasureString(text, font);

      Graphics.DrawString(
          text,
          font,
          DefaultFontBrush,
          (int)((FormWidth - size.Width) / 2),
          OffsetY
      );

      OffsetY += (int)(size.Height + 4);
    }
  }
}
