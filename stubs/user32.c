/*
 * Stand-in for Windows' user32.dll, GetClientRect only, built as libuser32.so off Windows. The game
 * window is the BMP picture named by ZHUBAO_SCREEN, so its client size is read from the BMP header.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;

int GetClientRect(void *hwnd, RECT *rect)
{
    const char *path = getenv("ZHUBAO_SCREEN");
    FILE *f = path ? fopen(path, "rb") : NULL;
    unsigned char header[26];
    int32_t width, height;
    if (!f)
        return 0;
    size_t n = fread(header, 1, sizeof header, f);
    fclose(f);
    if (n < sizeof header)
        return 0;
    memcpy(&width, header + 18, 4);
    memcpy(&height, header + 22, 4);
    rect->left = rect->top = 0;
    rect->right = width;
    rect->bottom = height < 0 ? -height : height;
    return 1;
}
