using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PSVRender;

namespace PeerSpriteViewer
{
	/// <summary>
	/// Main window: holds the ROM, the range and format to view, and the palettes, and draws the
	/// copied range into its ImageForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.TextBox StartText;
		public System.Windows.Forms.TextBox EndText;
		public System.Windows.Forms.TextBox PixelWidthText;
		public System.Windows.Forms.TextBox PixelHeightText;
		public System.Windows.Forms.TextBox PaletteText;
		public System.Windows.Forms.TextBox PaletteShiftText;
		public System.Windows.Forms.TextBox PaletteSizeText;
		public System.Windows.Forms.ComboBox BitPlanesCombo;
		public System.Windows.Forms.ComboBox DecompCombo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Button CopyButton;
		private System.Windows.Forms.Button PaletteButton;
		private System.Windows.Forms.Button ZoomInButton;
		private System.Windows.Forms.Button ZoomOutButton;
		private System.Windows.Forms.MainMenu MainMenu;
		private System.Windows.Forms.MenuItem FileMenu;
		private System.Windows.Forms.MenuItem OpenRomItem;
		private System.Windows.Forms.MenuItem SaveRomItem;
		private System.Windows.Forms.MenuItem OpenPaletteItem;
		private System.Windows.Forms.MenuItem ExitItem;
		private System.Windows.Forms.MenuItem ToolsMenu;
		private System.Windows.Forms.MenuItem CompressionItem;
		private System.Windows.Forms.OpenFileDialog RomDialog;
		private System.Windows.Forms.OpenFileDialog PaletteDialog;

		/// <summary>
		/// The whole ROM file, header included, and the file it came from.
		/// </summary>
		public byte[] RomData = new byte[0];
		private string RomFileName;
		/// <summary>
		/// Raw SNES colours; at start a grey ramp that repeats every 16 colours.
		/// </summary>
		public byte[] StoredPalettes = new byte[512];
		/// <summary>
		/// Where in WorkingBuffer the image starts.
		/// </summary>
		public int nWorkingBufferImageOffset;
		private byte[] WorkingBuffer = new byte[0];
		private int[] WorkingPalette = new int[256];
		private int nZoom = 1;
		private ImageForm IForm;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			for (int i = 0; i < StoredPalettes.Length >> 1; i++)
			{
				int nLevel = (i & 15) * 31 / 15;
				int nColor = nLevel | nLevel << 5 | nLevel << 10;
				StoredPalettes[i << 1] = (byte)nColor;
				StoredPalettes[(i << 1) + 1] = (byte)(nColor >> 8);
			}
			IForm = new ImageForm(this);
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new MainForm());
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

		private void InitializeComponent()
		{
			this.StartText = new System.Windows.Forms.TextBox();
			this.EndText = new System.Windows.Forms.TextBox();
			this.PixelWidthText = new System.Windows.Forms.TextBox();
			this.PixelHeightText = new System.Windows.Forms.TextBox();
			this.PaletteText = new System.Windows.Forms.TextBox();
			this.PaletteShiftText = new System.Windows.Forms.TextBox();
			this.PaletteSizeText = new System.Windows.Forms.TextBox();
			this.BitPlanesCombo = new System.Windows.Forms.ComboBox();
			this.DecompCombo = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.CopyButton = new System.Windows.Forms.Button();
			this.PaletteButton = new System.Windows.Forms.Button();
			this.ZoomInButton = new System.Windows.Forms.Button();
			this.ZoomOutButton = new System.Windows.Forms.Button();
			this.MainMenu = new System.Windows.Forms.MainMenu();
			this.FileMenu = new System.Windows.Forms.MenuItem();
			this.OpenRomItem = new System.Windows.Forms.MenuItem();
			this.SaveRomItem = new System.Windows.Forms.MenuItem();
			this.OpenPaletteItem = new System.Windows.Forms.MenuItem();
			this.ExitItem = new System.Windows.Forms.MenuItem();
			this.ToolsMenu = new System.Windows.Forms.MenuItem();
			this.CompressionItem = new System.Windows.Forms.MenuItem();
			this.RomDialog = new System.Windows.Forms.OpenFileDialog();
			this.PaletteDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 17);
			this.label1.Text = "Start";
			// 
			// StartText
			// 
			this.StartText.Location = new System.Drawing.Point(58, 8);
			this.StartText.Name = "StartText";
			this.StartText.Size = new System.Drawing.Size(80, 20);
			this.StartText.TabIndex = 0;
			this.StartText.Text = "0";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(146, 11);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 17);
			this.label2.Text = "End";
			// 
			// EndText
			// 
			this.EndText.Location = new System.Drawing.Point(196, 8);
			this.EndText.Name = "EndText";
			this.EndText.Size = new System.Drawing.Size(80, 20);
			this.EndText.TabIndex = 1;
			this.EndText.Text = "2000";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 35);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 17);
			this.label3.Text = "Width";
			// 
			// PixelWidthText
			// 
			this.PixelWidthText.Location = new System.Drawing.Point(58, 32);
			this.PixelWidthText.Name = "PixelWidthText";
			this.PixelWidthText.Size = new System.Drawing.Size(80, 20);
			this.PixelWidthText.TabIndex = 2;
			this.PixelWidthText.Text = "128";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(146, 35);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(48, 17);
			this.label4.Text = "Height";
			// 
			// PixelHeightText
			// 
			this.PixelHeightText.Location = new System.Drawing.Point(196, 32);
			this.PixelHeightText.Name = "PixelHeightText";
			this.PixelHeightText.Size = new System.Drawing.Size(80, 20);
			this.PixelHeightText.TabIndex = 3;
			this.PixelHeightText.Text = "128";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 59);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(48, 17);
			this.label5.Text = "Format";
			// 
			// BitPlanesCombo
			// 
			this.BitPlanesCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.BitPlanesCombo.Items.AddRange(new object[] {
																"1 bpp",
																"2 bpp",
																"3 bpp",
																"4 bpp",
																"8 bpp",
																"RBG15"});
			this.BitPlanesCombo.Location = new System.Drawing.Point(58, 56);
			this.BitPlanesCombo.Name = "BitPlanesCombo";
			this.BitPlanesCombo.Size = new System.Drawing.Size(80, 21);
			this.BitPlanesCombo.TabIndex = 4;
			this.BitPlanesCombo.SelectedIndex = (int)BitPlanes.e4bpp;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(146, 59);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(48, 17);
			this.label6.Text = "Routine";
			// 
			// DecompCombo
			// 
			this.DecompCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.DecompCombo.Items.AddRange(new object[] {
															 "LZ2"});
			this.DecompCombo.Location = new System.Drawing.Point(196, 56);
			this.DecompCombo.Name = "DecompCombo";
			this.DecompCombo.Size = new System.Drawing.Size(80, 21);
			this.DecompCombo.TabIndex = 5;
			this.DecompCombo.SelectedIndex = (int)CompressionRoutines.eLZ2;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(8, 83);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(48, 17);
			this.label7.Text = "Palette";
			// 
			// PaletteText
			// 
			this.PaletteText.Location = new System.Drawing.Point(58, 80);
			this.PaletteText.Name = "PaletteText";
			this.PaletteText.Size = new System.Drawing.Size(80, 20);
			this.PaletteText.TabIndex = 6;
			this.PaletteText.Text = "0";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(146, 83);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(48, 17);
			this.label8.Text = "Shift";
			// 
			// PaletteShiftText
			// 
			this.PaletteShiftText.Location = new System.Drawing.Point(196, 80);
			this.PaletteShiftText.Name = "PaletteShiftText";
			this.PaletteShiftText.Size = new System.Drawing.Size(80, 20);
			this.PaletteShiftText.TabIndex = 7;
			this.PaletteShiftText.Text = "0";
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(8, 107);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(48, 17);
			this.label9.Text = "Pal. size";
			// 
			// PaletteSizeText
			// 
			this.PaletteSizeText.Location = new System.Drawing.Point(58, 104);
			this.PaletteSizeText.Name = "PaletteSizeText";
			this.PaletteSizeText.Size = new System.Drawing.Size(80, 20);
			this.PaletteSizeText.TabIndex = 8;
			this.PaletteSizeText.Text = "16";
			// 
			// CopyButton
			// 
			this.CopyButton.Location = new System.Drawing.Point(8, 136);
			this.CopyButton.Name = "CopyButton";
			this.CopyButton.Size = new System.Drawing.Size(64, 23);
			this.CopyButton.TabIndex = 9;
			this.CopyButton.Text = "Copy";
			this.CopyButton.Click += new System.EventHandler(this.OnCopyToBuffer);
			// 
			// PaletteButton
			// 
			this.PaletteButton.Location = new System.Drawing.Point(76, 136);
			this.PaletteButton.Name = "PaletteButton";
			this.PaletteButton.Size = new System.Drawing.Size(64, 23);
			this.PaletteButton.TabIndex = 10;
			this.PaletteButton.Text = "Palette";
			this.PaletteButton.Click += new System.EventHandler(this.OnChangePalette);
			// 
			// ZoomInButton
			// 
			this.ZoomInButton.Location = new System.Drawing.Point(144, 136);
			this.ZoomInButton.Name = "ZoomInButton";
			this.ZoomInButton.Size = new System.Drawing.Size(64, 23);
			this.ZoomInButton.TabIndex = 11;
			this.ZoomInButton.Text = "Zoom In";
			this.ZoomInButton.Click += new System.EventHandler(this.OnZoomIn);
			// 
			// ZoomOutButton
			// 
			this.ZoomOutButton.Location = new System.Drawing.Point(212, 136);
			this.ZoomOutButton.Name = "ZoomOutButton";
			this.ZoomOutButton.Size = new System.Drawing.Size(64, 23);
			this.ZoomOutButton.TabIndex = 12;
			this.ZoomOutButton.Text = "Zoom Out";
			this.ZoomOutButton.Click += new System.EventHandler(this.OnZoomOut);
			// 
			// MainMenu
			// 
			this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.FileMenu,
																					 this.ToolsMenu});
			this.FileMenu.Text = "&File";
			this.FileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					 this.OpenRomItem,
																					 this.SaveRomItem,
																					 this.OpenPaletteItem,
																					 this.ExitItem});
			this.OpenRomItem.Text = "&Open ROM...";
			this.OpenRomItem.Click += new System.EventHandler(this.OnOpenRom);
			this.SaveRomItem.Text = "&Save ROM";
			this.SaveRomItem.Click += new System.EventHandler(this.OnSaveRom);
			this.OpenPaletteItem.Text = "Open &Palette...";
			this.OpenPaletteItem.Click += new System.EventHandler(this.OnOpenPalette);
			this.ExitItem.Text = "E&xit";
			this.ExitItem.Click += new System.EventHandler(this.OnExit);
			this.ToolsMenu.Text = "&Tools";
			this.ToolsMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					  this.CompressionItem});
			this.CompressionItem.Text = "&Compression...";
			this.CompressionItem.Click += new System.EventHandler(this.OnCompression);
			// 
			// RomDialog
			// 
			this.RomDialog.Filter = "SNES ROMs(*.smc;*.sfc)|*.smc;*.sfc|All Files(*.*)|*.*";
			this.RomDialog.Title = "Open ROM";
			// 
			// PaletteDialog
			// 
			this.PaletteDialog.Filter = "All Files(*.*)|*.*";
			this.PaletteDialog.Title = "Open palette";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(284, 167);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.label1, this.StartText, this.label2, this.EndText,
																		   this.label3, this.PixelWidthText, this.label4, this.PixelHeightText,
																		   this.label5, this.BitPlanesCombo, this.label6, this.DecompCombo,
																		   this.label7, this.PaletteText, this.label8, this.PaletteShiftText,
																		   this.label9, this.PaletteSizeText, this.CopyButton, this.PaletteButton,
																		   this.ZoomInButton, this.ZoomOutButton});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Location = new System.Drawing.Point(0, 0);
			this.MaximizeBox = false;
			this.Menu = this.MainMenu;
			this.Name = "MainForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Sprite Viewer";
			this.Load += new System.EventHandler(this.OnMainFormLoad);
			this.ResumeLayout(false);

		}

		private void OnMainFormLoad(object sender, System.EventArgs e)
		{
			IForm.Show(this);
			OnChangePalette(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reads the whole file, header included, then copies and draws.
		/// </summary>
		public void OpenRom(string FileName)
		{
			RomData = File.ReadAllBytes(FileName);
			RomFileName = FileName;
			OnCopyToBuffer(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reads a raw run of SNES colours into StoredPalettes, then rebuilds the palette.
		/// </summary>
		public void OpenPalette(string FileName)
		{
			StoredPalettes = File.ReadAllBytes(FileName);
			OnChangePalette(this, EventArgs.Empty);
		}

		private void OnOpenRom(object sender, System.EventArgs e)
		{
			if (RomDialog.ShowDialog() == DialogResult.OK)
			{
				OpenRom(RomDialog.FileName);
			}
		}

		private void OnSaveRom(object sender, System.EventArgs e)
		{
			if (RomFileName != null)
			{
				File.WriteAllBytes(RomFileName, RomData);
			}
		}

		private void OnOpenPalette(object sender, System.EventArgs e)
		{
			if (PaletteDialog.ShowDialog() == DialogResult.OK)
			{
				OpenPalette(PaletteDialog.FileName);
			}
		}

		private void OnExit(object sender, System.EventArgs e)
		{
			Close();
		}

		private void OnCompression(object sender, System.EventArgs e)
		{
			new CompressForm(this).Show();
		}

		/// <summary>
		/// Copies RomData[Start, End) into the working buffer; bytes outside RomData read as 0.
		/// </summary>
		public void OnCopyToBuffer(object sender, System.EventArgs e)
		{
			int nStart = int.Parse(StartText.Text, NumberStyles.AllowHexSpecifier);
			WorkingBuffer = new byte[int.Parse(EndText.Text, NumberStyles.AllowHexSpecifier) - nStart];
			for (int i = 0; i < WorkingBuffer.Length; i++)
			{
				if (nStart + i >= 0 && nStart + i < RomData.Length)
				{
					WorkingBuffer[i] = RomData[nStart + i];
				}
			}
			UpdateViewport();
		}

		/// <summary>
		/// Pixel value v takes stored colour (palette × size + shift + v), wrapping at the number
		/// of colours that StoredPalettes holds.
		/// </summary>
		public void OnChangePalette(object sender, System.EventArgs e)
		{
			int nBase = int.Parse(PaletteText.Text, NumberStyles.HexNumber) * int.Parse(PaletteSizeText.Text) + int.Parse(PaletteShiftText.Text, NumberStyles.HexNumber);
			int nColors = StoredPalettes.Length >> 1;
			for (int v = 0; v < WorkingPalette.Length; v++)
			{
				WorkingPalette[v] = PSV.SnesColor(StoredPalettes, ((nBase + v) % nColors) << 1);
			}
			UpdateViewport();
		}

		public void OnZoomIn(object sender, System.EventArgs e)
		{
			if (nZoom < 8)
			{
				nZoom <<= 1;
			}
			UpdateViewport();
		}

		public void OnZoomOut(object sender, System.EventArgs e)
		{
			if (nZoom > 1)
			{
				nZoom >>= 1;
			}
			UpdateViewport();
		}

		/// <summary>
		/// Draws the working buffer from nWorkingBufferImageOffset on, scaled by the zoom, into
		/// the image window.
		/// </summary>
		public void UpdateViewport()
		{
			int nWidth = int.Parse(PixelWidthText.Text), nHeight = int.Parse(PixelHeightText.Text);
			int[] Pixels = PSV.Render(WorkingBuffer, nWorkingBufferImageOffset, (BitPlanes)BitPlanesCombo.SelectedIndex, nWidth, nHeight, WorkingPalette);
			int nScaledWidth = nWidth * nZoom;
			Bitmap Image = new Bitmap(nScaledWidth, nHeight * nZoom, PixelFormat.Format32bppArgb);
			int[] Scaled = new int[nScaledWidth * Image.Height];
			for (int i = 0; i < Scaled.Length; i++)
			{
				Scaled[i] = Pixels[i / nScaledWidth / nZoom * nWidth + i % nScaledWidth / nZoom];
			}
			BitmapData Data = Image.LockBits(new Rectangle(0, 0, Image.Width, Image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(Scaled, 0, Data.Scan0, Scaled.Length);
			Image.UnlockBits(Data);
			if (IForm.ImageViewport.Image != null)
			{
				IForm.ImageViewport.Image.Dispose();
			}
			IForm.ImageViewport.Image = Image;
			IForm.ImageViewport.Size = new Size(Image.Width + 4, Image.Height + 4);
		}
	}
}
