/* The seals the seal vendors' tools keep on the soft token: the folder seals/ of $SOFTTOKEN_DIR,
   one JSON object (UTF-8) per seal in seals/<vendor>_<id>.json, vendor XS, KG or HR (see
   stubs/SoftToken/README.md). Shared by the native stand-ins of the vendors' tools. */
#include "token.h"
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static const char *want;

static int sl_pick(const struct dirent *e)
{
    size_t n = strlen(want), l = strlen(e->d_name);
    return strncmp(e->d_name, want, n) == 0 && e->d_name[n] == '_' && l > n + 5 && strcmp(e->d_name + l - 5, ".json") == 0;
}

/* the vendor's seal files in name order; -1 without a token */
static int sl_scan(const char *vendor, char *dir, size_t n, struct dirent ***list)
{
    if (!tk_present() || !tk_path(dir, n, "seals")) return -1;
    mkdir(dir, 0755);
    want = vendor;
    return scandir(dir, list, sl_pick, alphasort);
}

int sl_clear(const char *vendor)
{
    char dir[1024], p[1400];
    struct dirent **list;
    int i, n = sl_scan(vendor, dir, sizeof dir, &list);
    for (i = 0; i < n; i++) {
        snprintf(p, sizeof p, "%s/%s", dir, list[i]->d_name);
        unlink(p);
        free(list[i]);
    }
    if (n >= 0) free(list);
    return n >= 0;
}

int sl_write(const char *vendor, const char *id, const char *json)
{
    char p[1400];
    FILE *f;
    if (!tk_present() || !tk_path(p, 1024, "seals")) return 0;
    mkdir(p, 0755);
    snprintf(p + strlen(p), sizeof p - strlen(p), "/%s_%s.json", vendor, id);
    if (!(f = fopen(p, "wb"))) return 0;
    fputs(json, f);
    return fclose(f) == 0;
}

/* {"seallist":[the vendor's seals]}, malloc'd; *count seals */
char *sl_list(const char *vendor, int *count)
{
    char dir[1024], p[1400], *out = malloc(16), *more;
    struct dirent **list;
    size_t len = 13;
    long size;
    FILE *f;
    int i, got = 0, n = sl_scan(vendor, dir, sizeof dir, &list);
    strcpy(out, "{\"seallist\":[");
    for (i = 0; i < n; i++) {
        snprintf(p, sizeof p, "%s/%s", dir, list[i]->d_name);
        free(list[i]);
        if (!(f = fopen(p, "rb"))) continue;
        fseek(f, 0, SEEK_END);
        size = ftell(f);
        rewind(f);
        if (size > 0 && (more = realloc(out, len + size + 4))) {
            out = more;
            if (got++) out[len++] = ',';
            len += fread(out + len, 1, size, f);
        }
        fclose(f);
    }
    if (n >= 0) free(list);
    strcpy(out + len, "]}");
    if (count) *count = got;
    return out;
}

/* s as a quoted JSON string, malloc'd */
char *sl_quote(const char *s)
{
    char *q = malloc(strlen(s) * 6 + 3), *o = q;
    *o++ = '"';
    for (; *s; s++) {
        if (*s == '"' || *s == '\\') *o++ = '\\', *o++ = *s;
        else if ((unsigned char)*s < 0x20) o += sprintf(o, "\\u%04x", *s);
        else *o++ = *s;
    }
    strcpy(o, "\"");
    return q;
}

/* A BSTR as Mono reads and frees it off Windows (length in bytes, then UTF-16; malloc) */
void *sl_bstr(const char *utf8)
{
    const unsigned char *u = (const unsigned char *)utf8;
    unsigned char *b = malloc(4 + 2 * strlen(utf8) + 2);
    uint16_t *w = (uint16_t *)(b + 4);
    uint32_t k = 0, c;
    while ((c = *u++)) {
        if (c >= 0xF0 && u[0] && u[1] && u[2]) {
            c = ((c & 7) << 18 | (u[0] & 63) << 12 | (u[1] & 63) << 6 | (u[2] & 63)) - 0x10000;
            u += 3;
            w[k++] = 0xD800 | c >> 10;
            c = 0xDC00 | (c & 1023);
        } else if (c >= 0xE0 && u[0] && u[1]) {
            c = (c & 15) << 12 | (u[0] & 63) << 6 | (u[1] & 63);
            u += 2;
        } else if (c >= 0xC0 && u[0]) {
            c = (c & 31) << 6 | (u[0] & 63);
            u++;
        }
        w[k++] = (uint16_t)c;
    }
    w[k] = 0;
    memcpy(b, &(uint32_t){ k * 2 }, 4);
    return b + 4;
}
