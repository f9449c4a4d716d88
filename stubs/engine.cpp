/*
 * Stand-in for the native barcode engine that src/BarcodeReader.cs wraps. It holds the functions
 * that the wrapper calls: settings kept per instance, scans of image files (through libgdiplus),
 * PDF files (rendered by poppler) and images in memory, decoded by zxing-cpp, their results,
 * and settings and results as XML. The settings that tune the original engine's own recogniser
 * are stored and given back, nothing more.
 */
#define ZX_USE_UTF8
#include <ZXing/ReadBarcode.h>
#include <poppler/cpp/poppler-document.h>
#include <poppler/cpp/poppler-page.h>
#include <poppler/cpp/poppler-page-renderer.h>
#include <algorithm>
#include <cerrno>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <functional>
#include <memory>
#include <sstream>
#include <string>
#include <vector>

using namespace ZXing;

#define API extern "C" __attribute__((visibility("default")))
typedef int BOOL;

// Every setting: the C type of its calls, the wrapper's field name (also its XML element), the
// name in the engine's calls and its default. SET_ONLY ones have no getter that the wrapper calls.
#define SETTINGS(GET_SET, SET_ONLY) \
	GET_SET(int16_t, LineJump, LineJumpA, 0) GET_SET(int16_t, MinOccurrence, MinOccurrence, 0) \
	GET_SET(int16_t, PrefOccurrence, PrefOccurrence, 0) GET_SET(BOOL, MultipleRead, MultipleRead, 1) \
	GET_SET(BOOL, MedianFilter, MedianFilter, 0) GET_SET(int16_t, NoiseReduction, NoiseReduction, 0) \
	GET_SET(BOOL, Despeckle, Despeckle, 0) GET_SET(int16_t, QuietZoneSize, QuietZoneSize, 0) \
	GET_SET(int16_t, SkewTolerance, SkewTolerance, 0) GET_SET(int16_t, PageNo, PageNo, 0) \
	GET_SET(BOOL, ReadCode39, ReadCode39, 1) GET_SET(BOOL, ReadCode93, ReadCode93, 1) \
	GET_SET(BOOL, ReadCode128, ReadCode128, 1) GET_SET(BOOL, ReadCode25, ReadCode25, 1) \
	GET_SET(BOOL, ReadCode25ni, ReadCode25ni, 1) GET_SET(BOOL, AllowDuplicateValues, AllowDuplicateValues, 0) \
	GET_SET(BOOL, ReadEAN8, ReadEAN8, 1) GET_SET(BOOL, ReadEAN13, ReadEAN13, 1) \
	GET_SET(BOOL, ReadUPCA, ReadUPCA, 1) GET_SET(BOOL, ReadUPCE, ReadUPCE, 1) \
	GET_SET(BOOL, ReadCodabar, ReadCodabar, 1) GET_SET(BOOL, ReadPatchCodes, ReadPatchCodes, 1) \
	GET_SET(BOOL, ShowCheckDigit, ShowCheckDigit, 0) GET_SET(BOOL, Code39NeedStartStop, Code39NeedStartStop, 0) \
	GET_SET(BOOL, UseOverSampling, UseOverSampling, 0) GET_SET(int16_t, ScanDirection, ScanDirection, 0) \
	GET_SET(BOOL, ConvertUPCEToEAN13, ConvertUPCEToEAN13, 0) GET_SET(int16_t, MinLength, MinLength, 0) \
	GET_SET(int16_t, MaxLength, MaxLength, 0) GET_SET(int16_t, ColorThreshold, ColorThreshold, 0) \
	GET_SET(int16_t, MinSeparation, MinSeparation, 0) GET_SET(BOOL, Code39Checksum, Code39Checksum, 0) \
	GET_SET(BOOL, ExtendedCode39, ExtendedCode39, 0) GET_SET(BOOL, ErrorCorrection, ErrorCorrection, 0) \
	GET_SET(BOOL, ReadNumeric, ReadNumeric, 1) SET_ONLY(int16_t, TifSplitMode, TifSplitMode, 0) \
	GET_SET(int16_t, MinSpaceBarWidth, MinSpaceBarWidth, 0) GET_SET(BOOL, ReadPDF417, ReadPDF417, 1) \
	GET_SET(BOOL, Photometric, Photometric, 0) GET_SET(int16_t, PdfBpp, PdfBpp, 0) \
	GET_SET(int16_t, PdfDpi, PdfDpi, 200) GET_SET(int16_t, SkewLineJump, SkewLineJump, 0) \
	GET_SET(int16_t, GammaCorrection, GammaCorrection, 0) GET_SET(int16_t, Encoding, Encoding, 0) \
	GET_SET(BOOL, Code25Checksum, Code25Checksum, 0) GET_SET(BOOL, ReadMicroPDF417, ReadMicroPDF417, 1) \
	GET_SET(int16_t, ShortCode128MinLength, ShortCode128MinLength, 0) GET_SET(BOOL, ReadShortCode128, ReadShortCode128, 1) \
	GET_SET(BOOL, ReadDataMatrix, ReadDataMatrix, 1) GET_SET(BOOL, ReadQRCode, ReadQRCode, 1) \
	GET_SET(BOOL, ReadDatabar, ReadDatabar, 1) GET_SET(BOOL, PdfImageOnly, PdfImageOnly, 0) \
	GET_SET(int16_t, DatabarOptions, DatabarOptions, 0) GET_SET(int16_t, ColorProcessingLevel, ColorProcessingLevel, 0) \
	GET_SET(int16_t, PdfImageExtractOptions, PdfImageExtractOptions, 0) GET_SET(int16_t, PdfImageRasterOptions, PdfImageRasterOptions, 0) \
	GET_SET(BOOL, UseFastScan, UseFastScan, 0) GET_SET(BOOL, BarcodesAtTopOfPage, BarcodesAtTopOfPage, 0) \
	GET_SET(int16_t, FastScanLineJump, FastScanLineJump, 0) GET_SET(int16_t, MaxBarcodesPerPage, MaxBarcodesPerPage, 0) \
	GET_SET(BOOL, SkewedDatamatrix, SkewedDatamatrix, 0) GET_SET(int, TimeOut, TimeOut, 0) \
	GET_SET(BOOL, SkewedLinear, SkewedLinear, 0) GET_SET(int16_t, ReportUnreadBarcodes, ReportUnreadBarcodes, 0) \
	GET_SET(int16_t, ShowCodabarStartStop, ShowCodabarStartStop, 0)

struct Settings
{
#define FIELD(T, Field, Name, Default) int Field = Default;
	SETTINGS(FIELD, FIELD)
	int FilePathEncoding = 0;
};

static const struct { const char *name; int Settings::*field; } settingList[] = {
#define ENTRY(T, Field, Name, Default) { #Field, &Settings::Field },
	SETTINGS(ENTRY, ENTRY)
	{ "FilePathEncoding", &Settings::FilePathEncoding },
};

// The decoder's formats, the name given for each and the Read* setting that turns it on
static const struct { BarcodeFormat format; const char *type; int Settings::*flag; } kinds[] = {
	{ BarcodeFormat::Code39, "CODE39", &Settings::ReadCode39 }, { BarcodeFormat::Code93, "CODE93", &Settings::ReadCode93 },
	{ BarcodeFormat::Code128, "CODE128", &Settings::ReadCode128 }, { BarcodeFormat::ITF, "CODE25", &Settings::ReadCode25 },
	{ BarcodeFormat::EAN8, "EAN8", &Settings::ReadEAN8 }, { BarcodeFormat::EAN13, "EAN13", &Settings::ReadEAN13 },
	{ BarcodeFormat::UPCA, "UPCA", &Settings::ReadUPCA }, { BarcodeFormat::UPCE, "UPCE", &Settings::ReadUPCE },
	{ BarcodeFormat::Codabar, "CODABAR", &Settings::ReadCodabar }, { BarcodeFormat::PDF417, "PDF417", &Settings::ReadPDF417 },
	{ BarcodeFormat::DataMatrix, "DATAMATRIX", &Settings::ReadDataMatrix }, { BarcodeFormat::QRCode, "QRCODE", &Settings::ReadQRCode },
	{ BarcodeFormat::DataBar, "DATABAR", &Settings::ReadDatabar }, { BarcodeFormat::DataBarExpanded, "DATABAR", &Settings::ReadDatabar },
};

struct Barcode
{
	std::string value, type;
	int tlx, tly, brx, bry, direction, page;
};

// Codes for mtGetLastError
enum { ErrorNone, ErrorOpen, ErrorImage, ErrorWrite, ErrorArgument };

struct Instance
{
	Settings s;
	std::string pattern, tifSplitPath, licenseKey;
	int scanRect[4] = { 0, 0, 0, 0 };
	std::vector<Barcode> results;
	int lastError = 0, lastWinError = 0;
};

static int fail(Instance *h, int error, int winError)
{
	h->lastError = error;
	h->lastWinError = winError;
	return 0;
}

// --- The libgdiplus calls used to read image files and GDI+ bitmaps ---

extern "C" {
	struct GdipGuid { uint32_t a; uint16_t b, c; uint8_t d[8]; };
	struct GdipRect { int x, y, width, height; };
	// libgdiplus's BitmapData is larger than the Windows one, hence the room after it
	struct GdipBitmapData { uint32_t width, height; int32_t stride; int32_t format; uint8_t *scan0; uintptr_t reserved; uint8_t room[128]; };
	struct GdipStartupInput { uint32_t version; void *callback; BOOL noThread, noCodecs; };
	int GdiplusStartup(uintptr_t *token, const GdipStartupInput *input, void *output);
	int GdipLoadImageFromFile(const char16_t *file, void **image);
	int GdipDisposeImage(void *image);
	int GdipGetImageWidth(void *image, uint32_t *width);
	int GdipGetImageHeight(void *image, uint32_t *height);
	int GdipImageGetFrameCount(void *image, const GdipGuid *dimension, uint32_t *count);
	int GdipImageSelectActiveFrame(void *image, const GdipGuid *dimension, uint32_t index);
	int GdipBitmapLockBits(void *bitmap, const GdipRect *rect, uint32_t flags, int32_t format, GdipBitmapData *data);
	int GdipBitmapUnlockBits(void *bitmap, GdipBitmapData *data);
}

static const GdipGuid pageDimension = { 0x7462dc86, 0x6180, 0x4c7e, { 0x8e, 0x3f, 0xee, 0x73, 0x33, 0xa7, 0xa4, 0x83 } };
static const int32_t format32bppArgb = 0x0026200A;
static const uint32_t lockRead = 1;

static void startGdiplus()
{
	static uintptr_t token = 0;
	GdipStartupInput input = { 1, nullptr, 0, 0 };
	if (!token)
		GdiplusStartup(&token, &input, nullptr);
}

// --- Decoding ---

// Decodes one page into the results, looking only inside the scan rectangle when one is set
static void scanView(Instance *h, const ImageView &image, int page)
{
	BarcodeFormats formats;
	for (auto &kind : kinds)
		if (h->s.*kind.flag)
			formats |= kind.format;
	if (formats.empty() || (!h->s.MultipleRead && !h->results.empty()))
		return;
	int left = 0, top = 0;
	ImageView view = image;
	const int *r = h->scanRect;
	if (r[2] > r[0] && r[3] > r[1]) {
		left = std::max(0, r[0]), top = std::max(0, r[1]);
		if (left >= image.width() || top >= image.height())
			return;
		view = image.cropped(left, top, r[2] - left, r[3] - top);
	}
	DecodeHints hints;
	hints.setFormats(formats);
	for (auto &found : ReadBarcodes(view, hints)) {
		if (!found.isValid())
			continue;
		Barcode b = { found.text(), "", INT32_MAX, INT32_MAX, INT32_MIN, INT32_MIN, 0, page };
		for (auto &kind : kinds)
			if (kind.format == found.format())
				b.type = kind.type;
		for (auto &p : found.position()) {
			b.tlx = std::min(b.tlx, left + p.x), b.tly = std::min(b.tly, top + p.y);
			b.brx = std::max(b.brx, left + p.x), b.bry = std::max(b.bry, top + p.y);
		}
		// Orientation in degrees clockwise: 0 left to right (1), 90 top to bottom (2), 180 (4), 270 (8)
		b.direction = 1 << (((int)std::lround(found.orientation() / 90.0) % 4 + 4) % 4);
		h->results.push_back(b);
		if (!h->s.MultipleRead)
			break;
	}
}

// Turns rows of 1, 8, 24 or 32 bits a pixel into grey; palette gives the grey of each index
static void scanRows(Instance *h, const uint8_t *bits, int width, int height, int stride, int bitsPixel, const uint8_t *palette, bool bottomUp)
{
	std::vector<uint8_t> grey((size_t)width * height);
	for (int y = 0; y < height; y++) {
		const uint8_t *row = bits + (size_t)(bottomUp ? height - 1 - y : y) * stride;
		for (int x = 0; x < width; x++) {
			const uint8_t *p = row + x * (bitsPixel / 8);
			grey[(size_t)y * width + x] = bitsPixel == 1 ? palette[(row[x >> 3] >> (7 - (x & 7))) & 1]
				: bitsPixel == 8 ? palette[*p] : RGBToLum(p[2], p[1], p[0]);
		}
	}
	scanView(h, ImageView(grey.data(), width, height, ImageFormat::Lum), 1);
}

// Locks a libgdiplus bitmap as 32 bits a pixel and decodes it
static bool scanGdipBitmap(Instance *h, void *bitmap, int page)
{
	uint32_t width = 0, height = 0;
	GdipGetImageWidth(bitmap, &width);
	GdipGetImageHeight(bitmap, &height);
	GdipRect rect = { 0, 0, (int)width, (int)height };
	GdipBitmapData data;
	if (GdipBitmapLockBits(bitmap, &rect, lockRead, format32bppArgb, &data) != 0)
		return false;
	scanView(h, ImageView(data.scan0, width, height, ImageFormat::BGRX, data.stride), page);
	GdipBitmapUnlockBits(bitmap, &data);
	return true;
}

static bool scanPdf(Instance *h, const char *path)
{
	std::unique_ptr<poppler::document> doc(poppler::document::load_from_file(path));
	if (!doc)
		return fail(h, ErrorImage, 0);
	poppler::page_renderer renderer;
	renderer.set_image_format(poppler::image::format_gray8);
	for (int n = 1; n <= doc->pages(); n++) {
		if (h->s.PageNo && h->s.PageNo != n)
			continue;
		std::unique_ptr<poppler::page> page(doc->create_page(n - 1));
		poppler::image image = renderer.render_page(page.get(), h->s.PdfDpi, h->s.PdfDpi);
		scanView(h, ImageView((const uint8_t *)image.const_data(), image.width(), image.height(), ImageFormat::Lum, image.bytes_per_row()), n);
	}
	return true;
}

static bool scanImageFile(Instance *h, const char *path)
{
	std::u16string name;
	for (const unsigned char *c = (const unsigned char *)path; *c; ) {
		uint32_t code = *c < 0x80 ? *c++ : *c < 0xE0 ? *c++ & 0x1F : *c < 0xF0 ? *c++ & 0x0F : *c++ & 0x07;
		while ((*c & 0xC0) == 0x80)
			code = (code << 6) | (*c++ & 0x3F);
		if (code >= 0x10000)
			name += (char16_t)(0xD7C0 + (code >> 10)), code = 0xDC00 | (code & 0x3FF);
		name += (char16_t)code;
	}
	startGdiplus();
	void *image = nullptr;
	if (GdipLoadImageFromFile(name.c_str(), &image) != 0)
		return fail(h, ErrorImage, 0);
	uint32_t pages = 1;
	if (GdipImageGetFrameCount(image, &pageDimension, &pages) != 0 || pages == 0)
		pages = 1;
	bool ok = true;
	for (uint32_t n = 1; n <= pages && ok; n++) {
		if (h->s.PageNo && h->s.PageNo != (int)n)
			continue;
		if (pages > 1)
			GdipImageSelectActiveFrame(image, &pageDimension, n - 1);
		ok = scanGdipBitmap(h, image, n) || fail(h, ErrorImage, 0);
	}
	GdipDisposeImage(image);
	return ok;
}

// Adds the barcodes of one file to the results; false when it cannot be read
static bool scanFile(Instance *h, const char *path)
{
	FILE *file = fopen(path, "rb");
	if (!file)
		return fail(h, ErrorOpen, errno);
	fclose(file);
	size_t length = strlen(path);
	if (length >= 4 && strcasecmp(path + length - 4, ".pdf") == 0)
		return scanPdf(h, path);
	return scanImageFile(h, path);
}

// Starts a call: no error yet
static Instance *begin(Instance *h)
{
	h->lastError = h->lastWinError = 0;
	return h;
}

// --- XML ---

// Calls visit(name, text) for each element, the text running to the next tag
static void eachElement(const std::string &xml, const std::function<void(const std::string &, const std::string &)> &visit)
{
	for (size_t at = xml.find('<'); at != std::string::npos; at = xml.find('<', at)) {
		size_t end = xml.find('>', at);
		if (end == std::string::npos)
			break;
		std::string name = xml.substr(at + 1, end - at - 1);
		at = end + 1;
		if (name.empty() || strchr("/?!", name[0]) || name.back() == '/')
			continue;
		name = name.substr(0, name.find_first_of(" \t\r\n"));
		visit(name, xml.substr(at, xml.find('<', at) - at));
	}
}

static std::string trimmed(const std::string &text)
{
	size_t first = text.find_first_not_of(" \t\r\n");
	return first == std::string::npos ? "" : text.substr(first, text.find_last_not_of(" \t\r\n") - first + 1);
}

// Reads XML text, or the file that x names; false when the file cannot be read
static bool readXml(Instance *h, const char *x, bool silent, std::string &xml)
{
	std::string text = trimmed(x);
	if (text.compare(0, 1, "<") == 0) {
		xml = text;
		return true;
	}
	std::ifstream file(x);
	if (!file) {
		int error = errno;
		if (!silent)
			fprintf(stderr, "cannot read %s: %s\n", x, strerror(error));
		return fail(h, ErrorOpen, error);
	}
	std::stringstream content;
	content << file.rdbuf();
	xml = content.str();
	return true;
}

static void loadSettings(Instance *h, const std::string &xml)
{
	eachElement(xml, [h](const std::string &name, const std::string &text) {
		std::string value = trimmed(text);
		for (auto &setting : settingList)
			if (name == setting.name && !value.empty())
				h->s.*setting.field = atoi(value.c_str());
	});
}

static std::string escaped(const std::string &text)
{
	std::string out;
	for (char c : text)
		out += c == '&' ? "&amp;" : c == '<' ? "&lt;" : c == '>' ? "&gt;" : std::string(1, c);
	return out;
}

static bool writeResults(Instance *h, const char *path)
{
	FILE *file = fopen(path, "w");
	if (!file)
		return fail(h, ErrorWrite, errno);
	fprintf(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Results>\n");
	for (auto &b : h->results)
		fprintf(file, "\t<Barcode>\n\t\t<Value>%s</Value>\n\t\t<Type>%s</Type>\n\t\t<Page>%d</Page>\n"
			"\t\t<Left>%d</Left>\n\t\t<Top>%d</Top>\n\t\t<Right>%d</Right>\n\t\t<Bottom>%d</Bottom>\n"
			"\t\t<Direction>%d</Direction>\n\t</Barcode>\n",
			escaped(b.value).c_str(), b.type.c_str(), b.page, b.tlx, b.tly, b.brx, b.bry, b.direction);
	fprintf(file, "</Results>\n");
	return fclose(file) == 0 || fail(h, ErrorWrite, errno);
}

// --- The calls ---

API int getFunctionalityLevel()
{
	return 3;
}

API Instance *mtCreateBarcodeInstance()
{
	return new Instance();
}

API void *mtDestroyBarcodeInstance(Instance *h)
{
	delete h;
	return nullptr;
}

#define GETTER(T, Field, Name, Default) API T mtGet##Name(Instance *h) { return (T)h->s.Field; }
#define SETTER(T, Field, Name, Default) API T mtSet##Name(Instance *h, T value) { return (T)(h->s.Field = value); }
#define GETTER_SETTER(T, Field, Name, Default) GETTER(T, Field, Name, Default) SETTER(T, Field, Name, Default)
SETTINGS(GETTER_SETTER, SETTER)

API const char *mtSetPattern(Instance *h, const char *value)
{
	return (h->pattern = value).c_str();
}

API const char *mtSetTifSplitPath(Instance *h, const char *value)
{
	return (h->tifSplitPath = value).c_str();
}

API const char *mtSetLicenseKey(Instance *h, const char *value)
{
	return (h->licenseKey = value).c_str();
}

API int mtGetLastError(Instance *h)
{
	return h->lastError;
}

API int mtGetLastWinError(Instance *h)
{
	return h->lastWinError;
}

API int mtLoadXMLSettings(Instance *h, const char *x, BOOL silent)
{
	std::string xml;
	if (!readXml(begin(h), x, silent, xml))
		return 0;
	loadSettings(h, xml);
	return 1;
}

API int mtExportXMLSettings(Instance *h, const char *path)
{
	begin(h);
	FILE *file = fopen(path, "w");
	if (!file)
		return fail(h, ErrorWrite, errno);
	fprintf(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Settings>\n");
	for (auto &setting : settingList)
		fprintf(file, "\t<%s>%d</%s>\n", setting.name, h->s.*setting.field, setting.name);
	fprintf(file, "</Settings>\n");
	return fclose(file) == 0 || fail(h, ErrorWrite, errno);
}

API int mtSaveResults(Instance *h, const char *path)
{
	return writeResults(begin(h), path);
}

// Loads the settings in the input, scans each file that a <File> element names and writes all
// their results to the output
API int mtProcessXML(Instance *h, const char *input, const char *output, BOOL silent)
{
	std::string xml;
	if (!readXml(begin(h), input, silent, xml))
		return 0;
	loadSettings(h, xml);
	h->results.clear();
	bool ok = true;
	eachElement(xml, [&](const std::string &name, const std::string &text) {
		std::string path = trimmed(text);
		if (name == "File" && !scanFile(h, path.c_str())) {
			ok = false;
			if (!silent)
				fprintf(stderr, "cannot scan %s\n", path.c_str());
		}
	});
	if (!writeResults(h, output)) {
		if (!silent)
			fprintf(stderr, "cannot write %s: %s\n", output, strerror(h->lastWinError));
		return 0;
	}
	return ok;
}

API int16_t mtScanBarCode(Instance *h, const char *path)
{
	begin(h)->results.clear();
	return scanFile(h, path) ? (int16_t)h->results.size() : -1;
}

// Top-down rows of 1 (0 black, 1 white), 8 (grey) or 24 (BGR) bits a pixel
API int16_t mtScanBarCodeFromBitmapA(Instance *h, int type, int width, int height, int widthBytes, int planes, int bitsPixel, const uint8_t *bits)
{
	begin(h)->results.clear();
	if (bitsPixel != 1 && bitsPixel != 8 && bitsPixel != 24)
		return fail(h, ErrorArgument, EINVAL), -1;
	uint8_t grey[256];
	for (int i = 0; i < 256; i++)
		grey[i] = bitsPixel == 1 ? i * 255 : i;
	scanRows(h, bits, width, height, widthBytes, bitsPixel, grey, false);
	return (int16_t)h->results.size();
}

// Under Mono the handle is a libgdiplus bitmap
API int16_t mtScanBarCodeFromBitmap(Instance *h, void *hBitmap)
{
	begin(h)->results.clear();
	if (!scanGdipBitmap(h, hBitmap, 1))
		return fail(h, ErrorImage, 0), -1;
	return (int16_t)h->results.size();
}

// A packed DIB: BITMAPINFOHEADER, colour table, rows padded to 4 bytes, bottom-up when the
// height is positive
API int16_t mtScanBarCodeFromDIB(Instance *h, const uint8_t *dib)
{
	begin(h)->results.clear();
	int32_t size, width, height, compression, used;
	int16_t bitsPixel;
	memcpy(&size, dib, 4), memcpy(&width, dib + 4, 4), memcpy(&height, dib + 8, 4);
	memcpy(&bitsPixel, dib + 14, 2), memcpy(&compression, dib + 16, 4), memcpy(&used, dib + 32, 4);
	if (bitsPixel != 1 && bitsPixel != 8 && bitsPixel != 24 && bitsPixel != 32)
		return fail(h, ErrorArgument, EINVAL), -1;
	int colours = bitsPixel <= 8 ? (used ? used : 1 << bitsPixel) : 0;
	const uint8_t *table = dib + size, *bits = table + colours * 4 + (compression == 3 ? 12 : 0);
	uint8_t grey[256] = { 0 };
	for (int i = 0; i < colours && i < 256; i++)
		grey[i] = RGBToLum(table[i * 4 + 2], table[i * 4 + 1], table[i * 4]);
	scanRows(h, bits, width, std::abs(height), (width * bitsPixel + 31) / 32 * 4, bitsPixel, grey, height > 0);
	return (int16_t)h->results.size();
}

// Mapping mode 0: pixels. An empty rectangle means the whole image.
API BOOL mtSetScanRectA(Instance *h, int tlx, int tly, int brx, int bry, int16_t mode)
{
	int rect[4] = { tlx, tly, brx, bry };
	memcpy(h->scanRect, rect, sizeof rect);
	return 1;
}

static const Barcode *result(Instance *h, int16_t index)
{
	static const Barcode none = { "", "", 0, 0, 0, 0, 0, 0 };
	return index >= 1 && index <= (int)h->results.size() ? &h->results[index - 1] : &none;
}

API const char *mtGetBarString(Instance *h, int16_t index) { return result(h, index)->value.c_str(); }
API const char *mtGetBarStringType(Instance *h, int16_t index) { return result(h, index)->type.c_str(); }
API int mtGetBarStringTlx(Instance *h, int16_t index) { return result(h, index)->tlx; }
API int mtGetBarStringTly(Instance *h, int16_t index) { return result(h, index)->tly; }
API int mtGetBarStringBrx(Instance *h, int16_t index) { return result(h, index)->brx; }
API int mtGetBarStringBry(Instance *h, int16_t index) { return result(h, index)->bry; }
API int16_t mtGetBarStringDirection(Instance *h, int16_t index) { return (int16_t)result(h, index)->direction; }
API int mtGetBarStringPage(Instance *h, int16_t index) { return result(h, index)->page; }
