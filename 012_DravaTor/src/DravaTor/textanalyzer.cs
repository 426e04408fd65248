/*
 * Measures text in a given font using the Graphics of a 1x1 bitmap, which stays open for every
 * call until Dispose releases the format, the graphics and the image.
 */
using System;
using System.Drawing;

namespace DravaTor
{
	namespace C
	{
		public class TextAnalyzer
		{
			Image im;
			Graphics graphics;
			StringFormat format;
			PointF zero;

			public TextAnalyzer()
			{
				im = new Bitmap(1, 1);
				graphics = Graphics.FromImage(im);
				format = new StringFormat(StringFormat.GenericTypographic);
			}

			public int Width(string value, Font font)
			{
				return graphics.MeasureString(value, font, zero, format).ToSize().Width;
			}

			public double Height(string value, Font font, double maxwidth, int indentlevel)
			{
				// The layout width is maxwidth times 7.2, rounded up, less 12 per indent level;
				// for example, maxwidth 10 at level 1 gives 72 - 12 = 60.
				return graphics.MeasureString(value, font, (int)Math.Ceiling(maxwidth * 7.2) - indentlevel * 12).Height;
			}

			public void Dispose()
			{
				format.Dispose();
				format = null;
				graphics.Dispose();
				graphics = null;
				im.Dispose();
				im = null;
			}
		}
	}
}
