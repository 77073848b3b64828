/*
 * Draws one landscape A4-sized page into a 2970 by 2100 bitmap at ten pixels per millimetre: a
 * dark title bar, a large image area and a three-cell footer. RenderPage is the only entry point.
 * It places every block from fixed millimetre offsets and takes its text and optional thumbnail
 * from the PreviewInfo given to the constructor. GetFloatedRectForNest fits both the supplied
 * image and the footer thumbnail into their cells while keeping their aspect ratio. The footer
 * text goes through two word-wrapping helpers that leave out words that do not fit. The brushes
 * and fonts built in the constructor are shared by all the helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace App.Rendering
{
	internal class PageRenderer
	{
		private const double _A4_PAPER_WIDTH_PX = 210d;
		private const double _A4_PAPER_HEIGHT_PX = 297d;
		private const int _A4_PAPER_DPI = 10;
		private const double _MARGIN_MM = 6d;
		private const double _TRIANGLE_GAP_MM = 2d;
		private const double _TITLE_HEIGHT_MM = 18d;
		private const double _TITLE_LOGO_HEIGHT_MM = 9d;
		private const double _BODY_MARGIN_MM = 21d;
		private const double _BIG_MARGIN_MM = 151d;
		private const double _TRIANGLE_RATIO = 0.2;
		private const double _SHIP_RATIO = 0.7;
		private const double _LOGO_RATIO = 0.1;
		private const int _IMAGE_SCALE = 10;
		private PreviewInfo _previewInfo;
		private int _imageWidth;
		private int _imageHeight;
		private Brush _blackBrush;
		private Brush _grayBrush;
		private Brush _darkBrush;
		private Font _fTitle;
		private Font _fSubTitle;
		private Font _fDescr;
		private Font _fComments;
		private string _imageText = "Photo";
		private string _arkFont = "Source Code Pro";

		internal PageRenderer(PreviewInfo previewInfo)
		{
			_previewInfo = previewInfo;
			// 297 by 210 millimetres times ten, so one pixel is a tenth of a millimetre throughout
			// the layout.
			_imageWidth = 2970;
			_imageHeight = 2100;
			_blackBrush = new SolidBrush(Color.Black);
			_grayBrush = new SolidBrush(Color.DarkGray);
			_darkBrush = new SolidBrush(Color.FromArgb(34, 34, 34));
			_fDescr = new Font(_arkFont, 6f, GraphicsUnit.Millimeter);
			_fSubTitle = new Font(_arkFont, 8f, GraphicsUnit.Millimeter);
			_fTitle = new Font(_arkFont, 10f, GraphicsUnit.Millimeter);
			_fComments = new Font(_arkFont, 6f, GraphicsUnit.Millimeter);
		}
		internal int MarginMm { get { return _IMAGE_SCALE; } }

		internal Image RenderPage(Image nestImage)
		{
			// 297 minus two 6 mm margins gives 285 mm, the content width shared by the title bar,
			// the image area and the footer.
			var maxImageRatio = _A4_PAPER_HEIGHT_PX - _MARGIN_MM * 2; //mm
			Image workingImage = new Bitmap(_imageWidth, _imageHeight, PixelFormat.Format32bppRgb);
			using (var gr = Graphics.FromImage(workingImage))
			{
				Brush blackBrush = new SolidBrush(Color.Black);
				Brush grayBrush = new SolidBrush(Color.DimGray);
				Brush whiteBrush = new SolidBrush(Color.White);

				Pen blackPen = new Pen(blackBrush, 1);
				gr.FillRectangle(whiteBrush, 0, 0, _imageWidth, _imageHeight);

				int leftMargin = 60; // 6mm
				Point p = new Point(leftMargin, 180); //18mm
				Size s = new Size(
					(int) Math.Round(maxImageRatio * 10, MidpointRounding.AwayFromZero),
					90);

				Rectangle titleImgBlock = new Rectangle(p, s);
				gr.FillRectangle(_darkBrush, titleImgBlock);

				var title = _previewInfo.Title;
				var titleSize = gr.MeasureString(title, _fTitle);
				// Centres the title in the bar by subtracting half the measured text size from the
				// bar's midpoint.
				var titleLocPoint = new Point(
					p.X + s.Width / 2 - (int)titleSize.Width / 2,
					(int)(p.Y + s.Height / 2f - titleSize.Height / 2f));
				gr.DrawString(title, _fTitle, whiteBrush, titleLocPoint);

				var logo = Resources2.RN4_logo;
				// (9 - 2 * 2) * 10 gives a 50 px square logo, drawn 20 px in from the bar's
				// top-left corner.
				var logoDimen = (float) Math.Round((_TITLE_LOGO_HEIGHT_MM - _TRIANGLE_GAP_MM * 2) * 10, MidpointRounding.AwayFromZero);
				gr.DrawImage(logo, (int)(p.X+20), (int) (p.Y + 20), logoDimen, logoDimen);

				var subtlt = _imageText;

				var subTitleSize = gr.MeasureString(subtlt, _fDescr);
				var desTitleSize = gr.MeasureString(_previewInfo.Position.ToString(), _fTitle);
				var TitleSize = gr.MeasureString(string.Format("Pos {0}", _previewInfo.Index), _fSubTitle);

				// The three right-side strings are drawn one after another, so their summed width
				// places the group 20 px short of the bar's right edge.
				var allSpace = subTitleSize.Width + TitleSize.Width + desTitleSize.Width;
				var fromLeft = p.X + s.Width - (int)Math.Round(allSpace,MidpointRounding.AwayFromZero) - (int)Math.Round(2d * 10, MidpointRounding.AwayFromZero);

				// Half the height difference vertically centres the smaller "Photo" text against
				// the larger position text.
				var diff = (float)Math.Round((double)((desTitleSize.Height - subTitleSize.Height)/2), MidpointRounding.AwayFromZero);

				gr.DrawString(subtlt, _fDescr, grayBrush, new PointF(fromLeft, titleLocPoint.Y + diff));
				gr.DrawString(_previewInfo.Position.ToString(), _fTitle, whiteBrush, new PointF(fromLeft + subTitleSize.Width, titleLocPoint.Y));

				// The full height difference, rather than half, lines up the bottom of the "Pos"
				// text with the position text.
				diff = (float)Math.Round((double)(desTitleSize.Height - TitleSize.Height), MidpointRounding.AwayFromZero);
				gr.DrawString(string.Format("Pos {0}", _previewInfo.Index), _fSubTitle, whiteBrush, new PointF(fromLeft + subTitleSize.Width+ desTitleSize.Width, titleLocPoint.Y + diff));

				// The image area starts 20 px below the 90 px title bar, at y = 180 + 90 + 20 =
				// 290, and is 2850 by 1510 px.
				Point imgBlockLocation = new Point(leftMargin, p.Y + s.Height + 20);
				Size imgSize = new Size((int) maxImageRatio * 10, 1510);
				
				Rectangle nstimgBlock = new Rectangle(imgBlockLocation, imgSize);
	
				var nestRectFloat = GetFloatedRectForNest(nstimgBlock, nestImage);
				gr.DrawImage(nestImage, nestRectFloat[0], nestRectFloat[1], nestRectFloat[2], nestRectFloat[3]);

				// The footer row starts at 290 + 1510 + 20 = 1820 and is 210 px tall, so it ends
				// at 2030, inside the 2100 px page.
				int bottomBlockTopLeftY = imgBlockLocation.Y + imgSize.Height + 20;
				Point leftCategoryLocation = new Point(leftMargin, bottomBlockTopLeftY);
				// The widths come out as 570 for this cell, (int)199.5 * 10 = 1990 for the next,
				// and 28.5 rounded up to 29, times 10 = 290, for the logo cell. Together they fill
				// exactly the 2850 px content width.
				Size catSize = new Size((int)(maxImageRatio * _TRIANGLE_RATIO) * 10, 210);
				Rectangle catBlock = new Rectangle(leftCategoryLocation, catSize);
				gr.DrawRectangle(blackPen, catBlock);
				DrawPartInfo(catBlock, GetPartInfo(), gr);

				Point leftDescriptionLocation = new Point(leftMargin + catSize.Width, bottomBlockTopLeftY);
				Size descSize = new Size((int)(maxImageRatio * _SHIP_RATIO) * 10, 210);
				Rectangle descBlock = new Rectangle(leftDescriptionLocation, descSize);
				gr.DrawRectangle(blackPen, descBlock);

				var descBoundingContentBlock = GetBoundingContentBlock(descBlock);
				if (!string.IsNullOrEmpty(_previewInfo.Label))
				{
					DrawFileContent(descBoundingContentBlock, _previewInfo.Label, blackBrush, gr);
				}

				int logoLeftX = leftMargin + catSize.Width + descSize.Width;
				Point rightLogoLocation = new Point(logoLeftX, bottomBlockTopLeftY);
				Size logoSize = new Size((int)(Math.Round(maxImageRatio * _LOGO_RATIO, MidpointRounding.AwayFromZero)) * 10, 210);
				Rectangle logoBlock = new Rectangle(rightLogoLocation, logoSize);
				gr.DrawRectangle(blackPen, logoBlock);

				// A missing thumbnail falls back to the built-in logo resource.
				var logo1 = _previewInfo.Thumbnail ?? Resources2.IXVANOR_Logo_400px;
				var logoRect = GetFloatedRectForNest(logoBlock, logo1);
			
				gr.DrawImage(logo1, logoRect[0], logoRect[1], logoRect[2], logoRect[3]);
			}
			return workingImage;
		}

		/// <summary>
		/// Returns a single entry with an empty label, so DrawPartInfo gives the description the
		/// whole category cell.
		/// </summary>
		private List<Tuple<string, string>> GetPartInfo()
		{
			var partInfo = new List<Tuple<string, string>>();
			partInfo.Add(new Tuple<string, string>("", _previewInfo.Description));
			return partInfo;
		}

		/// <summary>
		/// Returns x, y, width and height in that order. If the image is proportionally wider than
		/// the cell, its width is fixed and it is centred vertically; otherwise its height is fixed
		/// and it is centred horizontally.
		/// </summary>
		private float[] GetFloatedRectForNest(Rectangle destRect, Image image)
		{
			var imageRatio = (double)image.Size.Width / (double)image.Size.Height;
			var rectRatio = (double)destRect.Size.Width / (double)destRect.Size.Height;
			if ((imageRatio/rectRatio) > 1)
				return GetWideBoundedValues(destRect, image);
			return GetLengthBoundedValues(destRect, image);
		}

		private float[] GetLengthBoundedValues(Rectangle destRect, Image image)
		{
			var values = new float[4];
			//height
			values[1] = destRect.Y + 20f;
			// Only the bounded axis is inset by 20 px on each side; the other axis is centred
			// within the full cell.
			var height = destRect.Size.Height - 40f;
			values[3] = height;
			var ratio = height / image.Height ;
			values[2] = image.Width * ratio;
			var XOffset = (destRect.Width/2f -values[2]/2f);
			values[0] = (float)Math.Round((double)(destRect.X + XOffset), MidpointRounding.ToEven);
			return values;
		}

		private float[] GetWideBoundedValues(Rectangle destRect, Image image)
		{
			var values = new float[4];
			values[0] = destRect.X + 20f;
			// Example: a 1000 by 500 image in the 2850 by 1510 area is wider than the area's 1.89
			// ratio, so it is drawn 2810 wide and 1405 tall. Its y is 290 plus an offset of 52.5,
			// which rounds to even as 342.
			var width = destRect.Size.Width - 40d;
			values[2] = (float)width;
			var ratio = (float)(width / image.Width);
			values[3] = image.Height * ratio;
			float YOffset = destRect.Height / 2f - values[3] / 2f;
			values[1] = (float)Math.Round((double)(destRect.Y + YOffset), MidpointRounding.ToEven);
			return values;
		}

		private void DrawPartInfo(Rectangle catBlock, List<Tuple<string, string>> partInfo, Graphics gr)
		{
			var boundingBlock = GetBoundingContentBlock(catBlock);
			// Splits the inset height evenly between the entries, so with one entry it takes the
			// whole 170 px.
			int quarter = boundingBlock.Height / partInfo.Count;
			for (int i = 0; i < partInfo.Count; i++)
			{
				Rectangle rect = new Rectangle(boundingBlock.X, boundingBlock.Y + quarter * i, boundingBlock.Width, quarter);
				DrawPartInfoStrings(rect, partInfo[i], gr);
			}
		}

		private Rectangle GetBoundingContentBlock(Rectangle outerRect)
		{
			// A 20 px inset on every side. For example, the 570 by 210 category cell becomes 530
			// by 170.
			var margin = 20;
			return new Rectangle(outerRect.X + margin, outerRect.Y + margin, outerRect.Width - margin * 2, outerRect.Height - margin * 2);
		}

		private void DrawPartInfoStrings(Rectangle fieldRect, Tuple<string, string> fieldInfo, Graphics gr)
		{
			var labelName = fieldInfo.Item1;
			var fieldValue = fieldInfo.Item2;
			PointF start = new PointF(fieldRect.Location.X, fieldRect.Location.Y);

			if (!string.IsNullOrEmpty(labelName))
			{
				// The label is drawn in gray and the value continues right after it on the same
				// baseline.
				gr.DrawString(labelName, _fComments, _grayBrush, start);
				start.X += gr.MeasureString(labelName, _fComments).Width;
			}
			if (!string.IsNullOrEmpty(fieldValue))
			{
				if (gr.MeasureString(fieldValue, _fComments).Width > fieldRect.Width)
				{
					// Keeps adding words while the line still ends before the cell's right edge.
					// Only this one line is drawn, and the remaining words are left out.
					var words = fieldValue.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					var testString = "";
					for (int i = 0; i < words.Length; i++)
					{
						var testWidth = gr.MeasureString(testString + words[i], _fComments).Width;
						if (start.X + testWidth > fieldRect.Right)
							break;
						testString += words[i] + " ";
					}
					gr.DrawString(testString, _fComments, _blackBrush, start);
				}
				else
				{
					gr.DrawString(fieldValue, _fComments, _blackBrush, start);
				}
			}
		}

		private void DrawFileContent(Rectangle bound1, string fileName, Brush blackBrush, Graphics gr)
		{
			var size = gr.MeasureString(fileName, _fComments);
			if (size.Width > bound1.Width)
			{
				var orders = new Queue<string>(fileName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
				string str = "";
				int y = bound1.Y;
				// A 6 mm font gives a line step of (int)(6 * 0.5 * 10) = 30 px.
				var charskips = (int) (_fComments.Size*(float) 0.5*10);
				while (orders.Count > 0)
				{
					var ord = orders.Dequeue();
					// When the next word would overflow, the words gathered so far are drawn as
					// one line and that word starts the next line.
					if (gr.MeasureString(str + ord,_fComments).Width > bound1.Width)
					{
						gr.DrawString(str, _fComments, blackBrush, bound1.X, y);
						str = ord + " ";
						y += charskips;
						// In the 170 px description block that starts at y = 1840, lines are drawn
						// at y = 1840 through 1990. The step to 2020 then meets 2020 + 6 >= 2010
						// and returns, leaving any remaining words undrawn.
						if (y + _fComments.Size >= bound1.Bottom)
							return;
						continue;
					}
					str += ord + " ";
				}
				// Draws the last partial line, which the loop itself only draws when a word
				// overflows.
				if (str.Length > 0)
					gr.DrawString(str, _fComments, blackBrush, bound1.X, y);
				return;
			}

			gr.DrawString(fileName, _fComments, blackBrush, bound1.Location);
		}
	}
}
