namespace ObmeRel.Example
{
	using System;

	/// <summary>
	/// Opens a reader on the engine's folder, scans each file named after it and prints every
	/// barcode found, or why a file could not be scanned.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: Example.exe <engine folder> <file> [<file> ...]");
				return 2;
			}

			using (BarcodeReader reader = new BarcodeReader(args[0]))
			{
				for (int i = 1; i < args.Length; i++)
				{
					int count;
					try
					{
						count = reader.ScanBarCode(args[i]);
					}
					catch (DllNotFoundException e)
					{
						Console.WriteLine("{0}: {1}", args[i], e.Message);
						continue;
					}

					if (count < 0)
					{
						Console.WriteLine("{0}: cannot be scanned, error {1} (system error {2})", args[i], reader.GetLastError(), reader.GetLastWinError());
						continue;
					}

					Console.WriteLine("{0}: {1} barcode(s)", args[i], count);
					for (int n = 1; n <= count; n++)
						Console.WriteLine("  page {0}  {1}  {2}  {3}", reader.GetBarStringPage(n), reader.GetBarStringType(n), reader.GetBarString(n), reader.GetBarStringRect(n));
				}
			}
			return 0;
		}
	}
}
