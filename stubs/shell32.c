/* Stand-in for Windows' shell32.dll, which Mono lacks: only SHGetFileInfo, answering a blank 16x16
   icon for a path that exists and 0 for one that does not. Under Mono an HICON is a libgdiplus
   bitmap handle. */
#include <stddef.h>
#include <stdint.h>
#include <sys/stat.h>

typedef struct {
	void *hIcon;
	int iIcon;
	unsigned int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

typedef struct {
	unsigned int GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

#define PixelFormat32bppARGB 0x26200A

int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);

uintptr_t SHGetFileInfo(const char *pszPath, unsigned int dwFileAttributes, SHFILEINFO *psfi, unsigned int cbFileInfo, unsigned int uFlags)
{
	static uintptr_t token;
	GdiplusStartupInput input = { 1, NULL, 0, 0 };
	struct stat st;

	if (stat(pszPath, &st) != 0)
		return 0;
	if (!token && GdiplusStartup(&token, &input, NULL) != 0)
		return 0;
	return GdipCreateBitmapFromScan0(16, 16, 0, PixelFormat32bppARGB, NULL, &psfi->hIcon) == 0;
}
