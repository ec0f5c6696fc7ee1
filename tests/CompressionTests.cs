using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PeerSpriteViewer;
using PSVRender;
using Xunit;

namespace PeerSpriteViewer.Tests
{
	public class CompressionTests : IDisposable
	{
		private readonly ViewerTests Viewer = new ViewerTests();
		private readonly CompressForm Dialog;
		private readonly string RomName;

		/// <summary>
		/// Direct copy ABC, byte fill xxx, word fill pqpq, increasing fill 10 11 12, repeat of 4
		/// from output address 1, then a long-header byte fill of 40 z.
		/// </summary>
		private static readonly byte[] Stream = { 0x02, 0x41, 0x42, 0x43, 0x22, 0x78, 0x43, 0x70, 0x71, 0x62, 0x10, 0x83, 0x00, 0x01, 0xE4, 0x27, 0x7A, 0xFF };
		private static readonly byte[] Unpacked = new byte[] { 0x41, 0x42, 0x43, 0x78, 0x78, 0x78, 0x70, 0x71, 0x70, 0x71, 0x10, 0x11, 0x12, 0x42, 0x43, 0x78, 0x78 }
			.Concat(Enumerable.Repeat((byte)0x7A, 40)).ToArray();

		/// <summary>
		/// Tools > Compression... on a ROM that holds Stream at file offset 8200 (SNES C08000).
		/// </summary>
		public CompressionTests()
		{
			byte[] Rom = new byte[0x10000];
			Stream.CopyTo(Rom, 0x8200);
			RomName = ViewerTests.TempFile(Rom);
			Viewer.Main.OpenRom(RomName);
			Viewer.Main.Menu.MenuItems[1].MenuItems[0].PerformClick();
			Dialog = Application.OpenForms.OfType<CompressForm>().Single();
		}

		public void Dispose()
		{
			Dialog.Close();
			Viewer.Dispose();
		}

		private void Click(string Address, string FileName, string Button)
		{
			Dialog.DecAddrText.Text = Address;
			((OpenFileDialog)typeof(CompressForm).GetField("FilenameDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Dialog)).FileName = FileName;
			((Button)Dialog.Controls[Button]).PerformClick();
		}

		[Theory]
		[InlineData("C08000", true)]
		[InlineData("8200", true)]
		[InlineData("200", false)]
		public void DecompressWritesTheUnpackedBytesOfAnAddressOrFileOffset(string Address, bool bWritten)
		{
			string FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Click(Address, FileName, "button1");
			Assert.Equal(bWritten, File.Exists(FileName));
			if (bWritten)
			{
				Assert.Equal(Unpacked, File.ReadAllBytes(FileName));
			}
		}

		[Fact]
		public void RecompressPacksAFileIntoTheRomThatSaveRomKeeps()
		{
			byte[] Plain = new byte[3000];
			new Random(1).NextBytes(Plain);
			string FileName = ViewerTests.TempFile(Plain);
			Click("8200", FileName, "button2");
			Viewer.Main.Menu.MenuItems[0].MenuItems[1].PerformClick();
			Viewer.Main.OpenRom(RomName);
			File.Delete(FileName);
			Click("C08000", FileName, "button1");
			Assert.Equal(Plain, File.ReadAllBytes(FileName));
		}

		[Theory]
		[InlineData("button1")]
		[InlineData("button2")]
		public void DecompressAndRecompressDoNothingBeforeAFileIsChosen(string Button)
		{
			byte[] Rom = (byte[])Viewer.Main.RomData.Clone();
			Dialog.DecAddrText.Text = "C08000";
			((Button)Dialog.Controls[Button]).PerformClick();
			Assert.Equal(Cursors.Default, Dialog.Cursor);
			Assert.Equal(Rom, Viewer.Main.RomData);
		}

		/// <summary>
		/// The dark pixels inside the face: the caption, wherever it was drawn.
		/// </summary>
		private static string DarkPixels(Bitmap Image)
		{
			string Dark = "";
			for (int y = 2; y < Image.Height - 2; y++)
			{
				for (int x = 2; x < Image.Width - 2; x++)
				{
					Dark += Image.GetPixel(x, y).GetBrightness() < 0.3 ? "#" : ".";
				}
			}
			return Dark;
		}

		[Fact]
		public void EllipsisButtonDrawsItsCaptionOneRightAndThreeDown()
		{
			Dialog.Show();
			Control Button = Dialog.Controls["button3"];
			Button.Refresh();
			Application.DoEvents();
			Bitmap Shot = new Bitmap(Button.Width, Button.Height), Expected = new Bitmap(Button.Width, Button.Height);
			Graphics.FromImage(Shot).CopyFromScreen(Button.PointToScreen(Point.Empty), Point.Empty, Button.Size);
			Graphics Draw = Graphics.FromImage(Expected);
			Draw.Clear(Button.BackColor);
			Draw.DrawString(Button.Text, Button.Font, Brushes.Black, 1, 3);
			Assert.Contains("#", DarkPixels(Shot));
			Assert.Equal(DarkPixels(Expected), DarkPixels(Shot));
		}

		[Fact]
		public void DecompressDataReadsEveryCommandAtTheGivenOffsets()
		{
			CompressionDataVar c = new CompressionDataVar();
			c.SrcBuffer = new byte[] { 0x99 }.Concat(Stream).ToArray();
			c.nSrcOff = 1;
			c.WorkingBuffer = new byte[100];
			c.nWorkOff = 5;
			c.DecompressData();
			Assert.Equal((uint)Unpacked.Length, c.nDecompressedSize);
			Assert.Equal(Unpacked, c.WorkingBuffer.Skip(5).Take(Unpacked.Length));
		}

		/// <summary>
		/// Runs and repeats past the 1024-byte limit of one chunk, and bytes that neither fits.
		/// </summary>
		[Fact]
		public void RecompressDataRoundTripsAndPacks()
		{
			byte[] Plain = new byte[5000];
			new Random(2).NextBytes(Plain);
			Array.Clear(Plain, 100, 2000);
			Array.Copy(Plain, 2100, Plain, 3500, 1500);
			CompressionDataVar c = new CompressionDataVar();
			c.SrcBuffer = Plain;
			c.nDecompressedSize = (uint)Plain.Length;
			c.WorkingBuffer = new byte[8000];
			c.nWorkOff = 7;
			c.RecompressData();
			CompressionDataVar d = new CompressionDataVar();
			d.SrcBuffer = c.WorkingBuffer;
			d.nSrcOff = 7;
			d.WorkingBuffer = new byte[8000];
			d.DecompressData();
			Assert.Equal(Plain, d.WorkingBuffer.Take((int)d.nDecompressedSize));
			Assert.True(Array.LastIndexOf(c.WorkingBuffer, (byte)0xFF) < 7 + 2000);
		}
	}
}
