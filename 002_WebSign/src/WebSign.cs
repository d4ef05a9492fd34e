/*
 * Decodes a pen-signature stream from the request body into curves of points and returns them
 * drawn as black polylines on a white GIF. ReadPoints reads a flag byte, a header of curve count,
 * total point count and canvas size, then each curve's point count and coordinates, using ReadData
 * and ReadHex for every number. Page_Load sizes the bitmap from that header and shows a text
 * message instead when decoding fails or finds nothing.
 */
namespace WebSign
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;

	public class WebSign : System.Web.UI.Page
	{
		private static byte ReadHex(BinaryReader rdr)
		{
			// Turns two ASCII hex digits, high nibble first, into a byte; the extra minus 7 maps
			// 'A'..'F' to 10..15, so "3F" gives 3<<4|15 = 63.
			byte b1 = (byte)(rdr.ReadByte() - '0');
			if(b1 > 9) b1 -= 7;

			byte b0 = (byte)(rdr.ReadByte() - '0');
			if(b0 > 9) b0 -= 7;

			return (byte)(b1 << 4 | b0);
		}

		private static int ReadData(BinaryReader rdr, ESubmitFlags bFlags)
		{
			int Val = 0;

			if((bFlags & ESubmitFlags.WSF_STRINGFORMAT) != 0)
			{
				Val = ReadHex(rdr);
				// In text form a long value takes two hex bytes, high byte first, so "01F4" gives
				// 500.
				if((bFlags & ESubmitFlags.WSF_LONGDATA) != 0) {
					Val <<= 8;
					Val |= ReadHex(rdr);
				}
			}
			else
			{
				// BinaryReader reads the 16-bit value little-endian.
				if((bFlags & ESubmitFlags.WSF_LONGDATA) != 0)
					Val = rdr.ReadUInt16();
				else
					Val = rdr.ReadByte();
			}

			return Val;
		}

		[Flags]
			private enum ESubmitFlags : byte
		{
			WSF_ORIGINALSIZE	= 0x01,
			WSF_BINARYDATA		= 0x10,
			WSF_STRINGFORMAT	= 0x20,
			WSF_LONGDATA		= 0x40
		}

		public static int ReadPoints(BinaryReader rdr, ref Point[][] pts, ref Size sz)
		{
			if(rdr == null) return 0;
			int nCurve = 0;
			try
			{
				ESubmitFlags bFlags = (ESubmitFlags)rdr.ReadByte();
				ESubmitFlags bDescrFlags = bFlags;

				// Header fields are always 16-bit, while coordinates keep the sender's own width
				// flag.
				bDescrFlags |= ESubmitFlags.WSF_LONGDATA;

				int nCurves = ReadData(rdr, bDescrFlags);
				int nTotPts = ReadData(rdr, bDescrFlags);
				sz.Width = ReadData(rdr, bDescrFlags);
				sz.Height = ReadData(rdr, bDescrFlags);

				pts = new Point[nCurves][];

				for(int iCurve = 0; iCurve < nCurves; iCurve++)
				{
					int nPnts = ReadData(rdr, bDescrFlags);
					// Empty curves are not stored, so nCurve counts only non-empty ones and later
					// slots stay null.
					if(nPnts > 0)
					{
						pts[nCurve] = new Point[nPnts];
						for(int iPts = 0; iPts < nPnts; iPts++)
						{
							pts[nCurve][iPts].X = ReadData(rdr, bFlags);
							pts[nCurve][iPts].Y = ReadData(rdr, bFlags);
						}

						nTotPts -= nPnts;
						nCurve++;
					}
				}

				// A point total that disagrees with the curves, or any read error, yields -1.
				if(nTotPts != 0) nCurve = -1;
			}
			catch
			{
				nCurve = -1;
			}
			return nCurve;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			Point[][] pts = null;
			Size sz = new Size(45, 15);

			BinaryReader rdr = new BinaryReader(Request.InputStream);
			int nCurves = ReadPoints(rdr, ref pts, ref sz);
			
			// Resets the size that ReadPoints may have partly overwritten.
			if(nCurves <= 0) sz = new Size(45, 15);

			Bitmap pic = new Bitmap(sz.Width, sz.Height);
			Graphics gr = Graphics.FromImage(pic);

			gr.FillRectangle(Brushes.White, 0, 0, sz.Width, sz.Height);
			if(nCurves < 0)
			{
				using(Font oFont = new Font("Arial", 9.0F))
					gr.DrawString("Error!!!", oFont, Brushes.Black, 1.0f, 1.0f);
			}
			else if(nCurves == 0)
			{
				using(Font oFont = new Font("Arial", 9.0F))
					gr.DrawString("Empty!!!", oFont, Brushes.Black, 1.0f, 1.0f);
			}
			else
			{
				for(int i = 0; i < nCurves; i++)
				{
					// DrawLines needs two or more points, so single-point curves are skipped.
					if(pts[i].Length > 1) gr.DrawLines(Pens.Black, pts[i]);
				}
			}
			gr.Dispose();

			Response.Clear();
			Response.ClearContent();

			Response.ContentType = "image/gif";
			pic.Save(Response.OutputStream, ImageFormat.Gif);
			pic.Dispose();
			Response.End();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
