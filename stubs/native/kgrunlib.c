/* Stand-in for KingGrid's function runner kghrseal\bin\KGRunLibTool.dll (SyreRen.KingGrid
   KingGridHelper; the local service stand-in hands its MethodCalls on to it too):
   KG_RunFunction(progId, funcName, paramsJson, res, &resLen) runs funcName with the values of the
   [{"type":..,"value":..}] list and puts {"value":<result>} (UTF-8, NUL-ended) in res; 0 means run.
   The seals go to the soft token's seals/ folder as KG_<n>.json. KGWriteLicensed refuses: no
   licence data can be had (the licence server refuses), so none is valid. The byte arrays come
   without a NUL: the name is matched as a prefix, the list is read up to its closing bracket. */
#include "token.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAXV 8

/* the JSON string at s (on its opening quote) as UTF-8, malloc'd; returns its closing quote */
static const char *kg_string(const char *s, char **out)
{
    char *o = *out = malloc(strlen(s) * 3 + 1);
    unsigned c;
    for (s++; *s && *s != '"'; s++) {
        if (*s != '\\') { *o++ = *s; continue; }
        switch (*++s) {
        case 'n': *o++ = '\n'; break;
        case 'r': *o++ = '\r'; break;
        case 't': *o++ = '\t'; break;
        case 'b': *o++ = '\b'; break;
        case 'f': *o++ = '\f'; break;
        case 'u':
            if (sscanf(s + 1, "%4x", &c) != 1) break;
            s += 4;
            if (c < 0x80) *o++ = c;
            else if (c < 0x800) *o++ = 0xC0 | c >> 6, *o++ = 0x80 | (c & 63);
            else *o++ = 0xE0 | c >> 12, *o++ = 0x80 | (c >> 6 & 63), *o++ = 0x80 | (c & 63);
            break;
        case 0: s--; break;
        default: *o++ = *s;
        }
    }
    *o = 0;
    return s;
}

/* the "value"s of the list, in order */
static int kg_values(const char *s, char **v)
{
    int depth = 0, n = 0, want = 0;
    char *str;
    for (; *s; s++) {
        if (*s == '[' || *s == '{') depth++;
        else if (*s == ']' || *s == '}') { if (--depth <= 0) break; }
        else if (*s == '"') {
            s = kg_string(s, &str);
            const char *t = *s ? s + 1 : s;
            while (*t == ' ' || *t == '\t' || *t == '\r' || *t == '\n') t++;
            if (*t == ':') { want = strcmp(str, "value") == 0; free(str); }
            else if (want && n < MAXV) v[n++] = str, want = 0;
            else free(str);
            if (!*s) break;
        } else if (want && n < MAXV && (*s == '-' || (*s >= '0' && *s <= '9'))) {
            size_t l = strspn(s, "-0123456789.");
            v[n++] = strndup(s, l);
            want = 0;
            s += l - 1;
        }
    }
    return n;
}

static int is(const char *func, const char *name)
{
    return strncmp(func, name, strlen(name)) == 0;
}

static int kg_count(void)
{
    int n = 0;
    free(sl_list("KG", &n));
    return n;
}

int KG_RunFunction(const char *progId, const char *funcName, const char *paramJson, char *res, int *resLen)
{
    char *v[MAXV] = { 0 }, *value = NULL, id[16], *q[4];
    int n, i, rc = 0;
    (void)progId;
    if (!funcName || !paramJson || !res || !resLen || *resLen <= 0) return -1;
    n = kg_values(paramJson, v);
    if (is(funcName, "KGWriteLicensed"))
        value = strdup("{\"result\":false,\"errcode\":-2,\"errmsg\":\"授权数据无效\"}");
    else if (is(funcName, "WebDeleteLicence"))
        value = strdup("\"0\"");
    else if (is(funcName, "WebOpenKeyExt"))
        value = strdup(tk_present() ? "\"1\"" : "\"-1\"");
    else if (is(funcName, "KGGetKeyInfo"))
        value = strdup(kg_count() > 0 ? "{\"result\":true}" : "{\"result\":false}");
    else if (is(funcName, "WebDeleteSealList"))
        value = strdup(sl_clear("KG") ? "\"0\"" : "\"-1\"");
    else if (is(funcName, "KGDelOrdinarySeal"))
        value = strdup(sl_clear("KG") ? "{\"result\":true}" : "{\"result\":false,\"errcode\":-1,\"errmsg\":\"未检测到UKey\"}");
    else if (is(funcName, "KGAddOrdinarySeal") && n >= 6) {
        /* picture, width, height, flag, user name, seal name, flag */
        char *json;
        q[0] = sl_quote(v[5]), q[1] = sl_quote(v[0]), q[2] = sl_quote(v[4]), q[3] = sl_quote(v[1]);
        json = malloc(strlen(q[0]) + strlen(q[1]) + strlen(q[2]) + 2 * strlen(q[3]) + 160);
        sprintf(json, "{\"sealtype\":\"\",\"sealname\":%s,\"sealpic\":%s,\"projectcode\":[],\"validend\":\"\",\"username\":%s,\"width\":%s,\"height\":%s}",
                q[0], q[1], q[2], q[3], q[3]);
        snprintf(id, sizeof id, "%03d", kg_count() + 1);
        value = strdup(sl_write("KG", id, json) ? "{\"result\":true}" : "{\"result\":false,\"errcode\":-1,\"errmsg\":\"未检测到UKey\"}");
        for (i = 0; i < 4; i++) free(q[i]);
        free(json);
    } else
        rc = -1;
    if (value) {
        if ((int)strlen(value) + 11 > *resLen) rc = -1;
        else *resLen = sprintf(res, "{\"value\":%s}", value);
    }
    for (i = 0; i < n; i++) free(v[i]);
    free(value);
    return rc;
}
