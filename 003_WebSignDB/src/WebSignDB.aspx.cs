/*
 * Serves and stores handwritten signatures in an Access database, one row per client address. A
 * request carrying an IP query value reads that row's stored picture and streams it back as a GIF.
 * Any other request hands the request body to SignatureServer. If that succeeds, the page replaces
 * the caller's row with the signature string and a GIF of the picture, then points Image1 back at
 * this page for that address. One connection is opened per request and closed on every exit path.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Data.OleDb;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using WELRONEX.WebSignature;

namespace WebSignDB
{
	public class WebSignDB : System.Web.UI.Page
	{
	  protected System.Web.UI.WebControls.Image Image1;

	  protected void Page_Load(object sender, System.EventArgs e)
	  {
      // The database path is resolved from the page's own virtual location, two folders up.
      string dbFile = Server.MapPath("../../Signatures.mdb");
      string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;"
        + "Data Source=" + dbFile; 
 
      OleDbConnection connection = null;
      try {
        connection = new OleDbConnection(connectionString);
        connection.Open();

        OleDbCommand command = new OleDbCommand();
        command.Connection = connection;
        string IP = Request.QueryString["IP"];
        if (null != IP && 0 < IP.Length) {
          // we are being asked for the signature image
          command.CommandText = "SELECT SignaturePicture FROM Signatures WHERE IPAddress=?";
          // OLE DB binds "?" placeholders by position, so parameters must be added in the same
          // order as they appear in the SQL.
          command.Parameters.Add("IPAddress", OleDbType.Char).Value = IP;
          // ExecuteScalar returns the first column of the first matching row, here the stored GIF
          // bytes.
          MemoryStream stream = new MemoryStream((byte []) command.ExecuteScalar());
          System.Drawing.Image image = System.Drawing.Image.FromStream(stream);
          Response.CacheControl = "no-cache";
          Response.ContentType = "image/gif";
          Response.Clear();
          Response.ClearContent();
          image.Save(Response.OutputStream, ImageFormat.Gif);
          image.Dispose();
          // Response.End stops the page by throwing ThreadAbortException, which the first catch
          // absorbs.
          Response.End();
          return;
        }

        // else signing: so go capture signature
        SignatureServer server = new SignatureServer();
        if (server.SetSignature(Request.InputStream))  {
          IP = Request.Params["REMOTE_ADDR"];
          command.CommandText = "DELETE FROM Signatures WHERE IPAddress=?";
          // This IP parameter stays on the reused command, so it also fills the first placeholder
          // of the INSERT below.
          command.Parameters.Add("IPAddress", OleDbType.Char).Value = IP;
          command.ExecuteNonQuery();

          command.CommandText = "INSERT INTO Signatures (IPAddress, SignTime, SignatureData, "
            + "SignaturePicture) VALUES (?,?,?,?)";
          command.Parameters.Add("SignTime", OleDbType.Date).Value = DateTime.Now;
          command.Parameters.Add("SignatureData", OleDbType.Char).Value = server.SignatureString;
          // save image into memory stream
          MemoryStream stream = new MemoryStream();
          server.Picture.Save(stream, ImageFormat.Gif);
          command.Parameters.Add("SignaturePicture", OleDbType.VarBinary).Value = stream.ToArray();
          command.ExecuteNonQuery();

          // The browser's later request for this URL takes the image branch above.
          Image1.ImageUrl = "WebSignDB.aspx?IP=" + IP;
        }
      }
      catch (System.Threading.ThreadAbortException) {
        // Response.End() ends the page by aborting its thread: no error
      }
      catch (Exception ex) {
        Response.Write("<H3 style=\"color:red\"> !!!ERROR!!! " + ex.Message + "</H3>");
        Response.End();
      }
      finally {
        // Runs after either catch too, so a Response.End still releases the connection.
        if (null != connection) connection.Close();
      }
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
	  }
	  #endregion
	}
}
