namespace WebSign
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Imaging;

	public class PicSign : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			Image pic = Image.FromFile(Server.MapPath("croc.bmp"));
			Graphics gr = Graphics.FromImage(pic);

			if(Request.ContentLength > 0)
			{
				Point[][] pts = null;
				Size sz = new Size();
			
				BinaryReader rdr = new BinaryReader(Request.InputStream);
				int nCurves = WebSign.ReadPoints(rdr, ref pts, ref sz);
				
				if(nCurves > 0)
				{
					for(int i = 0; i < nCurves; i++)
					{
						for(int j = 0; j < pts[i].GetLength(0); j++)
						{
							// Moves each point 175 pixels down so the signature sits lower on the
							// background; a point read as (10, 5) is drawn at (10, 180).
							pts[i][j].Y += 175;
						}
						// DrawLines needs at least two points, so single-point curves are skipped.
						if(pts[i].Length > 1) gr.DrawLines(Pens.Blue, pts[i]);
					}
				}
			}

			gr.Dispose();
			Response.ContentType = "image/jpeg";

			Response.Clear();
			Response.ClearContent();
			pic.Save(Response.OutputStream, ImageFormat.Jpeg);
			pic.Dispose();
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
