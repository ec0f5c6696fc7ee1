using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PeerSpriteViewer;
using PSVRender;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeerSpriteViewer.Tests
{
	public class ViewerTests : IDisposable
	{
		internal readonly MainForm Main = new MainForm();
		internal readonly ImageForm Image;

		/// <summary>
		/// The program's own start: a shown MainForm and the ImageForm that it shows, with a ROM of
		/// zeros but for byte 0x200 = 0x80 (pixel 0,0 of the tile there is 1).
		/// </summary>
		public ViewerTests()
		{
			Main.Show();
			Image = (ImageForm)Main.OwnedForms[0];
			byte[] Rom = new byte[0x10000];
			Rom[0x200] = 0x80;
			Main.OpenRom(TempFile(Rom));
		}

		public void Dispose()
		{
			Main.Close();
		}

		internal static string TempFile(byte[] Data)
		{
			string Name = Path.GetTempFileName();
			File.WriteAllBytes(Name, Data);
			return Name;
		}

		internal void Key(Keys KeyData)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(KeyEventArgs) }, null)
				.Invoke(Image, new object[] { new KeyEventArgs(KeyData) });
		}

		private Bitmap Shown
		{
			get { return (Bitmap)Image.ImageViewport.Image; }
		}

		private int Pixel(int x, int y)
		{
			return Shown.GetPixel(x, y).ToArgb();
		}

		private static int Grey(int nValue)
		{
			int nLevel = nValue * 31 / 15 * 8;
			return Color.FromArgb(nLevel, nLevel, nLevel).ToArgb();
		}

		[Fact]
		public void StartShowsBothWindowsWithTheDefaultView()
		{
			Assert.True(Image.Visible);
			Assert.True(Main.Width < Image.Left);
			Assert.Equal(new Size(128, 128), Shown.Size);
			Assert.Equal(BitPlanes.e4bpp, (BitPlanes)Main.BitPlanesCombo.SelectedIndex);
		}

		[Fact]
		public void CopyDrawsTheRangeInTheChosenFormat()
		{
			Main.StartText.Text = "200";
			Main.EndText.Text = "210";
			Main.BitPlanesCombo.SelectedIndex = (int)BitPlanes.e2bpp;
			Main.PixelWidthText.Text = "8";
			Main.PixelHeightText.Text = "16";
			Main.OnCopyToBuffer(this, EventArgs.Empty);
			Assert.Equal(Grey(1), Pixel(0, 0));
			Assert.Equal(Grey(0), Pixel(1, 0));
			Assert.Equal(Grey(0), Pixel(0, 8));
		}

		[Fact]
		public void RangeKeysMoveStartAndEndAndReload()
		{
			Assert.Equal(Grey(0), Pixel(0, 0));
			Key(Keys.Down);
			Assert.Equal(new[] { "200", "2200" }, new[] { Main.StartText.Text, Main.EndText.Text });
			Assert.Equal(Grey(1), Pixel(0, 0));
			Key(Keys.Right | Keys.Control);
			Key(Keys.Left);
			Assert.Equal("1E1", Main.StartText.Text);
			Key(Keys.PageDown);
			Assert.Equal("21E1", Main.StartText.Text);
			Key(Keys.PageUp | Keys.Control);
			Assert.Equal((0x21E1 - 0x8000).ToString("X"), Main.StartText.Text);
			Assert.Equal(Grey(0), Pixel(0, 0));
		}

		[Fact]
		public void ShiftKeysMoveInsideTheCopiedData()
		{
			Key(Keys.Down | Keys.Shift);
			Assert.Equal(0x200, Main.nWorkingBufferImageOffset);
			Assert.Equal("0", Main.StartText.Text);
			Assert.Equal(Grey(1), Pixel(0, 0));
			Key(Keys.Left | Keys.Shift | Keys.Control);
			Assert.Equal(0x1FF, Main.nWorkingBufferImageOffset);
			Key(Keys.Up | Keys.Shift);
			Assert.Equal(0, Main.nWorkingBufferImageOffset);
		}

		[Fact]
		public void BracketsChangeTheWidthAndTheRange()
		{
			Key(Keys.OemCloseBrackets);
			Assert.Equal(new[] { "136", "2200" }, new[] { Main.PixelWidthText.Text, Main.EndText.Text });
			Key(Keys.OemOpenBrackets | Keys.Shift);
			Assert.Equal(new[] { "128", "2200" }, new[] { Main.PixelWidthText.Text, Main.EndText.Text });
			Assert.Equal(128, Shown.Width);
			Main.BitPlanesCombo.SelectedIndex = (int)BitPlanes.eRBG15;
			Key(Keys.OemCloseBrackets | Keys.Control);
			Assert.Equal(new[] { "129", "8100" }, new[] { Main.PixelWidthText.Text, Main.EndText.Text });
			Key(Keys.OemOpenBrackets | Keys.Shift | Keys.Control);
			Assert.Equal(128, Shown.Width);
		}

		[Fact]
		public void PaletteKeysPickPaletteAndShiftFromAnOpenedPalette()
		{
			// 32 colours: colour i has red i.
			byte[] Colors = new byte[64];
			for (int i = 0; i < 32; i++)
			{
				Colors[i << 1] = (byte)i;
			}
			Main.OpenPalette(TempFile(Colors));
			Main.StartText.Text = "200";
			Main.OnCopyToBuffer(this, EventArgs.Empty);
			Assert.Equal(Color.FromArgb(8, 0, 0).ToArgb(), Pixel(0, 0));
			Key(Keys.Oemcomma);
			Assert.Equal("1", Main.PaletteText.Text);
			Assert.Equal(Color.FromArgb(17 * 8, 0, 0).ToArgb(), Pixel(0, 0));
			for (int i = 0; i < 11; i++)
			{
				Key(Keys.OemPeriod | Keys.Control);
			}
			Assert.Equal("B", Main.PaletteShiftText.Text);
			Assert.Equal(Color.FromArgb(28 * 8, 0, 0).ToArgb(), Pixel(0, 0));
			// Value 1 of palette 1 shifted by 15 is colour 32, which wraps to colour 0.
			Main.PaletteShiftText.Text = "F";
			((Button)Main.Controls["PaletteButton"]).PerformClick();
			Assert.Equal(Color.Black.ToArgb(), Pixel(0, 0));
			Key(Keys.Oemcomma | Keys.Control);
			Key(Keys.OemPeriod);
			Assert.Equal(new[] { "E", "0" }, new[] { Main.PaletteShiftText.Text, Main.PaletteText.Text });
			Assert.Equal(Color.FromArgb(15 * 8, 0, 0).ToArgb(), Pixel(0, 0));
		}

		[Fact]
		public void ZoomDoublesUpToEightAndHalvesDownToOne()
		{
			Key(Keys.Z);
			Assert.Equal(256, Shown.Width);
			Assert.Equal(Shown.GetPixel(0, 0), Shown.GetPixel(1, 1));
			((Button)Main.Controls["ZoomInButton"]).PerformClick();
			Key(Keys.Z);
			Key(Keys.Z);
			Assert.Equal(1024, Shown.Width);
			Key(Keys.Z | Keys.Control);
			((Button)Main.Controls["ZoomOutButton"]).PerformClick();
			Key(Keys.Z | Keys.Control);
			Key(Keys.Z | Keys.Control);
			Assert.Equal(new Size(128, 128), Shown.Size);
		}

		/// <summary>
		/// One bit set in a 16x16 image read with an identity palette: which pixel gets which value.
		/// </summary>
		[Theory]
		[InlineData(BitPlanes.e1bpp, 3, 0, 3, 1)]
		[InlineData(BitPlanes.e2bpp, 7, 0, 3, 2)]
		[InlineData(BitPlanes.e3bpp, 19, 0, 3, 4)]
		[InlineData(BitPlanes.e4bpp, 23, 0, 3, 8)]
		[InlineData(BitPlanes.e8bpp, 55, 0, 3, 128)]
		[InlineData(BitPlanes.e8bpp, 64 + 1, 15, 0, 2)]
		[InlineData(BitPlanes.e2bpp, 32 + 14, 7, 15, 1)]
		public void TileFormatsFollowTheSnesBitplaneLayout(BitPlanes Format, int nByte, int x, int y, int nValue)
		{
			byte[] Data = new byte[1024];
			Data[nByte] = (byte)(x == 0 ? 0x80 : 0x01);
			int[] Palette = new int[256];
			for (int i = 0; i < 256; i++)
			{
				Palette[i] = i;
			}
			int[] Pixels = PSV.Render(Data, 0, Format, 16, 16, Palette);
			Assert.Equal(nValue, Pixels[y * 16 + x]);
			Assert.Single(Array.FindAll(Pixels, v => v != 0));
		}

		[Fact]
		public void RbgModeReadsLittleEndianColoursWithoutTiles()
		{
			byte[] Data = { 0xFF, 0x1F, 0x00, 0xE0, 0x03, 0x00, 0x7C };
			int[] Pixels = PSV.Render(Data, 1, BitPlanes.eRBG15, 3, 1, null);
			Assert.Equal(new[] { Color.FromArgb(248, 0, 0).ToArgb(), Color.FromArgb(0, 248, 0).ToArgb(), Color.FromArgb(0, 0, 248).ToArgb() }, Pixels);
		}
	}
}
