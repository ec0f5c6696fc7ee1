/*
 * Shows the rendered image and turns key presses into navigation over MainForm's settings. Each
 * key edits MainForm's text fields or its nWorkingBufferImageOffset. Branches that end in return
 * redraw at once through UpdateViewport and keep the working-buffer offset. Branches that end in
 * break fall through to a shared tail that zeroes that offset and calls OnCopyToBuffer. Shift
 * variants mostly scroll inside the working buffer. Plain and Ctrl variants shift the hex
 * Start/End range or the palette fields and then recopy.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using PSVRender;

namespace PeerSpriteViewer
{
	public class ImageForm : System.Windows.Forms.Form
	{
		public System.Windows.Forms.PictureBox ImageViewport;

		/// <summary>
		/// Every value this form reads or changes, including the text fields, the combo selections,
		/// StoredPalettes and the buffer offset, belongs to this MainForm.
		/// </summary>
		private MainForm MForm;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ImageForm(MainForm CallingForm)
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
			this.ImageViewport = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// ImageViewport
			// 
			this.ImageViewport.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.ImageViewport.Location = new System.Drawing.Point(5, 5);
			this.ImageViewport.Name = "ImageViewport";
			this.ImageViewport.Size = new System.Drawing.Size(256, 256);
			this.ImageViewport.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.ImageViewport.TabIndex = 1;
			this.ImageViewport.TabStop = false;
			// 
			// ImageForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 14);
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(264, 264);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.ImageViewport});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Location = new System.Drawing.Point(372, 0);
			this.Name = "ImageForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Image";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Unlisted keys return through default with Handled left false, so they skip both the
		/// redraw and the recopy tail.
		/// </summary>
		private void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int BytesPerLine;

			switch (e.KeyCode)
			{
				case Keys.Up:
					// The step is the pixel width times the BitPlaneBits entry for the selected
					// mode. For example, width 128 and an entry of 4 give a step of 512 bytes.
					BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex];
					if (e.Shift)
					{
						// This clamps at zero: with the offset at 300 and a step of 512, the
						// offset becomes 0. An offset exactly equal to the step also lands on 0.
						if (BytesPerLine < MForm.nWorkingBufferImageOffset)
						{
							MForm.nWorkingBufferImageOffset -= BytesPerLine;
						}
						else
						{
							MForm.nWorkingBufferImageOffset = 0;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else
					{
						// Start and End move by the same amount, so the range length is kept. No
						// lower clamp applies, and a negative result is formatted as its 32-bit
						// two's-complement hex.
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.Down:
					BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex];
					if (e.Shift)
					{
						// This clamps at 0xFFFFFF: with a step of 512 and the offset at 0xFFFE00,
						// the test 0xFFFE00 > 0xFFFE00 fails and the offset is set to 0xFFFFFF.
						if (0x1000000 - BytesPerLine > MForm.nWorkingBufferImageOffset)
						{
							MForm.nWorkingBufferImageOffset += BytesPerLine;
						}
						else
						{
							MForm.nWorkingBufferImageOffset = 0x00FFFFFF;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else
					{
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.Left:
					// Shift+Ctrl moves the buffer offset by a single byte. The plain & on the two
					// bools needs both flags.
					if (e.Shift & e.Control)
					{
						if (MForm.nWorkingBufferImageOffset > 0)
						{
							MForm.nWorkingBufferImageOffset--;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Shift)
					{
						// The step here is the BitPlaneBits entry shifted left by 3, so an entry
						// of 4 gives 32 bytes.
						BytesPerLine = PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3;
						if (BytesPerLine < MForm.nWorkingBufferImageOffset)
						{
							MForm.nWorkingBufferImageOffset -= BytesPerLine;
						}
						else
						{
							MForm.nWorkingBufferImageOffset = 0;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Control)
					{
						// Ctrl alone nudges the whole Start/End range by one byte and then
						// recopies.
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) - 1).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) - 1).ToString("X");
					}
					else
					{
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) - (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3)).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) - (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3)).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.Right:
					if (e.Shift & e.Control)
					{
						if (MForm.nWorkingBufferImageOffset < 0x00FFFFFF)
						{
							MForm.nWorkingBufferImageOffset++;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Shift)
					{
						BytesPerLine = PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3;
						if (0x1000000 - BytesPerLine > MForm.nWorkingBufferImageOffset)
						{
							MForm.nWorkingBufferImageOffset += BytesPerLine;
						}
						else
						{
							MForm.nWorkingBufferImageOffset = 0x00FFFFFF;
						}
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Control)
					{
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + 1).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) + 1).ToString("X");
					}
					else
					{
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3)).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) + (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3)).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.OemOpenBrackets:
					// Because & binds tighter than &&, this reads as (Shift and Ctrl) and RBG
					// mode. Shift+Ctrl outside RBG mode falls into the Shift branch and changes
					// the width by 8.
					if (e.Shift & e.Control && PSV.IsRBGMode((BitPlanes)MForm.BitPlanesCombo.SelectedIndex))
					{
						// The Shift variants change only the width and redraw. They leave EndText
						// as it was and skip the recopy.
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) - 1).ToString();
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Shift)
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) - 8).ToString();
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Control && PSV.IsRBGMode((BitPlanes)MForm.BitPlanesCombo.SelectedIndex))
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) - 1).ToString();
						// The new image size in bytes is width × height × (entry << 3) >> 6. With
						// a new width of 120, height 128 and entry 4, that is 120·128·32/64 =
						// 7680, so End becomes Start + 0x1E00.
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.EndText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					else
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) - 8).ToString();
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.EndText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.OemCloseBrackets:
					// This mirrors OemOpenBrackets with +1 and +8 in place of -1 and -8, including
					// the same operator precedence and the same handling of EndText.
					if (e.Shift & e.Control && PSV.IsRBGMode((BitPlanes)MForm.BitPlanesCombo.SelectedIndex))
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) + 1).ToString();
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Shift)
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) + 8).ToString();
						MForm.UpdateViewport();
						e.Handled = true;
						return;
					}
					else if (e.Control && PSV.IsRBGMode((BitPlanes)MForm.BitPlanesCombo.SelectedIndex))
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) + 1).ToString();
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.EndText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					else
					{
						MForm.PixelWidthText.Text = (int.Parse(MForm.PixelWidthText.Text) + 8).ToString();
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.EndText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.PageUp:
					if (e.Control)
					{
						// Ctrl+PageUp jumps the range back by a fixed 0x8000 bytes, whatever the
						// image settings are.
						BytesPerLine = 0x8000;
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
					}
					else
					{
						// Without Ctrl, the page is one full image, computed with the same byte
						// formula the bracket keys use.
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) - BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				case Keys.PageDown:
					if (e.Control)
					{
						BytesPerLine = 0x8000;
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					else
					{
						BytesPerLine = int.Parse(MForm.PixelWidthText.Text) * int.Parse(MForm.PixelHeightText.Text) * (PSV.BitPlaneBits[MForm.BitPlanesCombo.SelectedIndex] << 3) >> 6;
						MForm.StartText.Text = (int.Parse(MForm.StartText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
						MForm.EndText.Text = (int.Parse(MForm.EndText.Text, NumberStyles.AllowHexSpecifier) + BytesPerLine).ToString("X");
					}
					e.Handled = true;
					break;

				// Ctrl+Z calls MainForm's zoom-out handler and plain Z calls zoom-in. Both then
				// fall into the recopy tail.
				case Keys.Z:
					if (e.Control)
					{
						MForm.OnZoomOut(null, EventArgs.Empty);
					}
					else
					{
						MForm.OnZoomIn(null, EventArgs.Empty);
					}
					e.Handled = true;
					break;

				case Keys.Oemcomma:
					// nPalette is declared in this section but stays in scope for the whole
					// switch, so the OemPeriod case reuses it after assigning it.
					byte nPalette, PalSize = byte.Parse(MForm.PaletteSizeText.Text);
					if (e.Control)
					{
						// Ctrl cycles the shift value from PaletteShiftText downward through
						// 0..PalSize-1, wrapping from 0 to PalSize-1.
						nPalette = byte.Parse(MForm.PaletteShiftText.Text, NumberStyles.HexNumber);
						if (nPalette == 0)
						{
							nPalette = (byte)(PalSize - 1);
						}
						else
						{
							nPalette--;
						}
						MForm.PaletteShiftText.Text = nPalette.ToString("X");
					}
					else
					{
						nPalette = byte.Parse(MForm.PaletteText.Text, NumberStyles.HexNumber);
						if (nPalette == 0)
						{
							// The last palette index is StoredPalettes.Length / (PalSize × 2) − 1.
							// For example, a length of 512 and PalSize 16 give 512 / 32 − 1 = 15.
							nPalette = (byte)(MForm.StoredPalettes.Length / (PalSize << 1) - 1);
						}
						else
						{
							nPalette--;
						}
						MForm.PaletteText.Text = nPalette.ToString("X");
					}
					// The palette is applied before the break, so a palette change also zeroes the
					// buffer offset and recopies.
					MForm.OnChangePalette(null, EventArgs.Empty);
					e.Handled = true;
					break;

				case Keys.OemPeriod:
					// BytesPerLine is reused here to hold the palette size parsed from
					// PaletteSizeText.
					BytesPerLine = byte.Parse(MForm.PaletteSizeText.Text);
					if (e.Control)
					{
						nPalette = byte.Parse(MForm.PaletteShiftText.Text, NumberStyles.HexNumber);
						if (nPalette == BytesPerLine - 1)
						{
							nPalette = 0;
						}
						else
						{
							nPalette++;
						}
						MForm.PaletteShiftText.Text = nPalette.ToString("X");
					}
					else
					{
						nPalette = byte.Parse(MForm.PaletteText.Text, NumberStyles.HexNumber);
						// After the last palette (15 in the 512/16 example), the index wraps back
						// to 0.
						if (nPalette == MForm.StoredPalettes.Length / (BytesPerLine << 1) - 1)
						{
							nPalette = 0;
						}
						else
						{
							nPalette++;
						}
						MForm.PaletteText.Text = nPalette.ToString("X");
					}
					MForm.OnChangePalette(null, EventArgs.Empty);
					e.Handled = true;
					break;

				default:
					return;
			}
			// Only the break paths reach this point. Zeroing the offset before OnCopyToBuffer
			// makes the view start at the top of the freshly copied range.
			MForm.nWorkingBufferImageOffset = 0;
			MForm.OnCopyToBuffer(null, EventArgs.Empty);

			return;
		}
	}
}
