using PdfSharpCore.Drawing;
using cylerel.Controls;
using System.Drawing;

namespace syleVel {
	/// <summary>
	/// Drawing helpers whose positions and sizes are given as fractions of the page, e.g. posx 0.5
	/// on a 595pt wide page gives 297.5pt.
	/// </summary>
	class PDFUtils {
		public static void DrawString(XGraphics gfx, string text, double posx, double posy,
									  double width, double height, XFont font, XStringFormat format) {
			double x = gfx.PageSize.Width * posx;
			double y = gfx.PageSize.Height * posy;
			double w = gfx.PageSize.Width * width;
			double h = gfx.PageSize.Height * height;

			gfx.DrawString(text, font, XBrushes.Black, new XRect(x, y, w, h), format);
		}

		/// <summary>
		/// Shrinks the font by delta until every line fits in width, or until a further step would
		/// bring the size to zero. If delta is 0 or negative and a line is too wide, this never
		/// ends.
		/// </summary>
		public static XFont GetFittingFont(XGraphics gfx, string[] lines, XFont font, double width, double delta) {
			bool valid = false;
			double fontSize = font.Size;
			while (!valid) {
				valid = true;
				foreach (string line in lines) {
					if (gfx.MeasureString(line, font).Width > width) {
						if (fontSize <= delta)
							return font;
						fontSize -= delta;
						font = new XFont(font.Name, fontSize, font.Style);
						valid = false;
						break; // leave the foreach...
					}
				}
			}
			return font;
		}

		// --------------------------------------------------------

		private static XImage ToXImage(Image img) {
			System.IO.MemoryStream png = new System.IO.MemoryStream();
			img.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			return XImage.FromStream(() => new System.IO.MemoryStream(png.ToArray()));
		}

		public static void DrawImage(XGraphics gfx, Image img) {
			XImage xImg = ToXImage(img);

			// Centres the image using XImage.Size, while the draw below sizes it from pixels at 72
			// points per inch. The translation is undone after the draw.
			XGraphicsState state = gfx.Save();
			gfx.TranslateTransform((gfx.PageSize.Width - xImg.Size.Width) / 2.0,
								   (gfx.PageSize.Height - xImg.Size.Height) / 2.0);

			double width = xImg.PixelWidth * 72.0 / xImg.HorizontalResolution;
			double height = xImg.PixelHeight * 72.0 / xImg.VerticalResolution;

			gfx.DrawImage(xImg, 0, 0, width, height);
			gfx.Restore(state);
		}

		public static void DrawImage(XGraphics gfx, Image img, double posx, double posy) {
			XImage xImg = ToXImage(img);

			double width = xImg.PixelWidth * 72.0 / xImg.HorizontalResolution;
			double height = xImg.PixelHeight * 72.0 / xImg.VerticalResolution;

			// The page fraction places the image whatever its DPI: posx 0.5 is half the page width.
			double x = gfx.PageSize.Width * posx;
			double y = gfx.PageSize.Height * posy;
			gfx.DrawImage(xImg, x, y, width, height);
		}

		public static void DrawImage(XGraphics gfx, Image img, double posx, double posy, double width, double height) {
			XImage xImg = ToXImage(img);
			double x = gfx.PageSize.Width * posx;
			double y = gfx.PageSize.Height * posy;
			double w = gfx.PageSize.Width * width;
			double h = gfx.PageSize.Height * height;
			gfx.DrawImage(xImg, x, y, w, h);
		}
	}
}
