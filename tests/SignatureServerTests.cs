/*
 * Checks how SignatureServer and WebSign.ReadPoints read signatures from hex text, raw bytes,
 * streams and point arrays, and what they report: curves, point counts, size, a drawn picture and
 * a string form. The Hex8Bit, Hex16Bit and Raw constants are shared with PagesTests, which posts
 * them to the pages. ToString is read back through SetSignature to check that it gives the same
 * curves.
 */
using System.Drawing;
using System.IO;
using System.Text;
using WELRONEX.WebSignature;
using Xunit;

namespace Tests
{
	public class SignatureServerTests
	{
		// two curves, three points, 100 x 50: (10,11)-(80,40) and (30,31), as hex text with 8-bit points
		internal const string Hex8Bit = "00002000300640032" + "00020A0B5028" + "00011E1F";
		// one curve, two points, 500 x 200: (10,11)-(499,199), as hex text with 16-bit points
		internal const string Hex16Bit = "`0001000201F400C8" + "0002000A000B01F300C7";
		// one curve, two points, 100 x 50: (10,11)-(80,11), as raw bytes (16-bit header, 8-bit points)
		internal static readonly byte[] Raw = { 0x10, 1, 0, 2, 0, 100, 0, 50, 0, 2, 0, 10, 11, 80, 11 };

		[Fact]
		public void ReadsHexTextWith8And16BitPointsAndRawBytes()
		{
			SignatureServer oServer = new SignatureServer();
			Assert.True(oServer.SetSignature(Hex8Bit));
			Assert.Equal(2, oServer.NumCurves);
			Assert.Equal(3, oServer.NumPoints);
			Assert.Equal(new Size(100, 50), oServer.Size);
			// The SignatureData getter gives one Point array per curve, in order; its setter takes
			// either hex text or such an array.
			Assert.Equal(new[] { new[] { new Point(10, 11), new Point(80, 40) }, new[] { new Point(30, 31) } }, oServer.SignatureData);

			oServer.SignatureData = Hex16Bit;
			Assert.Equal(new Size(500, 200), oServer.Size);
			Assert.Equal(new[] { new[] { new Point(10, 11), new Point(499, 199) } }, oServer.SignatureData);

			Assert.True(oServer.SetSignature(new MemoryStream(Raw)));
			Assert.Equal(new Size(100, 50), oServer.Size);
			Assert.Equal(new[] { new[] { new Point(10, 11), new Point(80, 11) } }, oServer.SignatureData);
		}

		[Theory]
		[InlineData(200, '0')]
		[InlineData(300, '`')]
		public void SignatureStringReadsBackToTheSameCurves(int nX, char cFormat)
		{
			// The size comes out as the largest x and y plus one: with nX = 200, (200,40) gives
			// 201 x 41. The format character switches from '0' to '`' between x = 200 and x = 300.
			Point[][] oCurves = { new[] { new Point(1, 2), new Point(nX, 40) }, new[] { new Point(7, 8) } };
			SignatureServer oServer = new SignatureServer();
			oServer.SignatureData = oCurves;
			string strData = oServer.ToString();
			Assert.Equal(cFormat, strData[0]);

			SignatureServer oRead = new SignatureServer();
			Assert.True(oRead.SetSignature(new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(strData)))));
			Assert.Equal(oCurves, oRead.SignatureData);
			Assert.Equal(new Size(nX + 1, 41), oRead.Size);
		}

		[Fact]
		public void PictureDrawsTheCurvesInBlackOnWhite()
		{
			SignatureServer oServer = new SignatureServer();
			// With no signature set there is no picture.
			Assert.Null(oServer.Picture);
			oServer.SetSignature(new[] { new[] { new Point(0, 5), new Point(20, 5) } });
			Bitmap oPicture = oServer.Picture;
			// (0,5)-(20,5) gives 21 x 6, the largest coordinates plus one.
			Assert.Equal(new Size(21, 6), oPicture.Size);
			Assert.Equal(Color.Black.ToArgb(), oPicture.GetPixel(10, 5).ToArgb());
			Assert.Equal(Color.White.ToArgb(), oPicture.GetPixel(10, 2).ToArgb());
		}

		[Fact]
		public void DataThatDoesNotAddUpGivesFalse()
		{
			// cut inside the second curve: the first one is kept
			SignatureServer oServer = new SignatureServer();
			// Dropping the last two characters cuts into the second curve. SetSignature returns
			// false but keeps the first curve, which was complete.
			Assert.False(oServer.SetSignature(Hex8Bit.Substring(0, Hex8Bit.Length - 2)));
			Assert.Equal(new[] { new[] { new Point(10, 11), new Point(80, 40) } }, oServer.SignatureData);

			// the header counts four points, the curves three
			Assert.False(new SignatureServer().SetSignature(Hex8Bit.Replace("00020003", "00020004")));
		}

		[Fact]
		public void ReadPointsGivesTheCurvesOrMinusOne()
		{
			Point[][] pts = null;
			Size sz = new Size();
			// ReadPoints returns the number of curves and fills pts and sz through ref. The same
			// variables are reused across calls, and a cut-off input gives -1.
			Assert.Equal(1, global::WebSign.WebSign.ReadPoints(new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes(Hex16Bit))), ref pts, ref sz));
			Assert.Equal(new Size(500, 200), sz);
			Assert.Equal(new[] { new Point(10, 11), new Point(499, 199) }, pts[0]);

			Assert.Equal(1, global::WebSign.WebSign.ReadPoints(new BinaryReader(new MemoryStream(Raw)), ref pts, ref sz));
			Assert.Equal(new[] { new Point(10, 11), new Point(80, 11) }, pts[0]);

			byte[] oTruncated = Encoding.ASCII.GetBytes(Hex8Bit.Substring(0, Hex8Bit.Length - 2));
			Assert.Equal(-1, global::WebSign.WebSign.ReadPoints(new BinaryReader(new MemoryStream(oTruncated)), ref pts, ref sz));
		}
	}
}
