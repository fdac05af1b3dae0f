/*
 * Stand-in for the game engine's native launcher library bin/mCore.dll, which can't be had.
 * It exports the two functions that MainWindow imports and answers them from the data file
 * bin/launcher.lbin in the current folder: a text file of this stand-in's own, one value a line:
 * the project's name, the mode, the debug flag (0/1), the GRM flag (0/1), then the paths of the
 * logo, the icon and the background image.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#define MCORE_API __declspec(dllexport)
#define MCORE_CALL __stdcall
#else
#define MCORE_API __attribute__((visibility("default")))
#define MCORE_CALL
#endif

typedef void (MCORE_CALL *callback)(const char *s);

enum { NAME, MODE, DBG, GRM, LOGO, ICON, BG, LINES };

/* Reads the data file's lines into lbin; returns 0 when it can't be read whole. */
static int read_lbin(char lbin[LINES][1024])
{
	FILE *f = fopen("bin/launcher.lbin", "r");
	int n = 0;
	if (!f)
		return 0;
	while (n < LINES && fgets(lbin[n], sizeof lbin[n], f)) {
		lbin[n][strcspn(lbin[n], "\r\n")] = '\0';
		n++;
	}
	fclose(f);
	return n == LINES;
}

/* Size of the file at path in bytes, 0 when it can't be opened. */
static int file_size(const char *path)
{
	FILE *f = fopen(path, "rb");
	long size;
	if (!f)
		return 0;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fclose(f);
	return size < 0 ? 0 : (int)size;
}

/* Copies the file at path into buf, which holds file_size(path) bytes. */
static void file_copy(const char *path, unsigned char *buf)
{
	int size = file_size(path);
	FILE *f;
	if (!buf || size == 0 || !(f = fopen(path, "rb")))
		return;
	fread(buf, 1, (size_t)size, f);
	fclose(f);
}

MCORE_API void MCORE_CALL DataMemory(int *logo, int *icon, int *bg)
{
	char lbin[LINES][1024];
	int ok = read_lbin(lbin);
	*logo = ok ? file_size(lbin[LOGO]) : 0;
	*icon = ok ? file_size(lbin[ICON]) : 0;
	*bg = ok ? file_size(lbin[BG]) : 0;
}

MCORE_API int MCORE_CALL Open(callback prj, callback lkey, int *dbg, int *grm,
	unsigned char *logo, unsigned char *icon, unsigned char *bg)
{
	char lbin[LINES][1024];
	if (!read_lbin(lbin))
		return 1;
	prj(lbin[NAME]);
	lkey(lbin[MODE]);
	*dbg = atoi(lbin[DBG]) != 0;
	*grm = atoi(lbin[GRM]) != 0;
	file_copy(lbin[LOGO], logo);
	file_copy(lbin[ICON], icon);
	file_copy(lbin[BG], bg);
	return 0;
}
