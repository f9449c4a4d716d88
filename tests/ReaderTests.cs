/*
 * Drives the barcode reader wrapper through its public calls with xUnit facts. Each test opens a
 * reader on the Stubs folder, changes settings, scans a file, bitmap, handle or packed DIB, and
 * then checks the count and the per-result getters. Results are numbered from 1 up to the count
 * the last scan returned, so the getters follow a scan. Settings stay on a reader across scans,
 * which several tests rely on when they change one setting and scan again. Data, TempFolder,
 * TwoSymbologies and Indexed build the inputs from fixture images.
 */
namespace ObmeRel.Tests
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Runtime.InteropServices;
	using Xunit;

	/// <summary>
	/// Each test opens a reader on the stand-ins' folder, as a caller would, and goes through the
	/// wrapper's public calls.
	/// </summary>
	public class ReaderTests
	{
		/// <summary>
		/// Four levels up from the output folder, then stubs/bin; GetFullPath collapses the ".."
		/// segments so the reader gets an absolute root, whose x64 subfolder holds the engine and
		/// the PDF helpers.
		/// </summary>
		static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));

		static string Data(string name)
		{
			// Fixtures are found in a data folder beside the test assembly, not relative to the
			// working directory.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		}

		static string TempFolder()
		{
			// A new Guid per call gives each test its own empty folder, so files such as
			// settings.xml or two.png never collide between tests.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			return folder;
		}

		#region Open a reader, its settings and their XML

		[Fact]
		public void OpensWithRootOrSearchPathAndShowsEngineSettings()
		{
			// Both readers, one with an explicit root and one from the parameterless constructor,
			// are built before the loop, and each is disposed by the using inside it.
			foreach (BarcodeReader reader in new[] { new BarcodeReader(Stubs), new BarcodeReader() })
			{
				using (reader)
				{
					// Only public fields are inspected: each one whose name starts with Read must
					// be a bool that is true on a new reader, so a new Read field defaulting to
					// false fails here.
					foreach (System.Reflection.FieldInfo field in typeof(BarcodeReader).GetFields())
						if (field.Name.StartsWith("Read"))
							Assert.True((bool)field.GetValue(reader), field.Name);
					Assert.True(reader.Photometric);
					Assert.True(reader.MultipleRead);
					Assert.Equal(200, reader.PdfDpi);
				}
			}
		}

		[Fact]
		public void RootWithoutEngineThrows()
		{
			// A fresh folder holds no engine, so the constructor itself throws rather than the
			// first scan.
			Assert.Throws<DllNotFoundException>(() => new BarcodeReader(TempFolder()));
		}

		[Fact]
		public void ExportedSettingsLoadBack()
		{
			string file = Path.Combine(TempFolder(), "settings.xml");
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				reader.ReadCode39 = false;
				reader.MinLength = 7;
				// The export writes flags as 0 or 1 and numbers as text, inside elements named
				// after the settings.
				Assert.True(reader.ExportXMLSettings(file));
				string xml = File.ReadAllText(file);
				Assert.Contains("<ReadCode39>0</ReadCode39>", xml);
				Assert.Contains("<MinLength>7</MinLength>", xml);

				// The values are changed before loading so that the assertions prove
				// LoadXMLSettings restored them.
				reader.ReadCode39 = true;
				reader.MinLength = 2;
				Assert.True(reader.LoadXMLSettings(file));
				Assert.False(reader.ReadCode39);
				Assert.Equal(7, reader.MinLength);
			}
		}

		[Fact]
		public void LoadsXmlFragmentAndRefusesMissingFile()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				// XML text is accepted in place of a path, and the short closing tag still sets
				// MinLength to 5; a missing file returns false and leaves GetLastError nonzero.
				Assert.True(reader.LoadXMLSettings("<MinLength>5</>"));
				Assert.Equal(5, reader.MinLength);
				Assert.False(reader.LoadXMLSettings(Path.Combine(TempFolder(), "none.xml")));
				Assert.NotEqual(0, reader.GetLastError());
			}
		}

		#endregion

		#region Scan image files and read the results

		[Fact]
		public void ScansPngAndReadsResult()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				Assert.Equal(1, reader.ScanBarCode(Data("code128.png")));
				Assert.Equal("ABC-12345", reader.GetBarString(1));
				Assert.Equal("CODE128", reader.GetBarStringType(1));
				Assert.Equal(1, reader.GetBarStringPage(1));
				Assert.Equal(1, reader.GetBarStringDirection(1));
				Rectangle rect = reader.GetBarStringRect(1);
				Assert.True(rect.Width > 0 && rect.Height > 0 && rect.Left >= 0 && rect.Top >= 0);
				Assert.True(rect.Right <= 286 && rect.Bottom <= 100);
				// A successful scan leaves GetLastError at 0.
				Assert.Equal(0, reader.GetLastError());
			}
		}

		/// <summary>
		/// pages.tif and pages.pdf hold a Code128 on their first page and a Code39 on the second.
		/// </summary>
		static void AssertBothPages(BarcodeReader reader, string name)
		{
			// Results come in page order, so result 2 carries page 2.
			Assert.Equal(2, reader.ScanBarCode(Data(name)));
			Assert.Equal("PAGE-1", reader.GetBarString(1));
			Assert.Equal(1, reader.GetBarStringPage(1));
			Assert.Equal("PAGE-2", reader.GetBarString(2));
			Assert.Equal("CODE39", reader.GetBarStringType(2));
			Assert.Equal(2, reader.GetBarStringPage(2));
		}

		[Fact]
		public void ScansEveryTiffPageOrOnlyPageNo()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				AssertBothPages(reader, "pages.tif");

				// The single result is numbered 1 but still reports page 2, so result numbers
				// count per scan while pages count per document.
				reader.PageNo = 2;
				Assert.Equal(1, reader.ScanBarCode(Data("pages.tif")));
				Assert.Equal("PAGE-2", reader.GetBarString(1));
				Assert.Equal(2, reader.GetBarStringPage(1));
			}
		}

		/// <summary>
		/// The Code128 of code128.png at the left and the QR code of qr.png at x = 300, saved as
		/// one PNG.
		/// </summary>
		static string TwoSymbologies()
		{
			string file = Path.Combine(TempFolder(), "two.png");
			// The 440 by 140 canvas fits the Code128 at x = 0 and the QR code at x = 300; Clear
			// paints it white so the uncovered area is not transparent.
			using (Bitmap page = new Bitmap(440, 140))
			using (Graphics g = Graphics.FromImage(page))
			using (Image code128 = Image.FromFile(Data("code128.png")))
			using (Image qr = Image.FromFile(Data("qr.png")))
			{
				g.Clear(Color.White);
				g.DrawImageUnscaled(code128, 0, 0);
				g.DrawImageUnscaled(qr, 300, 0);
				page.Save(file, ImageFormat.Png);
			}
			return file;
		}

		[Fact]
		public void ReadFlagsMultipleReadAndScanRectChooseBarcodes()
		{
			string file = TwoSymbologies();
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				// With the default settings both symbologies are found.
				Assert.Equal(2, reader.ScanBarCode(file));

				reader.ReadQRCode = false;
				Assert.Equal(1, reader.ScanBarCode(file));
				Assert.Equal("CODE128", reader.GetBarStringType(1));

				reader.ReadQRCode = true;
				// With QR reading back on, MultipleRead = false still yields one result although
				// both barcodes qualify.
				reader.MultipleRead = false;
				Assert.Equal(1, reader.ScanBarCode(file));

				reader.MultipleRead = true;
				// The area from x = 290 to 440 covers only the QR code, and Left >= 300 shows that
				// rectangles are given in whole-image coordinates, not relative to the scan area.
				reader.SetScanRect(new Rectangle(290, 0, 150, 140));
				Assert.Equal(1, reader.ScanBarCode(file));
				Assert.Equal("QRCODE", reader.GetBarStringType(1));
				Assert.True(reader.GetBarStringRect(1).Left >= 300);
			}
		}

		[Fact]
		public void ReadsUtf8ValueAndBytes()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				reader.Encoding = 3;
				Assert.Equal(1, reader.ScanBarCode(Data("qr.png")));
				Assert.Equal("Grüße €5 日本", reader.GetBarString(1));

				Assert.Equal(1, reader.ScanBarCode(Data("code128.png")));
				// For ASCII content the raw bytes equal the ASCII encoding of the value.
				Assert.Equal(System.Text.Encoding.ASCII.GetBytes("ABC-12345"), reader.GetBarStringBytes(1));
			}
		}

		[Fact]
		public void MissingFileFails()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				// A failed scan returns -1 instead of throwing and records both an engine error
				// and a system error.
				Assert.Equal(-1, reader.ScanBarCode(Path.Combine(TempFolder(), "none.png")));
				Assert.NotEqual(0, reader.GetLastError());
				Assert.Equal(2, reader.GetLastWinError());
			}
		}

		#endregion

		#region Scan PDF files

		[Fact]
		public void ScansEveryPdfPage()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				AssertBothPages(reader, "pages.pdf");
			}
		}

		[Fact]
		public void PdfWithoutHelpersThrowsWhileImagesScan()
		{
			// The root gets the engine alone: every stand-in in x64 but the PDF helpers
			string root = TempFolder();
			Directory.CreateDirectory(Path.Combine(root, "x64"));
			// Helpers are the x64 files with "pdf" in their name, in any case; the engine is the
			// first file that is not one of them, and it is copied alone.
			string[] helpers = Array.FindAll(Directory.GetFiles(Path.Combine(Stubs, "x64")), f => f.IndexOf("pdf", StringComparison.OrdinalIgnoreCase) >= 0);
			string engine = Array.Find(Directory.GetFiles(Path.Combine(Stubs, "x64")), f => Array.IndexOf(helpers, f) < 0);
			File.Copy(engine, Path.Combine(root, "x64", Path.GetFileName(engine)));
			using (BarcodeReader reader = new BarcodeReader(root))
			{
				// The missing helpers surface only when a PDF is scanned, the message names both
				// of them, and the same reader still scans a PNG afterwards.
				DllNotFoundException e = Assert.Throws<DllNotFoundException>(() => reader.ScanBarCode(Data("pages.pdf")));
				Assert.Equal(2, helpers.Length);
				foreach (string helper in helpers)
					Assert.Contains(Path.GetFileName(helper), e.Message);
				Assert.Equal(1, reader.ScanBarCode(Data("code128.png")));
			}
		}

		#endregion

		#region Scan images in memory

		/// <summary>
		/// An indexed copy of an image file, as the engine reads it: 1 bpp with 0 black and 1
		/// white, or 8 bpp whose palette index is the grey level.
		/// </summary>
		static Bitmap Indexed(string name, PixelFormat format)
		{
			using (Bitmap source = new Bitmap(Data(name)))
			{
				Bitmap bmp = new Bitmap(source.Width, source.Height, format);
				ColorPalette palette = bmp.Palette;
				// Entry 0 is black and entry 1 white at 1 bpp; at 8 bpp entry i is the grey (i, i,
				// i), so an index equals its grey level.
				for (int i = 0; i < palette.Entries.Length; i++)
					palette.Entries[i] = format == PixelFormat.Format1bppIndexed ? (i == 0 ? Color.Black : Color.White) : Color.FromArgb(i, i, i);
				bmp.Palette = palette;
				BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, format);
				// Sized by the stride so that row padding is included; it starts zeroed, which
				// leaves every pixel not set below at index 0, which is black.
				byte[] rows = new byte[bmd.Stride * bmp.Height];
				for (int y = 0; y < bmp.Height; y++)
					for (int x = 0; x < bmp.Width; x++)
					{
						// Only the red channel is read, as the source is grey.
						byte grey = source.GetPixel(x, y).R;
						if (format == PixelFormat.Format8bppIndexed)
							rows[y * bmd.Stride + x] = grey;
						else if (grey > 127)
							rows[y * bmd.Stride + x / 8] |= (byte)(0x80 >> (x % 8));
					}
				// The buffer already follows the locked stride, so one copy fills the whole image.
				Marshal.Copy(rows, 0, bmd.Scan0, rows.Length);
				bmp.UnlockBits(bmd);
				return bmp;
			}
		}

		[Fact]
		public void ScansBitmapsOfEachDepth()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			using (Bitmap png = new Bitmap(Data("code128.png")))
			{
				foreach (Bitmap bmp in new[] { new Bitmap(png), Indexed("code128.png", PixelFormat.Format1bppIndexed), Indexed("code128.png", PixelFormat.Format8bppIndexed) })
				{
					using (bmp)
					{
						Assert.Equal(1, reader.ScanBarCodeFromBitmap(bmp));
						Assert.Equal("ABC-12345", reader.GetBarString(1));
						Assert.Equal(1, reader.GetBarStringPage(1));
					}
				}
			}
		}

		[Fact]
		public void ScansBitmapHandle()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			using (Bitmap bmp = new Bitmap(Data("code128.png")))
			{
				Assert.Equal(1, reader.ScanBarCodeFromBitmap(bmp.GetHbitmap()));
				Assert.Equal("ABC-12345", reader.GetBarString(1));
			}
		}

		[Fact]
		public void ScansPackedDib()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			using (Bitmap bmp = new Bitmap(Data("code128.png")))
			{
				// BITMAPINFOHEADER, then 24 bpp rows bottom-up, each padded to 4 bytes
				BitmapData bmd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
				// Rows are rounded up to 4 bytes: a width of 286 gives 858 bytes, padded to 860.
				int stride = (bmp.Width * 3 + 3) / 4 * 4;
				IntPtr dib = Marshal.AllocHGlobal(40 + stride * bmp.Height);
				// Ten ints make the 40-byte header: size, width, a positive height for bottom-up
				// rows, 1 plane in the low half and 24 bits in the high half of the fourth int, no
				// compression, the image size, then zeros.
				Marshal.Copy(new int[] { 40, bmp.Width, bmp.Height, 1 | (24 << 16), 0, stride * bmp.Height, 0, 0, 0, 0 }, 0, dib, 10);
				byte[] row = new byte[stride];
				for (int y = 0; y < bmp.Height; y++)
				{
					Marshal.Copy(IntPtr.Add(bmd.Scan0, y * bmd.Stride), row, 0, stride);
					// Source row y becomes DIB row Height - 1 - y, because the DIB stores its
					// bottom row first.
					Marshal.Copy(row, 0, IntPtr.Add(dib, 40 + (bmp.Height - 1 - y) * stride), stride);
				}
				bmp.UnlockBits(bmd);
				try
				{
					Assert.Equal(1, reader.ScanBarCodeFromDIB(dib));
					Assert.Equal("ABC-12345", reader.GetBarString(1));
				}
				finally
				{
					// The block is freed in finally, so a failed assertion does not leak it.
					Marshal.FreeHGlobal(dib);
				}
			}
		}

		#endregion

		#region Results as XML and XML jobs

		[Fact]
		public void SavesResults()
		{
			string file = Path.Combine(TempFolder(), "results.xml");
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				Assert.Equal(2, reader.ScanBarCode(Data("pages.tif")));
				// SaveResults writes the results of the last scan, here both pages.
				Assert.True(reader.SaveResults(file));
				string xml = File.ReadAllText(file);
				Assert.Contains("<Value>PAGE-1</Value>", xml);
				Assert.Contains("<Type>CODE128</Type>", xml);
				Assert.Contains("<Value>PAGE-2</Value>", xml);
				Assert.Contains("<Type>CODE39</Type>", xml);
				Assert.Contains("<Page>2</Page>", xml);
			}
		}

		[Fact]
		public void ProcessesXmlJob()
		{
			string folder = TempFolder();
			string input = Path.Combine(folder, "job.xml"), output = Path.Combine(folder, "out.xml");
			// An input path whose length is a multiple of 8 is followed by no zero padding
			input = input.Insert(input.Length - 4, new string('x', (8 - input.Length % 8) % 8));
			// The job turns Code39 off before its files, so the Code39 on page 2 of pages.tif is
			// not read, and the setting stays on the reader afterwards.
			File.WriteAllText(input, "<Job>\n<ReadCode39>0</ReadCode39>\n<File>" + Data("code128.png") + "</File>\n<File>" + Data("pages.tif") + "</File>\n</Job>\n");
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				Assert.True(reader.ProcessXML(input, output));
				string xml = File.ReadAllText(output);
				Assert.Contains("<Value>ABC-12345</Value>", xml);
				Assert.Contains("<Value>PAGE-1</Value>", xml);
				Assert.DoesNotContain("PAGE-2", xml);
				Assert.False(reader.ReadCode39);

				// A missing job file makes ProcessXML return false.
				Assert.False(reader.ProcessXML(Path.Combine(folder, "none.xml"), output));
			}
		}

		#endregion
	}
}
