/*
 * Stand-in for the one kernel32 call that DataFinderHelperDll makes: LoadLibraryExW.
 * For "<dir>/<Name>.dll" it loads "<dir>/lib<Name>.so" with dlopen and returns the handle, NULL on
 * failure. A bare "<Name>.dll" is looked for in the application's folder, as Windows' normal search
 * does first: the folder of this library, which the build copies there. Mono maps kernel32.dll to
 * this library through the assembly's .dll.config.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

void *LoadLibraryExW(const uint16_t *fileName, void *file, uint32_t flags)
{
    (void)file;
    (void)flags;
    if (fileName == NULL)
    {
        return NULL;
    }

    size_t length = 0;
    while (fileName[length] != 0)
    {
        length++;
    }

    /* Paths are taken as ASCII/Latin-1 here; other characters become '?'. */
    char *path = malloc(length + 1);
    if (path == NULL)
    {
        return NULL;
    }
    for (size_t i = 0; i < length; i++)
    {
        path[i] = fileName[i] < 0x100 ? (char)(fileName[i] == '\\' ? '/' : fileName[i]) : '?';
    }
    path[length] = 0;

    char *slash = strrchr(path, '/');
    const char *name = slash != NULL ? slash + 1 : path;
    const char *dir = path;
    size_t dirLength = slash != NULL ? (size_t)(slash - path) + 1 : 0;
    Dl_info self;
    if (slash == NULL && dladdr((void *)LoadLibraryExW, &self) != 0 && strrchr(self.dli_fname, '/') != NULL)
    {
        dir = self.dli_fname;
        dirLength = (size_t)(strrchr(dir, '/') - dir) + 1;
    }
    size_t nameLength = strlen(name);
    if (nameLength > 4 && strcasecmp(name + nameLength - 4, ".dll") == 0)
    {
        nameLength -= 4;
    }

    char *soPath = malloc(dirLength + nameLength + 8);
    if (soPath == NULL)
    {
        free(path);
        return NULL;
    }
    sprintf(soPath, "%.*slib%.*s.so", (int)dirLength, dir, (int)nameLength, name);

    void *handle = dlopen(soPath, RTLD_NOW | RTLD_GLOBAL);
    free(soPath);
    free(path);
    return handle;
}
