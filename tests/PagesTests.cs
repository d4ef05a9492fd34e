/*
 * Starts the web application once for every test in PagesTests, posts signature bodies to the
 * WebSign, PicSign and WebSignDB pages over HTTP, and checks each reply's content type and the
 * size and pixel colours of the returned pictures. WebApplication picks a free loopback port, runs
 * start.sh with it, polls PicSign.aspx until it answers, and kills the script when xUnit disposes
 * the fixture. The WebSignDB test also runs sqlite3 on Signatures.mdb in the root folder to read
 * the stored row back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The web application as the README starts it: start.sh on a free loopback port, ended with the tests
	/// </summary>
	public class WebApplication : IDisposable
	{
		/// <summary>
		/// Two folders above the test binary's base directory; start.sh and sqlite3 both run with
		/// this as their working directory.
		/// </summary>
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../.."));
		public readonly string Url;
		private Process m_oStart;

		public WebApplication()
		{
			// Port 0 makes the system choose a free port; the listener is stopped again so that
			// start.sh can bind the same number.
			TcpListener oListener = new TcpListener(IPAddress.Loopback, 0);
			oListener.Start();
			int nPort = ((IPEndPoint)oListener.LocalEndpoint).Port;
			oListener.Stop();
			Url = "http://127.0.0.1:" + nPort + "/";
			m_oStart = Run(Path.Combine(Root, "start.sh"), nPort.ToString());
			// Both redirected streams are read asynchronously so that their pipes keep draining
			// while the script runs.
			m_oStart.BeginOutputReadLine();
			m_oStart.BeginErrorReadLine();
			// Retries once a second; the filter stops matching once nTry reaches 180, so the 181st
			// failed request lets the WebException escape and the fixture fails after about three
			// minutes.
			for (int nTry = 0; ; nTry++)
			{
				try
				{
					new WebClient().DownloadData(Url + "002_WebSign/src/PicSign.aspx");
					return;
				}
				catch (WebException) when (nTry < 180)
				{
					Thread.Sleep(1000);
				}
			}
		}

		public static Process Run(string strFile, string strArguments)
		{
			ProcessStartInfo oInfo = new ProcessStartInfo(strFile, strArguments);
			oInfo.WorkingDirectory = Root;
			oInfo.UseShellExecute = false;
			oInfo.RedirectStandardOutput = true;
			oInfo.RedirectStandardError = true;
			return Process.Start(oInfo);
		}

		public void Dispose()
		{
			// Sends the default kill signal to start.sh's process id, then waits for that process
			// to exit.
			Run("kill", m_oStart.Id.ToString()).WaitForExit();
			m_oStart.WaitForExit();
		}
	}

	public class PagesTests : IClassFixture<WebApplication>
	{
		// one curve, (10,20)-(80,20), 100 x 50
		private static readonly byte[] Line = Encoding.ASCII.GetBytes("0000100020064003200020A145014");
		// a tap at (5,5), then the same line
		private static readonly byte[] TapAndLine = Encoding.ASCII.GetBytes("000020003006400320001050500020A145014");
		private static readonly byte[] NoCurves = Encoding.ASCII.GetBytes("00000000000640032");
		private static readonly byte[] NotSignature = Encoding.ASCII.GetBytes("no signature");
		private readonly WebApplication m_oApp;

		public PagesTests(WebApplication oApp)
		{
			m_oApp = oApp;
		}

		/// <summary>
		/// A null body sends a GET; any other body is sent with UploadData, which POSTs it.
		/// StartsWith lets a Content-Type such as "text/html; charset=utf-8" pass.
		/// </summary>
		private byte[] Send(string strPage, byte[] oBody, string strType)
		{
			WebClient oClient = new WebClient();
			byte[] oData = oBody == null ? oClient.DownloadData(m_oApp.Url + strPage) : oClient.UploadData(m_oApp.Url + strPage, oBody);
			Assert.StartsWith(strType, oClient.ResponseHeaders["Content-Type"]);
			return oData;
		}

		private static Bitmap Picture(byte[] oData)
		{
			return new Bitmap(new MemoryStream(oData));
		}

		private static bool IsBlue(Color c)
		{
			// Blue here means the blue channel beats both red and green by more than 50, rather
			// than an exact colour.
			return c.B - c.R > 50 && c.B - c.G > 50;
		}

		[Fact]
		public void WebSignShowsThePostedSignatureInBlack()
		{
			Bitmap oPicture = Picture(Send("002_WebSign/src/WebSign.aspx", Line, "image/gif"));
			Assert.Equal(new Size(100, 50), oPicture.Size);
			Assert.Equal(Color.Black.ToArgb(), oPicture.GetPixel(40, 20).ToArgb());
			// the GIF's palette holds white as (248,248,248)
			Assert.True(oPicture.GetPixel(40, 30).GetBrightness() > 0.9);

			// A tap before the line must not stop the line from being drawn black at the same
			// spot.
			Bitmap oTapped = Picture(Send("002_WebSign/src/WebSign.aspx", TapAndLine, "image/gif"));
			Assert.Equal(Color.Black.ToArgb(), oTapped.GetPixel(40, 20).ToArgb());
		}

		[Fact]
		public void WebSignShowsErrorOrEmpty()
		{
			// An empty body and a signature with no curves both give a 45 x 15 GIF, but with
			// different bytes.
			byte[] oError = Send("002_WebSign/src/WebSign.aspx", new byte[0], "image/gif");
			byte[] oEmpty = Send("002_WebSign/src/WebSign.aspx", NoCurves, "image/gif");
			Assert.Equal(new Size(45, 15), Picture(oError).Size);
			Assert.Equal(new Size(45, 15), Picture(oEmpty).Size);
			Assert.NotEqual(oError, oEmpty);
		}

		[Fact]
		public void PicSignDrawsTheSignatureInBlueOnCroc()
		{
			// Raw's line lies at y = 11, so on the 300 x 250 JPEG it shows at y = 186 and not at y
			// = 11.
			Bitmap oPicture = Picture(Send("002_WebSign/src/PicSign.aspx", SignatureServerTests.Raw, "image/jpeg"));
			Assert.Equal(new Size(300, 250), oPicture.Size);
			// (10,11)-(80,11), 175 px lower
			Assert.True(IsBlue(oPicture.GetPixel(45, 186)));
			Assert.False(IsBlue(oPicture.GetPixel(45, 11)));

			// TapAndLine's line lies at y = 20, so it shows 175 px lower, at y = 195.
			Assert.True(IsBlue(Picture(Send("002_WebSign/src/PicSign.aspx", TapAndLine, "image/jpeg")).GetPixel(45, 195)));

			// With an empty body the picture has no blue at the spot where the line would be.
			Bitmap oCroc = Picture(Send("002_WebSign/src/PicSign.aspx", new byte[0], "image/jpeg"));
			Assert.False(IsBlue(oCroc.GetPixel(45, 186)));
		}

		[Fact]
		public void WebSignDBStoresOneSignatureAnAddressAndShowsIt()
		{
			// Stores Line for this address and expects the page to point its image at it; the
			// second post then sends Hex16Bit for the same address.
			Assert.Contains("src=\"WebSignDB.aspx?IP=127.0.0.1\"", Encoding.UTF8.GetString(Send("003_WebSignDB/src/WebSignDB.aspx", Line, "text/html")));
			Send("003_WebSignDB/src/WebSignDB.aspx", Encoding.ASCII.GetBytes(SignatureServerTests.Hex16Bit), "text/html");

			// sqlite3 prints the columns joined by '|'. The third column is 1 when a non-empty
			// SignTime was stored.
			Process oQuery = WebApplication.Run("sqlite3", "Signatures.mdb \"SELECT COUNT(*), MAX(SignatureData), LENGTH(MAX(SignTime)) > 0 FROM Signatures WHERE IPAddress='127.0.0.1'\"");
			// One row holding Hex16Bit means the second post replaced the first signature rather
			// than adding a row.
			Assert.Equal("1|" + SignatureServerTests.Hex16Bit + "|1", oQuery.StandardOutput.ReadToEnd().Trim());

			// A GET with IP draws the stored Hex16Bit signature as a 500 x 200 GIF.
			byte[] oData = Send("003_WebSignDB/src/WebSignDB.aspx?IP=127.0.0.1", null, "image/gif");
			Bitmap oStored = Picture(oData);
			Assert.Equal(new Size(500, 200), oStored.Size);
			Assert.Equal(Color.Black.ToArgb(), oStored.GetPixel(10, 11).ToArgb());
			Assert.DoesNotContain("ERROR", Encoding.ASCII.GetString(oData));
		}

		[Fact]
		public void WebSignDBShowsNoImageForBadDataAndAnErrorForAnUnknownAddress()
		{
			// A body that is not a signature gives HTML with no image link; an address with no
			// stored signature gives HTML with the error marker.
			Assert.DoesNotContain("?IP=", Encoding.UTF8.GetString(Send("003_WebSignDB/src/WebSignDB.aspx", NotSignature, "text/html")));
			Assert.Contains("!!!ERROR!!!", Encoding.UTF8.GetString(Send("003_WebSignDB/src/WebSignDB.aspx?IP=127.0.0.2", null, "text/html")));
		}
	}
}
