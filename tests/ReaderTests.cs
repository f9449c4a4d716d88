namespace ObmeRel.Tests
{
	using System;
	using System.IO;
	using Xunit;

	public class ReaderTests
	{
		static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));

		[Fact]
		public void Opens()
		{
			using (BarcodeReader reader = new BarcodeReader(Stubs))
			{
				Assert.True(reader.ReadCode128);
				Assert.Equal(-1, reader.ScanBarCode("/tmp/td/t.png"));
			}
		}
	}
}
