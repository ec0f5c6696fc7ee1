/*
 * Exports and re-imports one compressed block of the ROM held by MainForm. The user picks a file
 * with the ellipsis button, types a hex address, then presses Decompress or Recompress. Both
 * handlers rebase the address, require it to lie strictly between 0x200 and 0x400200, and build a
 * CompressionDataVar using the routine chosen in MainForm's DecompCombo. Decompress sends ROM
 * bytes through it into the file; Recompress sends the file's bytes back into MForm.RomData at
 * that offset.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.IO;
using PSVRender;

namespace PeerSpriteViewer
{
	public class CompressForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Label label14;
		/// <summary>
		/// Both handlers read this as hex, and uint.Parse throws on empty or non-hex text.
		/// MaxLength caps it at six digits.
		/// </summary>
		public System.Windows.Forms.TextBox DecAddrText;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button button2;
		private PeerSpriteViewer.EllipsisButton button3;
		private System.Windows.Forms.OpenFileDialog FilenameDialog;
		private MainForm MForm;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CompressForm(MainForm CallingForm)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			MForm = CallingForm;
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
			this.DecAddrText = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.label14 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.button2 = new System.Windows.Forms.Button();
			this.button3 = new PeerSpriteViewer.EllipsisButton();
			this.FilenameDialog = new System.Windows.Forms.OpenFileDialog();
			this.SuspendLayout();
			// 
			// DecAddrText
			// 
			this.DecAddrText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.DecAddrText.Location = new System.Drawing.Point(77, 8);
			this.DecAddrText.MaxLength = 6;
			this.DecAddrText.Multiline = true;
			this.DecAddrText.Name = "DecAddrText";
			this.DecAddrText.Size = new System.Drawing.Size(91, 17);
			this.DecAddrText.TabIndex = 0;
			this.DecAddrText.Text = "0";
			this.DecAddrText.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(176, 6);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(76, 20);
			this.button1.TabIndex = 1;
			this.button1.Text = "Decompress";
			this.button1.Click += new System.EventHandler(this.OnDecompress);
			// 
			// label14
			// 
			this.label14.BackColor = System.Drawing.SystemColors.Window;
			this.label14.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label14.Location = new System.Drawing.Point(8, 8);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(67, 17);
			this.label14.TabIndex = 39;
			this.label14.Text = "Address";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label1
			// 
			this.label1.BackColor = System.Drawing.SystemColors.Window;
			this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(8, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(67, 17);
			this.label1.TabIndex = 41;
			this.label1.Text = "Filename";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// button2
			// 
			this.button2.Location = new System.Drawing.Point(176, 26);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(76, 20);
			this.button2.TabIndex = 42;
			this.button2.Text = "Recompress";
			this.button2.Click += new System.EventHandler(this.OnRecompress);
			// 
			// button3
			// 
			this.button3.Location = new System.Drawing.Point(114, 27);
			this.button3.Name = "button3";
			this.button3.Size = new System.Drawing.Size(16, 17);
			this.button3.TabIndex = 43;
			this.button3.Text = "...";
			this.button3.Click += new System.EventHandler(this.OnFile);
			// 
			// FilenameDialog
			// 
			this.FilenameDialog.CheckFileExists = false;
			this.FilenameDialog.DefaultExt = "bin";
			this.FilenameDialog.Filter = "All Files(*.*)|*.*";
			this.FilenameDialog.Title = "Select filename";
			// 
			// CompressForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(260, 52);
			this.Controls.Add(this.button3);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label14);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.DecAddrText);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "CompressForm";
			this.ShowInTaskbar = false;
			this.Text = "Compression";
			this.ResumeLayout(false);

		}

		private void OnDecompress(object sender, System.EventArgs e)
		{
			// Nothing happens before a file is picked through OnFile.
			if (FilenameDialog.FileName.Length == 0)
			{
				return;
			}
			Cursor = Cursors.WaitCursor;

			uint GraphicsOffset = uint.Parse(DecAddrText.Text, NumberStyles.HexNumber);
			// Addresses above 0xC00000 are rebased to file offsets past the 512-byte header by
			// subtracting 0xC00000 and adding 0x200, so C08000 becomes 8200.
			if (GraphicsOffset > 0xC00000)
			{
				GraphicsOffset -= 0xBFFE00;
			}
			// Both bounds are exclusive, so 0x200 itself and 0x400200 are rejected. An offset
			// outside the range does nothing except restore the cursor.
			if (GraphicsOffset > 512 && GraphicsOffset < 0x400200)
			{
				CompressionDataVar c = new CompressionDataVar();
				c.nDecRoutine = (CompressionRoutines)MForm.DecompCombo.SelectedIndex;
				c.nSrcOff = GraphicsOffset;
				c.SrcBuffer = MForm.RomData;
				c.WorkingBuffer = new byte[65536];
				c.DecompressData();

				// FileMode.Create replaces any existing file. The byte count written is whatever
				// nDecompressedSize holds after DecompressData.
				FileStream fs = File.Open(FilenameDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
				BinaryWriter bw = new BinaryWriter(fs);
				bw.Write(c.WorkingBuffer, 0, (int)c.nDecompressedSize);

				bw.Flush();
				fs.Flush();
				bw.Close();
				fs.Close();
			}

			Cursor = Cursors.Default;
		}

		private void OnRecompress(object sender, System.EventArgs e)
		{
			if (FilenameDialog.FileName.Length == 0)
			{
				return;
			}
			Cursor = Cursors.WaitCursor;

			uint GraphicsOffset = uint.Parse(DecAddrText.Text, NumberStyles.HexNumber);
			if (GraphicsOffset > 0xC00000)
			{
				GraphicsOffset -= 0xBFFE00;
			}
			if (GraphicsOffset > 512 && GraphicsOffset < 0x400200)
			{
				CompressionDataVar c = new CompressionDataVar();
				c.nDecRoutine = (CompressionRoutines)MForm.DecompCombo.SelectedIndex;
				// The roles swap here: the ROM becomes the working buffer and nWorkOff the write
				// position, while the file's bytes become the source.
				c.nWorkOff = GraphicsOffset;
				c.WorkingBuffer = MForm.RomData;

				// FileMode.Open needs an existing file, although the dialog (CheckFileExists
				// false) also accepts a new name.
				FileStream fs = File.Open(FilenameDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
				BinaryReader br = new BinaryReader(fs);
				c.SrcBuffer = br.ReadBytes((int)fs.Length);
				br.Close();
				fs.Close();

				c.nDecompressedSize = (uint)c.SrcBuffer.Length;
				c.RecompressData();
			}

			Cursor = Cursors.Default;
		}

		private void OnFile(object sender, System.EventArgs e)
		{
			FilenameDialog.ShowDialog();
		}
	}
}
