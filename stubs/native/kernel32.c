/* Stand-in for kernel32.dll: LoadLibrary, GetProcAddress and FreeLibrary (as
   SyreRen.USB.NotHostingDLLHandler declares them) over dlopen/dlsym/dlclose. A DLL name or a
   Windows path ("SKF_APP.dll", "C:\...\GEA.dll") finds the stand-in of that base name,
   lib<name>.so or <name>.so, first next to this library, then on the library path. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

void *LoadLibrary(const char *path)
{
    char base[256], dir[1024], p[1400];
    const char *b = path, *s;
    const char *forms[] = { "lib%s.so", "%s.so" };
    Dl_info self;
    size_t n;
    int i;
    void *h;
    if (!path) return NULL;
    for (s = path; *s; s++)
        if (*s == '\\' || *s == '/') b = s + 1;
    n = strlen(b);
    if (n > 4 && strcasecmp(b + n - 4, ".dll") == 0) n -= 4;
    if (n == 0 || n >= sizeof base) return NULL;
    memcpy(base, b, n);
    base[n] = 0;
    dir[0] = 0;
    if (dladdr((void *)LoadLibrary, &self) && self.dli_fname) {
        snprintf(dir, sizeof dir, "%s", self.dli_fname);
        if (strrchr(dir, '/')) *strrchr(dir, '/') = 0; else dir[0] = 0;
    }
    for (i = 0; i < 4; i++) {
        if (i < 2 && !dir[0]) continue;
        n = i < 2 ? (size_t)snprintf(p, sizeof p, "%s/", dir) : 0;
        snprintf(p + n, sizeof p - n, forms[i % 2], base);
        if ((h = dlopen(p, RTLD_NOW | RTLD_LOCAL))) return h;
    }
    if ((h = dlopen(path, RTLD_NOW | RTLD_LOCAL))) return h;
    errno = 126; /* ERROR_MOD_NOT_FOUND */
    return NULL;
}

void *GetProcAddress(void *lib, const char *name)
{
    void *f = lib ? dlsym(lib, name) : NULL;
    if (!f) errno = 127; /* ERROR_PROC_NOT_FOUND */
    return f;
}

int FreeLibrary(void *lib)
{
    return lib && dlclose(lib) == 0;
}
