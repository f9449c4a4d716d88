/*
 * Wraps a native barcode-recognition engine, loading it and its PDF/TIFF helper libraries at
 * construction and creating one engine instance that every later call goes through. The public
 * fields mirror the engine's settings. They are filled from the engine once at construction, then
 * pushed back in full before each scan or XML call, and the XML calls read them back afterwards.
 * Results of the last scan are then read by index through the GetBarString family. Dispose
 * destroys the instance and unloads every library it loaded, so the object cannot be used after
 * that.
 */
namespace ObmeRel
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Owns a native engine instance and several loaded modules, so it implements the dispose
	/// pattern with a finalizer as a fallback when callers never call Dispose.
	/// </summary>
	public class BarcodeReader : IDisposable
	{
		/// <summary>
		/// Every public field below is a managed copy of one engine setting. Changing a field has
		/// no effect until the next call that runs SetProperties, such as a scan or an XML
		/// operation.
		/// </summary>
		public int LineJump;
		public int MinOccurrence;
		public int PrefOccurrence;
		public bool MultipleRead;
		public bool MedianFilter;
		public int NoiseReduction;
		public bool Despeckle;
		public int QuietZoneSize;
		public int SkewTolerance;
		public int PageNo;
		public bool ReadCode39;
		public bool ReadCode93;
		public bool ReadCode128;
		public bool ReadCode25;
		public bool ReadCode25ni;
		public bool AllowDuplicateValues;
		public bool ReadEAN8;
		public bool ReadEAN13;
		public bool ReadUPCA;
		public bool ReadUPCE;
		public bool ReadCodabar;
		public bool ReadPatchCodes;
		public bool ShowCheckDigit;
		public bool Code39NeedStartStop;

		public bool UseOverSampling;

		public int ScanDirection;
		public bool ConvertUPCEToEAN13;
		public int MinLength;
		public int MaxLength;
		public int ColorThreshold;
		public int MinSeparation;

		public bool Code39Checksum;
		public bool ExtendedCode39;
		public bool ErrorCorrection;
		public bool ReadNumeric;
		/// <summary>
		/// Pattern, TifSplitPath, LicenseKey and TifSplitMode are sent to the engine by
		/// SetProperties but never read back by GetProperties, so they keep whatever value the
		/// caller last assigned.
		/// </summary>
		public string Pattern;
		public string TifSplitPath;
		public int TifSplitMode;
		public int MinSpaceBarWidth;
		public bool LicensedCopy;
		public bool ReadPDF417;
		public bool Photometric;

		public string message;

		public int PdfBpp;
		public int PdfDpi;
		public string build;
		public int SkewLineJump;
		public int GammaCorrection;

		/// <summary>
		/// When this is 3, GetBarString decodes results as UTF-8; every other value uses the ANSI
		/// decoding.
		/// </summary>
		public int Encoding;

		public bool Code25Checksum;
		public bool ReadMicroPDF417;
		public int ShortCode128MinLength;
		public bool ReadShortCode128;
		public string LicenseKey;
		public bool ConvertPDFToTIF;
		public bool ReadDataMatrix;
		public bool ReadQRCode;
		public bool ReadDatabar;
		public bool PdfImageOnly;
		public int DatabarOptions;
		public int ColorProcessingLevel;
		public int PdfImageExtractOptions;
		public int PdfImageRasterOptions;
		public bool UseFastScan;
		public bool BarcodesAtTopOfPage;
		public int FastScanLineJump;
		public int MaxBarcodesPerPage;
		public bool SkewedDatamatrix;
		/// <summary>
		/// TimeOut is the only numeric setting passed to the engine as a full int. The others are
		/// cut to short.
		/// </summary>
		public int TimeOut;
		public bool SkewedLinear;
		public int ReportUnreadBarcodes;
		public int ShowCodabarStartStop;

		/// <summary>
		/// Engine instance handle from mtCreateBarcodeInstance. It is passed as the first argument
		/// of every instance call and released in Dispose.
		/// </summary>
		private IntPtr hBarcode;
		/// <summary>
		/// Module handle from loading the engine library explicitly from the chosen folder, so that
		/// later calls by bare library name can resolve to the module already loaded. It is freed
		/// in Dispose.
		/// </summary>
		private IntPtr hSoftekBarcodeDLL;

		/// <summary>
		/// Used by StrToByteArray for every path and string sent to the engine. Dispose sets it to
		/// null.
		/// </summary>
		private System.Text.UTF8Encoding encoding;

		/// <summary>
		/// Set on the first pass through Dispose, so that a second call or the finalizer only
		/// writes a trace line.
		/// </summary>
		private bool disposed;
		/// <summary>
		/// Parallel to pdfLibs by index. An entry stays IntPtr.Zero when that library was skipped
		/// for the process bitness or failed to load, and Dispose frees only the nonzero entries.
		/// </summary>
		private IntPtr[] pdfLibsHandles;
		private IntPtr[] optPdfLibsHandles;
		
		#region Extern Methods

		/// <summary>
		/// Creation and destruction are paired: one instance is made in initBarcodeReader and
		/// destroyed in Dispose.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtCreateBarcodeInstance();

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtDestroyBarcodeInstance(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetBitmapResolution(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetBitmapResolution(IntPtr hBarcode, short newValue);


		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetDebugTraceFile(IntPtr hBarcode);

		/// <summary>
		/// String setters here take NUL-terminated byte arrays produced by StrToByteArray, not .NET
		/// strings.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtSetDebugTraceFile(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] lpszNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtSetLicenseKey(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] lpszNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetLicenseKey(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetLineJumpA(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetLineJumpA(IntPtr hBarcode, short nNewValue);


		[DllImport("softekbarcode.dll")]
		static extern double mtGetLowerRatio(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern double mtSetLowerRatio(IntPtr hBarcode, double newValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetMinOccurrence(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMinOccurrence(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetMultipleRead(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetMultipleRead(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetNoiseReduction(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetNoiseReduction(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPageNo(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPageNo(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPrefOccurrence(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPrefOccurrence(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetQuietZoneSize(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetQuietZoneSize(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetRotation(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetRotation(IntPtr hBarcode, short nNewValue);


		[DllImport("softekbarcode.dll")]
		static extern double mtGetUpperRatio(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern double mtSetUpperRatio(IntPtr hBarcode, double newValue);


		/// <summary>
		/// Returns a pointer to a NUL-terminated string held by the engine. GetBarString and
		/// GetBarStringBytes read it but never free it.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetBarString(IntPtr hBarcode, short index);

		/// <summary>
		/// The file path arrives as UTF-8 bytes. initBarcodeReader loads a setting named
		/// FilePathEncoding with value 1 so that the engine reads paths that way.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern short mtScanBarCode(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] file);


		[DllImport("softekbarcode.dll")]
		static extern short mtSetPDFTool(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] pdfTool);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetPDFTool(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtScanBarCodeFromDIB(IntPtr hBarcode, IntPtr hDIB);

		[DllImport("softekbarcode.dll")]
		static extern short mtScanBarCodeFromBitmap(IntPtr hBarcode, IntPtr hBitmap);

		/// <summary>
		/// The parameters correspond to the fields of the Win32 BITMAP structure, so a locked pixel
		/// buffer can be scanned without creating a GDI object.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern short mtScanBarCodeFromBitmapA(IntPtr hBarcode, int bmType, int bmWidth, int bmHeight, int bmWidthBytes, int bmPlanes, int bmBitsPixel, IntPtr bmBits);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCode39(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCode39(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadEAN13(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadEAN13(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadEAN8(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadEAN8(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadUPCA(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadUPCA(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadUPCE(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadUPCE(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetShowCheckDigit(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetShowCheckDigit(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetBarStringType(IntPtr hBarcode, short index);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCode128(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCode128(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadShortCode128(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadShortCode128(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetCode39NeedStartStop(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetCode39NeedStartStop(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetColorThreshold(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetColorThreshold(IntPtr hBarcode, short nNewValue);

		/// <summary>
		/// These per-result queries take the result index as a short, as mtGetBarString does.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern int mtGetBarStringPage(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetBarStringTlx(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetBarStringTly(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetBarStringBrx(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetBarStringBry(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCode25(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCode25(IntPtr hBarcode, bool bNewValue);

		/// <summary>
		/// Takes the rectangle's right and bottom edges rather than width and height, plus a
		/// mapping mode passed through unchanged.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern bool mtSetScanRectA(IntPtr hBarcode, int TopLeftX, int TopLeftY, int BottomRightX, int BottomRightY, short MappingMode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadPatchCodes(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadPatchCodes(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetUseOverSampling(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetUseOverSampling(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetScanDirection(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetScanDirection(IntPtr hBarcode, short sNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetMinLength(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMinLength(IntPtr hBarcode, short sNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetShortCode128MinLength(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetShortCode128MinLength(IntPtr hBarcode, short sNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetMaxLength(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMaxLength(IntPtr hBarcode, short sNewValue);


		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtSetTifSplitPath(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] lpszNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetTifSplitPath(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtSetTifSplitValues(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] lpszNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetTifSplitValues(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetTifSplitMode(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetTifSplitMode(IntPtr hBarcode, short sNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCodabar(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCodabar(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetBarStringDirection(IntPtr hBarcode, short nBarCode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetConvertUPCEToEAN13(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetConvertUPCEToEAN13(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtScanBarCodeFromBitmapDump(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] strFilePath);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetSkewTolerance(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetSkewTolerance(IntPtr hBarcode, short sNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCode25ni(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCode25ni(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetPhotometric(IntPtr hBarcode, bool bPhotometric);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetPhotometric(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetAllowDuplicateValues(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetAllowDuplicateValues(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetDespeckle(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetDespeckle(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetMinSeparation(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMinSeparation(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetBarCodeConfidence(IntPtr hBarcode, short nBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetExtendedCode39(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetExtendedCode39(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetCode39Checksum(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetCode39Checksum(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetErrorCorrection(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetErrorCorrection(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadNumeric(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadNumeric(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtSetPattern(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] lpszNewValue);

		[DllImport("softekbarcode.dll")]
		static extern IntPtr mtGetPattern(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPdfBpp(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPdfBpp(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPdfDpi(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPdfDpi(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMinSpaceBarWidth(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetMinSpaceBarWidth(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadPDF417(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadPDF417(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadMicroPDF417(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadMicroPDF417(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetMedianFilter(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetMedianFilter(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern int mtSaveResults(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] filePath);

		/// <summary>
		/// The silent flag is forwarded as is. The public overloads without it pass true.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern int mtLoadXMLSettings(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] filePath, bool silent);

		[DllImport("softekbarcode.dll")]
		static extern int mtExportXMLSettings(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] filePath);

		[DllImport("softekbarcode.dll")]
		static extern int mtProcessXML(IntPtr hBarcode, [MarshalAs(UnmanagedType.LPArray)]byte[] inputFilePath, [MarshalAs(UnmanagedType.LPArray)]byte[] outputFilePath, bool silent);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetCode25Checksum(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetCode25Checksum(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetEncoding(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetEncoding(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetGammaCorrection(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetGammaCorrection(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetSkewLineJump(IntPtr hBarcode, short nNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetSkewLineJump(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadDataMatrix(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadDataMatrix(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadQRCode(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadQRCode(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadDatabar(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadDatabar(IntPtr hBarcode, bool bNewValue);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetColorProcessingLevel(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetColorProcessingLevel(IntPtr hBarcode, short value);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetDatabarOptions(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetDatabarOptions(IntPtr hBarcode, short value);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetPdfImageOnly(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetPdfImageOnly(IntPtr hBarcode, bool value);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetReadCode93(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetReadCode93(IntPtr hBarcode, bool value);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPdfImageExtractOptions(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPdfImageExtractOptions(IntPtr hBarcode, short value);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetPdfImageRasterOptions(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetPdfImageRasterOptions(IntPtr hBarcode, short value);

		/// <summary>
		/// Takes no instance handle, so it can be called before mtCreateBarcodeInstance to check
		/// that the loaded engine is new enough.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern int getFunctionalityLevel();

		/// <summary>
		/// These two return error codes kept by the instance, and the public wrappers pass them
		/// through unchanged.
		/// </summary>
		[DllImport("softekbarcode.dll")]
		static extern int mtGetLastError(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetLastWinError(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetUseFastScan(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetUseFastScan(IntPtr hBarcode, bool value);
	
		[DllImport("softekbarcode.dll")]
		static extern bool mtGetBarcodesAtTopOfPage(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetBarcodesAtTopOfPage(IntPtr hBarcode, bool value);
	
		[DllImport("softekbarcode.dll")]
		static extern short mtGetFastScanLineJump(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetFastScanLineJump(IntPtr hBarcode, short value);
	
		[DllImport("softekbarcode.dll")]
		static extern short mtGetMaxBarcodesPerPage(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetMaxBarcodesPerPage(IntPtr hBarcode, short value);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetSkewedDatamatrix(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetSkewedDatamatrix(IntPtr hBarcode, bool value);

		[DllImport("softekbarcode.dll")]
		static extern int mtGetTimeOut(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern int mtSetTimeOut(IntPtr hBarcode, int value);

		[DllImport("softekbarcode.dll")]
		static extern bool mtGetSkewedLinear(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern bool mtSetSkewedLinear(IntPtr hBarcode, bool value);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetReportUnreadBarcodes(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetReportUnreadBarcodes(IntPtr hBarcode, short value);

		[DllImport("softekbarcode.dll")]
		static extern short mtGetShowCodabarStartStop(IntPtr hBarcode);

		[DllImport("softekbarcode.dll")]
		static extern short mtSetShowCodabarStartStop(IntPtr hBarcode, short value);

		#endregion

		/// <summary>
		/// Frees the GDI bitmap that ScanBarCodeFromBitmap creates with GetHbitmap on its fallback
		/// path.
		/// </summary>
		[DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);

		/// <summary>
		/// The path is passed as the NUL-terminated byte array from StrToByteArray.
		/// </summary>
		[DllImport("kernel32.dll")]
		private static extern IntPtr LoadLibrary([MarshalAs(UnmanagedType.LPArray)]byte[] dllPath);

		[DllImport("kernel32.dll")]
		private static extern bool FreeLibrary(IntPtr hLibrary);

		/// <summary>
		/// Set false when any required PDF/TIFF library fails to load. ScanBarCode checks it only
		/// for paths ending in ".pdf".
		/// </summary>
		private bool pdfLibsLoaded = true;
		/// <summary>
		/// Comma-separated names of the libraries that failed to load, used in the ScanBarCode
		/// exception text. For example "cimage.dll, pdf2tif.dll" when those two fail.
		/// </summary>
		private string pdfMissingLibs = "";

		// Libraries required for pdf/tif processing
		private string[] pdfLibs = new string[5] {"cimage.dll", "encryptpdf.dll", "pdf2image.dll", "pdf2tif.dll", "SoftekBarcodePDF.dll"};

		// In a 64-bit process only the libraries flagged here are loaded
		private bool[] requiredX64 = new bool[5] { false, false, true, false, true };

		// Optional pdf libraries for additional performance
		private string[] optPdfLibs = new string[0];

		/// <summary>
		/// Loads the libraries from the architecture subfolder under rootFolder, then creates and
		/// configures the engine instance. A DllNotFoundException leaves no instance created.
		/// </summary>
		public BarcodeReader(string rootFolder)
		{
			this.hBarcode = this.hSoftekBarcodeDLL = IntPtr.Zero;
			encoding = new System.Text.UTF8Encoding();

			loadLibs(rootFolder);

			initBarcodeReader();
		}

		/// <summary>
		/// Passes an empty root, so loadLibs adds no subfolder and uses bare library names, leaving
		/// the location to the normal Windows library search.
		/// </summary>
		public BarcodeReader()
		{
			this.hBarcode = this.hSoftekBarcodeDLL = IntPtr.Zero;
			encoding = new System.Text.UTF8Encoding();

			loadLibs("");

			initBarcodeReader();
		}

		/// <summary>
		/// Loads the engine library, which must succeed, then each required PDF/TIFF library,
		/// recording failures without throwing. A root of "lib" becomes "lib\x64\" in a 64-bit
		/// process and "lib\x86\" otherwise, with IntPtr.Size telling the two apart. An empty root
		/// stays empty.
		/// </summary>
		private void loadLibs(string rootFolder)
		{
			// Load the architecture-specific folder IF the rootFolder was passed in as non-empty
			if (rootFolder.Length > 0)
				rootFolder += (IntPtr.Size == 8) ? @"\x64\" : @"\x86\";

			// Try to load the softekbarcode dll
			if ((this.hSoftekBarcodeDLL = LoadLibrary(StrToByteArray(rootFolder + "SoftekBarcode.dll"))) == IntPtr.Zero)
				throw new DllNotFoundException("Failed to load SoftekBarcode.dll from " + rootFolder);

			// Load the PDF and TIFF libs that are required for pdf/tif processing
			pdfLibsHandles = new IntPtr[pdfLibs.Length];
			// Every slot starts at IntPtr.Zero so that Dispose can tell skipped libraries from
			// loaded ones.
			for (int a = 0; a < pdfLibs.Length; a++)
				pdfLibsHandles[a] = IntPtr.Zero;

			// Check to see if the required libs can be loaded
			int i = -1;

			// i starts at -1 and is incremented first, so it stays equal to the index of lib
			// inside the loop.
			foreach (string lib in pdfLibs)
			{
				i++;

				// A 32-bit process tries all five libraries. A 64-bit process tries only those
				// flagged in requiredX64, which with the current flags are pdf2image.dll and
				// SoftekBarcodePDF.dll at indexes 2 and 4.
				if (IntPtr.Size != 8 || requiredX64[i])
				{
					// A failed load stores IntPtr.Zero into the slot, which also marks it as
					// nothing to free.
					if ((pdfLibsHandles[i] = LoadLibrary(StrToByteArray(rootFolder + lib))) == IntPtr.Zero)
					{
						pdfLibsLoaded = false;
						// Adds the separator only after the first missing name, so the list has no
						// leading comma.
						if (pdfMissingLibs.Length > 0)
							pdfMissingLibs += ", ";
						pdfMissingLibs += lib;
					}
				}
			}

			// Load the optional pdf libaries to get additional performance
			optPdfLibsHandles = new IntPtr[optPdfLibs.Length];
			// With the current empty optPdfLibs this array has length zero and neither loop runs.
			for (int a = 0; a < optPdfLibs.Length; a++)
				optPdfLibsHandles[a] = IntPtr.Zero;

			i = 0;
			// Optional loads are not checked: a failure just leaves IntPtr.Zero in the slot, and
			// nothing else reads these handles except Dispose.
			foreach (string lib in optPdfLibs)
				optPdfLibsHandles[i++] = LoadLibrary(StrToByteArray(rootFolder + lib));
		}

		#region Initialization
		/// <summary>
		/// The order matters here. The functionality check runs before an instance exists.
		/// GetProperties must fill the fields from the engine before LoadXMLSettings runs, because
		/// LoadXMLSettings first calls SetProperties. Without that read, the zeroed fields would
		/// overwrite the engine's own defaults.
		/// </summary>
		private void initBarcodeReader()
		{
			// Initialize objects
			message = "";
			// The string settings start empty rather than null because SetProperties appends a
			// terminator to each of them through StrToByteArray.
			Pattern = "";
			LicenseKey = "";
			TifSplitPath = "";
			TifSplitMode = 0;

			build = "101013 01";

			// Check the function levels
			int funcLevel;
			// The engine library itself loaded in loadLibs, but a missing export only shows up as
			// EntryPointNotFoundException on the first call, so it is turned into a
			// DllNotFoundException here.
			try
			{
				funcLevel = getFunctionalityLevel();
			}
			catch (EntryPointNotFoundException)
			{
				// Function getFunctionalityLevel was not found, but other functions were (via the constructor)
				throw new DllNotFoundException("SoftekBarcode.dll does not support required functionality for this class (missing getFunctionalityLevel)");
			}
			// For example, an engine reporting level 2 is rejected here, before
			// mtCreateBarcodeInstance is called.
			if (funcLevel < 3) // Level 3 or higher is required
				throw new DllNotFoundException("SoftekBarcode.dll does not support required functionality for this class: level = " + funcLevel.ToString());

			// Create barcode instance
			hBarcode = mtCreateBarcodeInstance();

			// Load settings
			GetProperties();

			// Make sure the encoding is correct
			LoadXMLSettings("<FilePathEncoding>1</>");

			// Set only in the managed field after the settings load, so it reaches the engine at
			// the next SetProperties, such as the first scan.
			Photometric = true;
		}
		#endregion

		#region Clean Up
		/// <summary>
		/// Runs only when Dispose was never called. It passes false, so only native resources are
		/// released and the managed fields are left alone.
		/// </summary>
		~BarcodeReader()
		{
			Dispose(false);
		}

		// Implement IDisposable.
		// Do not make this method virtual.
		// A derived class should not be able to override this method.
		public void Dispose()
		{
			// Releases both native and managed resources. The finalizer is then suppressed,
			// because the native handles are already gone.
			Dispose(true);
			// Take yourself off of the Finalization queue so nothing is cleaned up more than once.
			GC.SuppressFinalize(this);
		}

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed.
		protected virtual void Dispose(bool disposeManagedResources)
		{
			// Check to see if Dispose has already been called.
			if (!this.disposed)
			{
				// Marked first, so a repeat call after this point takes the else branch even if a
				// native call below fails.
				this.disposed = true;

				System.Diagnostics.Trace.WriteLine("BarcodeReader: Disposing unmanaged resouces");

				// The instance is destroyed before its library is freed, because the destroy call
				// needs the engine code still loaded.
				if (hBarcode != IntPtr.Zero)
					mtDestroyBarcodeInstance(hBarcode);

				// Unloads the engine module. The native calls in this class need the module, so
				// the object cannot scan again after this.
				if (hSoftekBarcodeDLL != IntPtr.Zero)
					FreeLibrary(hSoftekBarcodeDLL);

				// The null checks cover a constructor that threw before these arrays were created,
				// for example when the engine library itself failed to load.
				if (pdfLibsHandles != null)
					foreach (IntPtr hLibrary in pdfLibsHandles)
						if (hLibrary != IntPtr.Zero)
							FreeLibrary(hLibrary);

				if (optPdfLibsHandles != null)
					foreach (IntPtr hLibrary in optPdfLibsHandles)
						if (hLibrary != IntPtr.Zero)
							FreeLibrary(hLibrary);

				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if (disposeManagedResources)
				{
					// Dispose managed resources.
					System.Diagnostics.Trace.WriteLine("BarcodeReader: Disposing managed resources");
					// Only the managed references are dropped in this branch. The native handles
					// were already freed above on both paths.
					pdfLibsHandles = null;
					optPdfLibsHandles = null;
					encoding = null;
				}
				
				// Note disposing has been done.
				disposed = true;
				
			}
			else
			{
				// A second Dispose, or the finalizer after an explicit Dispose, ends here without
				// touching any handle.
				System.Diagnostics.Trace.WriteLine("BarcodeReader: Resources already disposed");
			}
		}

		#endregion

		#region Utility and Message Box Functions

		/// <summary>
		/// Every path and string sent to the engine is converted here as UTF-8, ending in the NUL
		/// that the engine reads up to.
		/// </summary>
		private byte[] StrToByteArray(string str)
		{
			// For example, "a.tif" becomes the six bytes of "a.tif" followed by 0. Non-ASCII
			// characters take two to four bytes each.
			return encoding.GetBytes(str + "\0");
		}

		/// <summary>
		/// Reports the error state of this instance as kept by the engine. It is read after a
		/// failing call, not reset by this wrapper.
		/// </summary>
		public int GetLastError()
		{
			return mtGetLastError(hBarcode);
		}

		public int GetLastWinError()
		{
			return mtGetLastWinError(hBarcode);
		}

		#endregion


		/// <summary>
		/// Checks for the PDF libraries, pushes every field to the engine, then scans the file and
		/// returns the engine's short result widened to int.
		/// </summary>
		public int ScanBarCode(string strFilePath)
		{
			// The extension test ignores case, so "SCAN.PDF" is also rejected when libraries are
			// missing. Other file types are scanned even if PDF/TIFF libraries failed to load.
			if (strFilePath.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase) && !pdfLibsLoaded)
				throw new DllNotFoundException("The following dll files needed for processing pdf documents could not be loaded: " + pdfMissingLibs);
			// Pushed before every scan so that field changes made since the last call take effect.
			SetProperties();
			return mtScanBarCode(hBarcode, StrToByteArray(strFilePath));
		}

		/// <summary>
		/// Reads result nBarcode from the last scan. The index is cast to short, so values above
		/// 32767 wrap around.
		/// </summary>
		public string GetBarString(int nBarcode)
		{
			if (Encoding == 3)
			{
				IntPtr mtGetBarStringResult = mtGetBarString(hBarcode, (short)nBarcode);
				// The bytes up to the terminating null are copied and decoded as UTF-8, so
				// multi-byte sequences become single characters.
				int strLen = 0;
				// Finds the terminator by reading one byte at a time from the engine's buffer. For
				// "AB" followed by 0, strLen ends at 2.
				while (Marshal.ReadByte(mtGetBarStringResult, strLen) != 0)
					strLen++;
				byte[] buff = new byte[strLen];

				Marshal.Copy(mtGetBarStringResult, buff, 0, strLen);

				return System.Text.Encoding.UTF8.GetString(buff);
			}
			else
			{
				// All non-UTF-8 encodings are decoded with the system ANSI code page by the
				// marshaller.
				return Marshal.PtrToStringAnsi(mtGetBarString(hBarcode, (short)nBarcode));
			}
		}

		/// <summary>
		/// Reads the result as an ANSI string and re-encodes it as ISO-8859-1, which gives one byte
		/// per character.
		/// </summary>
		public byte[] GetBarStringBytes(int nBarcode)
		{
			string value = Marshal.PtrToStringAnsi(mtGetBarString(hBarcode, (short)nBarcode));

			return System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(value);
		}

		public string GetBarStringType(int nBarcode)
		{
			return Marshal.PtrToStringAnsi(mtGetBarStringType(hBarcode, (short)nBarcode));
		}

		/// <summary>
		/// The engine reports corners, which are turned into width and height. Corners (10,20) and
		/// (110,70) give a Rectangle at 10,20 with size 100×50.
		/// </summary>
		public System.Drawing.Rectangle GetBarStringRect(int nBarcode)
		{
			int left = mtGetBarStringTlx(hBarcode, (short)nBarcode);
			int top = mtGetBarStringTly(hBarcode, (short)nBarcode);
			int right = mtGetBarStringBrx(hBarcode, (short)nBarcode);
			int bottom = mtGetBarStringBry(hBarcode, (short)nBarcode);
			return new System.Drawing.Rectangle(left, top, right - left, bottom - top);
		}

		/// <summary>
		/// Uses mapping mode 0.
		/// </summary>
		public int SetScanRect(System.Drawing.Rectangle rect)
		{
			return SetScanRect(rect, 0);
		}

		/// <summary>
		/// Passes Right and Bottom, which are Left+Width and Top+Height. A rect at 10,20 sized
		/// 100×50 is sent as 10,20,110,70. The engine's own return value is ignored, so this always
		/// returns 0.
		/// </summary>
		public int SetScanRect(System.Drawing.Rectangle rect, int MappingMode)
		{
			mtSetScanRectA(hBarcode, rect.Left, rect.Top, rect.Right, rect.Bottom, (short)MappingMode);
			return 0;
		}

		public int GetBarStringDirection(int nBarCode)
		{
			return mtGetBarStringDirection(hBarcode, (short)nBarCode);
		}

		/// <summary>
		/// Returns the page on which result n was found, which matters for multi-page inputs.
		/// </summary>
		public int GetBarStringPage(int n)
		{
			return mtGetBarStringPage(hBarcode, (short)n);
		}

		/// <summary>
		/// Pushes the settings, then scans a System.Drawing bitmap. It uses the locked pixel buffer
		/// directly when its layout allows, and otherwise falls back to a GDI bitmap copy.
		/// </summary>
		public int ScanBarCodeFromBitmap(System.Drawing.Bitmap bmp)
		{
			SetProperties();

			// pf is the format requested from LockBits. Only 1 bpp and 8 bpp indexed bitmaps keep
			// their own format.
			System.Drawing.Imaging.PixelFormat pf = bmp.PixelFormat;
			
			// Do need to handle the scenario where the bmp is... 
			// monocome...
			int BitsPixel;
			if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
				BitsPixel = 1;
			// paletted...
			else if (bmp.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed)
				BitsPixel = 8;
			// or anything else... we'll make it 24bpp anyway bc that's what mtScanBarCodeFromBitmapA is expecting
			else
			{
				// Any other format, for example 32 bpp ARGB, is requested as 24 bpp RGB, so GDI+
				// hands back a converted buffer with 3 bytes per pixel.
				BitsPixel = 24;
				pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			}

			System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
			// ReadOnly locking lets the engine read the pixels while the bitmap itself is not
			// changed.
			System.Drawing.Imaging.BitmapData bmd = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, pf);

			// A positive stride means rows are stored top to bottom. A width of 101 at 24 bpp
			// needs 303 bytes per row, padded to a stride of 304.
			if (bmd.Stride > 0 && bmd.Stride % 4 == 0)
			{
				// The image is in the normal memory storage order, no copy necessary, we can use the pointer directly.
				int res = mtScanBarCodeFromBitmapA(hBarcode, 0, bmd.Width, bmd.Height, bmd.Stride, 1, BitsPixel, bmd.Scan0);
				// Unlocked only after the native call returns, because Scan0 stays valid only
				// while the lock is held.
				bmp.UnlockBits(bmd);
				return res;
			}
			else
			{
				// The image is in a different memory order, so scan a GDI bitmap copy of it instead.
				// GDI+ makes no copy of a locked bitmap, so the lock is released first.
				bmp.UnlockBits(bmd);
				// GetHbitmap creates a new GDI object owned by this method, which must be deleted
				// after the scan.
				IntPtr hBitmap = bmp.GetHbitmap();
				if (hBitmap == IntPtr.Zero)
				{
					// -1 reports that no GDI bitmap could be made. Nothing was scanned and there
					// is nothing to delete.
					return -1;
				}
				int res = mtScanBarCodeFromBitmap(hBarcode, hBitmap);
				// Deleted right after the scan, so the GDI handle is released on this path.
				DeleteObject(hBitmap);
				return res;
			}
		}

		/// <summary>
		/// The caller keeps ownership of hBitmap. It is neither copied nor deleted here.
		/// </summary>
		public int ScanBarCodeFromBitmap(IntPtr	hBitmap)
		{
			SetProperties();
			return mtScanBarCodeFromBitmap(hBarcode, hBitmap);
		}

		/// <summary>
		/// As with the bitmap overload, the DIB handle stays owned by the caller.
		/// </summary>
		public int ScanBarCodeFromDIB(IntPtr hDIB)
		{
			SetProperties();
			return mtScanBarCodeFromDIB(hBarcode, hDIB);
		}

		/// <summary>
		/// Defaults to silent mode.
		/// </summary>
		public bool ProcessXML(string strInputFilePath, string strOutputFilePath)
		{
			return ProcessXML(strInputFilePath, strOutputFilePath, true);
		}

		/// <summary>
		/// Pushes the settings, runs the engine's XML processing, then reads the settings back,
		/// because the XML input may change engine settings.
		/// </summary>
		public bool ProcessXML(string strInputFilePath, string strOutputFilePath, bool silent)
		{
			SetProperties();

			// Convert.ToBoolean maps any nonzero engine result to true and 0 to false.
			bool res = Convert.ToBoolean(mtProcessXML(hBarcode, StrToByteArray(strInputFilePath), StrToByteArray(strOutputFilePath), silent));
			GetProperties();

			return res;
		}

		/// <summary>
		/// The fields are pushed first so the exported file reflects the current managed values,
		/// not only what the engine held before.
		/// </summary>
		public bool ExportXMLSettings(string strFilePath)
		{
			SetProperties();
			
			bool res = Convert.ToBoolean(mtExportXMLSettings(hBarcode, StrToByteArray(strFilePath)));
			GetProperties();

			return res;
		}

		/// <summary>
		/// Follows the same push, call, read-back pattern as the other XML calls. The results saved
		/// are those of the last scan on this instance.
		/// </summary>
		public bool SaveResults(string strFilePath)
		{
			SetProperties();

			bool res = Convert.ToBoolean(mtSaveResults(hBarcode, StrToByteArray(strFilePath)));
			GetProperties();

			return res;
		}

		/// <summary>
		/// Defaults to silent mode.
		/// </summary>
		public bool LoadXMLSettings(string strFilePath)
		{
			return LoadXMLSettings(strFilePath, true);
		}

		/// <summary>
		/// The argument goes to the engine as given. initBarcodeReader passes an inline settings
		/// string in this parameter instead of a file path. The read-back afterwards copies any
		/// loaded values into the public fields.
		/// </summary>
		public bool LoadXMLSettings(string strFilePath, bool silent)
		{
			SetProperties();

			bool blnRet = Convert.ToBoolean(mtLoadXMLSettings(hBarcode, StrToByteArray(strFilePath), silent));
			GetProperties();

			return blnRet;
		}
	
		/// <summary>
		/// Copies engine settings into the fields. Short results widen into int fields without
		/// loss.
		/// </summary>
		private void GetProperties()
		{
			MinOccurrence = mtGetMinOccurrence(hBarcode);											// Minimum Occurrence
			LineJump = mtGetLineJumpA(hBarcode);													// Line Jump
			PrefOccurrence = mtGetPrefOccurrence(hBarcode);											// Preferred Occurrence
			MultipleRead = mtGetMultipleRead(hBarcode);												// Multiple Read
			NoiseReduction = mtGetNoiseReduction(hBarcode);											// Noise Reduction
			Despeckle = mtGetDespeckle(hBarcode);													// Despeckle
			QuietZoneSize = mtGetQuietZoneSize(hBarcode);											// Quiet Zone Size
			ReadCode39 = mtGetReadCode39(hBarcode);													// Read Code39
			ReadCode93 = mtGetReadCode93(hBarcode);													// Read Code93
			ReadPDF417 = mtGetReadPDF417(hBarcode);													// Read PDF417
			ReadCode128 = mtGetReadCode128(hBarcode);												// Read Code128
			ReadCode25 = mtGetReadCode25(hBarcode);													// Read Code25
			ReadCode25ni = mtGetReadCode25ni(hBarcode);												// Read Code25ni
			ReadEAN8 = mtGetReadEAN8(hBarcode);														// Read EAN8
			AllowDuplicateValues = mtGetAllowDuplicateValues(hBarcode);								// Allow Duplicate Values
			ReadEAN13 = mtGetReadEAN13(hBarcode);													// Read EAN13
			ReadUPCA = mtGetReadUPCA(hBarcode);														// Read UPCA
			ReadUPCE = mtGetReadUPCE(hBarcode);														// Read UPCE
			ReadCodabar = mtGetReadCodabar(hBarcode);												// Read Codabar
			ReadPatchCodes = mtGetReadPatchCodes(hBarcode);											// Read Patch Codes
			ConvertUPCEToEAN13 = mtGetConvertUPCEToEAN13(hBarcode);									// Convert UPCE to EAN13
			ShowCheckDigit = mtGetShowCheckDigit(hBarcode);											// Show Check Digit
			Code39NeedStartStop = mtGetCode39NeedStartStop(hBarcode);								// Code 39 Need Start and Stop Chars
			ColorThreshold = mtGetColorThreshold(hBarcode);											// Color Threshold
			UseOverSampling = mtGetUseOverSampling(hBarcode);										// Use Over Sampling
			ScanDirection = mtGetScanDirection(hBarcode);											// Scan Direction
			MinLength = mtGetMinLength(hBarcode);													// Minimum Length
			MaxLength = mtGetMaxLength(hBarcode);													// Maximum Length
			SkewTolerance = mtGetSkewTolerance(hBarcode);											// Skew Tolerance
			Code39Checksum = mtGetCode39Checksum(hBarcode);											// Check 39 Checksum
			ExtendedCode39 = mtGetExtendedCode39(hBarcode);											// Extended Code39
			ErrorCorrection = mtGetErrorCorrection(hBarcode);										// Error Correction
			MedianFilter = mtGetMedianFilter(hBarcode);												// Median Filter
			ReadNumeric = mtGetReadNumeric(hBarcode);												// Read Numeric
			MinSeparation = mtGetMinSeparation(hBarcode);											// Minimum Barcode Separation
			SkewLineJump = mtGetSkewLineJump(hBarcode);												// Skew Line Jump
			GammaCorrection = mtGetGammaCorrection(hBarcode);										// Gamma Correction
			Encoding = mtGetEncoding(hBarcode);														// Encoding
			Code25Checksum = mtGetCode25Checksum(hBarcode);											// Code25 Checksum
			PageNo = mtGetPageNo(hBarcode);															// Page Number
			PdfBpp = mtGetPdfBpp(hBarcode);															// Pdf Bits Per Pixel
			PdfDpi = mtGetPdfDpi(hBarcode);															// Pdf Dots Per Inch
			Photometric = mtGetPhotometric(hBarcode);												// Photometric
			MinSpaceBarWidth = mtGetMinSpaceBarWidth(hBarcode);										// Minimum Space Bar Width
			ReadMicroPDF417 = mtGetReadMicroPDF417(hBarcode);
			ReadShortCode128 = mtGetReadShortCode128(hBarcode);
			ShortCode128MinLength = mtGetShortCode128MinLength(hBarcode);
			ReadDataMatrix = mtGetReadDataMatrix(hBarcode);
			ReadQRCode = mtGetReadQRCode(hBarcode);
			ReadDatabar = mtGetReadDatabar(hBarcode);
			DatabarOptions = mtGetDatabarOptions(hBarcode);
			ColorProcessingLevel = mtGetColorProcessingLevel(hBarcode);
			PdfImageOnly = mtGetPdfImageOnly(hBarcode);
			PdfImageExtractOptions = mtGetPdfImageExtractOptions(hBarcode);
			PdfImageRasterOptions = mtGetPdfImageRasterOptions(hBarcode);
			UseFastScan = mtGetUseFastScan(hBarcode);
			BarcodesAtTopOfPage = mtGetBarcodesAtTopOfPage(hBarcode);
			FastScanLineJump = mtGetFastScanLineJump(hBarcode);
			MaxBarcodesPerPage = mtGetMaxBarcodesPerPage(hBarcode);
			SkewedDatamatrix = mtGetSkewedDatamatrix(hBarcode);
			// Read as a full int, matching mtSetTimeOut.
			TimeOut = mtGetTimeOut(hBarcode);
			SkewedLinear = mtGetSkewedLinear(hBarcode);
			ReportUnreadBarcodes = mtGetReportUnreadBarcodes(hBarcode);
			ShowCodabarStartStop = mtGetShowCodabarStartStop(hBarcode);
		}

		/// <summary>
		/// Pushes every field to the engine in a fixed order, with the string settings and the
		/// second TifSplitMode call last. Numeric fields are cast to short, so out-of-range values
		/// wrap: 70000 becomes 4464 and 40000 becomes -25536.
		/// </summary>
		private void SetProperties()
		{
			mtSetMinOccurrence(hBarcode, (short)MinOccurrence);										// Minimum Occurrence
			mtSetLineJumpA(hBarcode, (short)LineJump);												// Line Jump
			mtSetPrefOccurrence(hBarcode, (short)PrefOccurrence);									// Preferred Occurrence
			mtSetMultipleRead(hBarcode, MultipleRead);												// Multiple Read
			mtSetNoiseReduction(hBarcode, (short)NoiseReduction);									// Noise Reduction
			mtSetDespeckle(hBarcode, Despeckle);													// Despeckle
			mtSetQuietZoneSize(hBarcode, (short)QuietZoneSize);										// Quiet Zone Size
			mtSetReadCode39(hBarcode, ReadCode39);													// Read Code39
			mtSetReadCode93(hBarcode, ReadCode93);													// Read Code93
			mtSetReadPDF417(hBarcode, ReadPDF417);													// Read PDF417
			mtSetReadCode128(hBarcode, ReadCode128);												// Read Code128
			mtSetReadCode25(hBarcode, ReadCode25);													// Read Code25
			mtSetReadCode25ni(hBarcode, ReadCode25ni);												// Read Code25ni							
			mtSetReadEAN8(hBarcode, ReadEAN8);														// Read EAN8							
			mtSetAllowDuplicateValues(hBarcode, AllowDuplicateValues);								// Allow Duplicate Values							
			mtSetReadEAN13(hBarcode, ReadEAN13);													// Read EAN13							
			mtSetReadUPCA(hBarcode, ReadUPCA);														// Read UPCA							
			mtSetReadUPCE(hBarcode, ReadUPCE);														// Read UPCE							
			mtSetReadCodabar(hBarcode, ReadCodabar);												// Read Codabar							
			mtSetReadPatchCodes(hBarcode, ReadPatchCodes);											// Read Patch Codes							
			mtSetConvertUPCEToEAN13(hBarcode, ConvertUPCEToEAN13);									// Convert UPCE to EAN13							
			mtSetShowCheckDigit(hBarcode, ShowCheckDigit);											// Show Check Digit							
			mtSetCode39NeedStartStop(hBarcode, Code39NeedStartStop);								// Code 39 needs Start and Stop							
			mtSetColorThreshold(hBarcode, (short)ColorThreshold);									// Color Threshold							
			mtSetUseOverSampling(hBarcode, UseOverSampling);										// Use Over Sampling							
			mtSetScanDirection(hBarcode, (short)ScanDirection);										// Scan Direction							
			mtSetMinLength(hBarcode, (short)MinLength);												// Minimum Length							
			mtSetMaxLength(hBarcode, (short)MaxLength);												// Maximum Length							
			mtSetSkewTolerance(hBarcode, (short)SkewTolerance);										// Skew Tolerance							
			mtSetCode39Checksum(hBarcode, Code39Checksum);											// Use Code39 Checksum							
			mtSetExtendedCode39(hBarcode, ExtendedCode39);											// Use Extended Code39							
			mtSetErrorCorrection(hBarcode, ErrorCorrection);										// Use Error Correction							
			mtSetMedianFilter(hBarcode, MedianFilter);												// Use Median Filter							
			mtSetReadNumeric(hBarcode, ReadNumeric);												// Use Read Numeric							
			mtSetMinSeparation(hBarcode, (short)MinSeparation);										// Minimum Barcode Separation							
			mtSetMinSpaceBarWidth(hBarcode, (short)MinSpaceBarWidth);								// Minimum Space Bar Width
			mtSetSkewLineJump(hBarcode, (short)SkewLineJump);										// Skew Line Jump						
			mtSetGammaCorrection(hBarcode, (short)GammaCorrection);									// Gamma Correction		
			mtSetEncoding(hBarcode, (short)Encoding);												// Encoding Schema				
			mtSetCode25Checksum(hBarcode, Code25Checksum);											// Code25 Checksum					
			mtSetPageNo(hBarcode, (short)PageNo);													// Page Number to scan							
			mtSetPdfBpp(hBarcode, (short)PdfBpp);													// PDF bits per pixel						
			mtSetPdfDpi(hBarcode, (short)PdfDpi);													// PDF dots per inch						
			mtSetPhotometric(hBarcode, Photometric);												// Photometric
			mtSetReadMicroPDF417(hBarcode, ReadMicroPDF417);
			mtSetReadShortCode128(hBarcode, ReadShortCode128);
			mtSetShortCode128MinLength(hBarcode, (short)ShortCode128MinLength);
			mtSetReadDataMatrix(hBarcode, ReadDataMatrix);
			mtSetReadQRCode(hBarcode, ReadQRCode);
			mtSetReadDatabar(hBarcode, ReadDatabar);
			mtSetDatabarOptions(hBarcode, (short)DatabarOptions);
			mtSetColorProcessingLevel(hBarcode, (short)ColorProcessingLevel);
			// TifSplitMode is also sent among the numeric settings, before the split path and
			// license key are set.
			mtSetTifSplitMode(hBarcode, (short)TifSplitMode);
			mtSetPdfImageOnly(hBarcode, PdfImageOnly);
			mtSetPdfImageExtractOptions(hBarcode, (short)PdfImageExtractOptions);
			mtSetPdfImageRasterOptions(hBarcode, (short)PdfImageRasterOptions);
			mtSetUseFastScan(hBarcode, UseFastScan);
			mtSetBarcodesAtTopOfPage(hBarcode, BarcodesAtTopOfPage);
			mtSetFastScanLineJump(hBarcode, (short)FastScanLineJump);
			mtSetMaxBarcodesPerPage(hBarcode, (short)MaxBarcodesPerPage);
			mtSetSkewedDatamatrix(hBarcode, SkewedDatamatrix);
			// Passed without a cast, so the full int range reaches the engine.
			mtSetTimeOut(hBarcode, TimeOut);
			mtSetSkewedLinear(hBarcode, SkewedLinear);
			mtSetReportUnreadBarcodes(hBarcode, (short)ReportUnreadBarcodes);
			mtSetShowCodabarStartStop(hBarcode, (short)ShowCodabarStartStop);

			// Special cases
			// Strings go to the engine as UTF-8 bytes, the same conversion used for file paths.
			mtSetPattern(hBarcode, StrToByteArray(Pattern));

			// Sent on every call, so clearing the field to "" also clears the engine's split path.
			mtSetTifSplitPath(hBarcode, StrToByteArray(TifSplitPath));

			byte[] licKey = StrToByteArray(LicenseKey);
			mtSetLicenseKey(hBarcode, licKey);

			// This need to be called to refresh the object
			mtSetTifSplitMode(hBarcode, (short)TifSplitMode);
		}
	}
}
