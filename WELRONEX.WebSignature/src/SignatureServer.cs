using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;

namespace WELRONEX.WebSignature
{
	/// <summary>
	/// Web Signature server-side control
	/// Add this control into your project so that
	/// Visual Studio can recognise the control and properties
	/// </summary>
	public class SignatureServer : Component
	{
	    /// <summary>
		/// Internal storage of the unpadded signature data
		/// </summary>
		private System.Drawing.Point[][] m_oCurves;
	    private System.Drawing.Size m_oSize = new Size(0, 0);

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

        public SignatureServer(System.ComponentModel.IContainer container)
        {
            ///
            /// Required for Windows.Forms Class Composition Designer support
            ///
            container.Add(this);
            InitializeComponent();
        }


		public SignatureServer()
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion


		/// <summary>
		/// Utility to convert a byte into a 2-char hex string
		/// </summary>
		protected static string StrHex(byte val)
		{
			char c = (char)('0' + (val >> 4));
			if (c > '9') c += (char)(0x07);
			string str = "";
			str += c;
			c = (char)('0' + (val & 0xF));
			if (c > '9') c += (char)(0x07);
			str += c;
			return str;
		}

		/// <summary>
		/// Utility to convert an int value into a 2 or 4-char hex string
		/// (depending on the value of the bLong flag)
		/// </summary>
		protected static string ValToStr(int val, bool bLong)
		{
			string str = StrHex((byte)(val & 0xFF));
			if (bLong) str = StrHex((byte)((val >> 8) & 0xFF)) + str;
			return str;
		}

		protected static byte ReadHex(BinaryReader rdr)
		{
			byte h = (byte)(rdr.ReadByte() - '0');
			if (h > 9) h -= 0x07;
			byte l = (byte)(rdr.ReadByte() - '0');
			if (l > 9) l -= 0x07;
			return (byte)((h << 4) | (l));
		}

		/// <summary>
		/// Submit flags
		/// </summary>
		[FlagsAttribute]
		public enum ESubmitFlags : byte
		{
			/// <summary>
			/// Data are in binary
			/// </summary>
			WSF_BINARYDATA = 0x10,

			/// <summary>
			/// Data are in string format
			/// </summary>
			WSF_STRINGFORMAT = 0x20,

			/// <summary>
			/// Data are in 16-bit format
			/// </summary>
			WSF_LONGDATA = 0x40,

			/// <summary>
			/// Capturing control is set on 'use original size' mode
			/// </summary>
			WSF_ORIGINALSIZE = 1
		}

		protected static int ReadData(BinaryReader rdr, ESubmitFlags bFlags)
		{
			int data = 0;
			if ((bFlags & ESubmitFlags.WSF_STRINGFORMAT) != 0)
			{
				data = ReadHex(rdr);
				if ((bFlags & ESubmitFlags.WSF_LONGDATA) != 0)
				{
					data <<= 8;
					data |= ReadHex(rdr);
				}
			}
			else if ((bFlags & ESubmitFlags.WSF_LONGDATA) != 0)
			{
				data = rdr.ReadUInt16();
			}
			else
			{
				data = rdr.ReadByte();
			}
			return data;
		}

		public override string ToString()
		{
			return SignatureString;
		}

		/// <summary>
		/// Signature in string format
		/// </summary>
		public string SignatureString
		{
			get
			{
				if (NumCurves <= 0) return null;

				// use 16 bits signature when coordinates exceed 255 in width or height
				bool bUse16Bits = (m_oSize.Width > 255) || (m_oSize.Height > 255);
				int nCurves = NumCurves;
				string str = bUse16Bits ? "`" : "0";	// special chars for signature format
				str += ValToStr(NumCurves, true);
				str += ValToStr(NumPoints, true);
				str += ValToStr(m_oSize.Width, true);
				str += ValToStr(m_oSize.Height, true);
				for (int nCurve = 0; nCurve < nCurves; nCurve++)
				{
					int nPoints = m_oCurves[nCurve].Length;
					str += ValToStr(nPoints, true);
					for (int nPoint = 0; nPoint < nPoints; nPoint++)
					{
						str += ValToStr(m_oCurves[nCurve][nPoint].X, bUse16Bits);
						str += ValToStr(m_oCurves[nCurve][nPoint].Y, bUse16Bits);
					}
				}
				return str;
			}

			set
			{
				SetSignature(value);
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public object SignatureData
		{
			get
			{
				return m_oCurves;
			}

			set
			{
				if (value is Stream)
					SetSignature((Stream)value);
				else if (value is BinaryReader)
					SetSignature((BinaryReader)value);
				else if (value is Point[][])
					SetSignature((Point[][])value);
				else if (value is string)
					SetSignature((string)value);
			}
		}

		public int NumCurves
		{
			get
			{
				if (m_oCurves == null) return 0;
				return m_oCurves.Length;
			}
		}

		public int NumPoints
		{
			get
			{
				int nPoints = 0;
				int nCurve = NumCurves;
				while (nCurve-->0)
					if (m_oCurves[nCurve] != null)
						nPoints += m_oCurves[nCurve].Length;
				return nPoints;
			}
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Size Size
		{
			get
			{
				return m_oSize;
			}
			set
			{
				m_oSize = value;
			}
		}

		public Size CalculateSize()
		{
			Size size = new Size(0, 0);
			if ((m_oCurves != null) && (m_oCurves.Length > 0))
			{
				int nCurves = m_oCurves.Length;
				while (nCurves-->0)
				{
					int nPoints = m_oCurves[nCurves].Length;
					for (int nPoint = 0; nPoint < nPoints; nPoint++)
					{
						System.Drawing.Point pt = m_oCurves[nCurves][nPoint];
						if (pt.X > size.Width) size.Width = pt.X;
						if (pt.Y > size.Height) size.Height = pt.Y;
					}
				}
				size.Width += 1;
				size.Height += 1;
			}
			return size;
		}

		public bool SetSignature(Point[][] ptsData)
		{
			m_oCurves = ptsData;
			m_oSize = CalculateSize();
			return m_oCurves != null && m_oCurves.Length > 0;
		}

		public bool SetSignature(string strData)
		{
			int nLen = (strData == null) ? 0 : strData.Length;
			if (nLen <= 0) return false;
			byte[] buffer = new byte[nLen];
			for (int nChar = 0; nChar < nLen; nChar++)
				buffer[nChar] = (byte)(strData[nChar]);
			return SetSignature(new MemoryStream(buffer));
		}

		public bool SetSignature(Stream stmData)
		{
			return SetSignature(new BinaryReader(stmData));
		}

		public bool SetSignature(BinaryReader rdr)
		{
			if (rdr == null) return false;
			int nCurve = 0;
			Point[][] oCurves = null;
			try
			{
				ESubmitFlags bFlags = (ESubmitFlags)rdr.ReadByte();
				ESubmitFlags bLocalFlags = bFlags | ESubmitFlags.WSF_LONGDATA;
				int nCurves = ReadData(rdr, bLocalFlags);
				int nPoints = ReadData(rdr, bLocalFlags);
				m_oSize.Width  = ReadData(rdr, bLocalFlags);
				m_oSize.Height = ReadData(rdr, bLocalFlags);
				m_oCurves = oCurves = new Point[nCurves][];
				for (int i = 0; i < nCurves; i++)
				{
					int numPoints = ReadData(rdr, bLocalFlags);
					if (numPoints > 0)
					{
						m_oCurves[nCurve] = new Point[numPoints];
						for (int j = 0; j < numPoints; j++)
						{
							m_oCurves[nCurve][j].X = ReadData(rdr, bFlags);
							m_oCurves[nCurve][j].Y = ReadData(rdr, bFlags);
						}
						nPoints -= numPoints;
						nCurve++;
					}
				}
				if (nCurve < nCurves) Array.Resize(ref m_oCurves, nCurve);
				if (nPoints != 0) nCurve = -1;
			}
			catch
			{
				// keep only the curves that were read completely
				if (oCurves != null && nCurve >= 0) Array.Resize(ref m_oCurves, nCurve);
				nCurve = -1;
			}
			return nCurve > 0;
		}

		public Bitmap Picture
		{
			get 
			{
				if ((m_oSize.Width <= 0) || (m_oSize.Height <= 0) || (NumCurves <= 0)) return null;
				Bitmap oBitmap = new Bitmap(m_oSize.Width, m_oSize.Height);
				Graphics oGraphics = Graphics.FromImage(oBitmap);
				oGraphics.FillRectangle(System.Drawing.Brushes.White, 0, 0, m_oSize.Width, m_oSize.Height);
				int nCurves = NumCurves;
				for (int i=0 ; i<nCurves ; i++)
					if ((m_oCurves[i] != null) && (m_oCurves[i].Length > 1))
						oGraphics.DrawLines(System.Drawing.Pens.Black, m_oCurves[i]);
				oGraphics.Dispose();

				return oBitmap;
			}
		}
	}
}
