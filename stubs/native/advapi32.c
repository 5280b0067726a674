/* Stand-in for the CryptoAPI CSP functions of advapi32.dll that the code calls (SyreRen.USB
   CryptHelper/KeyContainersHelper, AlriRo CryptoAPIHelper/Pkcs1Helper) over the soft token:
   the token's CSP (provider.txt, PROV_RSA_FULL) with its container and RSA key (rsa_key.pem).
   Errors are left in errno, which Mono reads for Marshal.GetLastWin32Error. */
#include "token.h"
#include <errno.h>
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <openssl/rsa.h>

typedef uint32_t DWORD;
typedef int BOOL;

#define PROV_RSA_FULL 1
#define CRYPT_VERIFYCONTEXT 0xF0000000u
#define CRYPT_DELETEKEYSET 0x10
#define CRYPT_MACHINE_KEYSET 0x20
#define CRYPT_SILENT 0x40
#define CRYPT_FIRST 1
#define PP_ENUMCONTAINERS 2
#define AT_SIGNATURE 2
#define CALG_SHA1 0x8004
#define ERROR_INVALID_HANDLE 6
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_FLAGS 0x80090009u
#define NTE_BAD_TYPE 0x8009000Au
#define NTE_BAD_HASH_STATE 0x8009000Bu
#define NTE_NO_KEY 0x8009000Du
#define NTE_BAD_KEYSET 0x80090016u
#define NTE_PROV_TYPE_NOT_DEF 0x80090017u
#define NTE_KEYSET_NOT_DEF 0x80090019u
#define NTE_FAIL 0x80090020u

static BOOL fail(DWORD code)
{
    errno = (int)code;
    return 0;
}

BOOL CryptAcquireContext(void **phProv, const char *pszContainer, const char *pszProvider,
                         DWORD dwProvType, DWORD dwFlags)
{
    char prov[TK_NAME], name[TK_NAME];
    DWORD flags = dwFlags & ~(DWORD)(CRYPT_MACHINE_KEYSET | CRYPT_SILENT);
    tk_obj *p;
    if (dwProvType != PROV_RSA_FULL) return fail(NTE_PROV_TYPE_NOT_DEF);
    if (!tk_present() || tk_read("provider.txt", prov, sizeof prov) <= 0
        || (pszProvider && strcmp(pszProvider, prov) != 0))
        return fail(NTE_KEYSET_NOT_DEF);
    if (pszContainer && *pszContainer) snprintf(name, sizeof name, "%s", pszContainer);
    else if (!tk_container(name)) name[0] = 0;
    if (flags == CRYPT_DELETEKEYSET) {
        if (!tk_delete_container(name)) return fail(NTE_BAD_KEYSET);
        *phProv = NULL;
        return 1;
    }
    if (flags == CRYPT_VERIFYCONTEXT) name[0] = 0;
    else if (flags != 0) return fail(NTE_BAD_FLAGS);
    else if (!tk_container_is(name)) return fail(NTE_BAD_KEYSET);
    if (!(p = tk_open('P'))) return fail(NTE_FAIL);
    strcpy(p->name, name);
    *phProv = p;
    return 1;
}

BOOL CryptReleaseContext(void *hProv, DWORD dwFlags)
{
    return tk_close(hProv, 'P') || fail(ERROR_INVALID_HANDLE);
}

/* PP_ENUMCONTAINERS: one name a call, CRYPT_FIRST starting over */
BOOL CryptGetProvParam(void *hProv, DWORD dwParam, unsigned char *pbData, DWORD *pdwDataLen, DWORD dwFlags)
{
    tk_obj *p = tk_get(hProv, 'P');
    char name[TK_NAME];
    DWORD need;
    if (!p) return fail(ERROR_INVALID_HANDLE);
    if (dwParam != PP_ENUMCONTAINERS) return fail(NTE_BAD_TYPE);
    if (dwFlags & CRYPT_FIRST) p->index = 0;
    if (p->index > 0 || !tk_container(name)) return fail(ERROR_NO_MORE_ITEMS);
    need = (DWORD)strlen(name) + 1;
    if (pbData && *pdwDataLen < need) {
        *pdwDataLen = need;
        return fail(ERROR_MORE_DATA);
    }
    *pdwDataLen = need;
    if (pbData) {
        memcpy(pbData, name, need);
        p->index++;
    }
    return 1;
}

BOOL CryptGetUserKey(void *hProv, DWORD dwKeySpec, void **phUserKey)
{
    tk_obj *p = tk_get(hProv, 'P'), *k;
    if (!p) return fail(ERROR_INVALID_HANDLE);
    if (dwKeySpec != AT_SIGNATURE || !tk_container_is(p->name) || !tk_has("rsa_key.pem"))
        return fail(NTE_NO_KEY);
    if (!(k = tk_open('K'))) return fail(NTE_FAIL);
    k->parent = p;
    *phUserKey = k;
    return 1;
}

BOOL CryptCreateHash(void *hProv, DWORD Algid, void *hKey, DWORD dwFlags, void **phHash)
{
    tk_obj *h;
    if (!tk_get(hProv, 'P')) return fail(ERROR_INVALID_HANDLE);
    if (Algid != CALG_SHA1) return fail(NTE_BAD_ALGID);
    if (dwFlags) return fail(NTE_BAD_FLAGS);
    if (!(h = tk_open('H'))) return fail(NTE_FAIL);
    h->parent = hProv;
    h->md = EVP_MD_CTX_new();
    if (!EVP_DigestInit_ex(h->md, EVP_sha1(), NULL)) {
        tk_close(h, 'H');
        return fail(NTE_FAIL);
    }
    *phHash = h;
    return 1;
}

BOOL CryptHashData(void *hHash, const unsigned char *pbData, DWORD dwDataLen, DWORD dwFlags)
{
    tk_obj *h = tk_get(hHash, 'H');
    if (!h) return fail(ERROR_INVALID_HANDLE);
    if (h->dlen) return fail(NTE_BAD_HASH_STATE);
    return EVP_DigestUpdate(h->md, pbData, dwDataLen) || fail(NTE_FAIL);
}

/* RSA PKCS #1 v1.5 over the hash, returned little-endian as CryptoAPI does; the hash is
   finished by the first call */
BOOL CryptSignHashA(void *hHash, DWORD dwKeySpec, const char *szDescription, DWORD dwFlags,
                    unsigned char *pbSignature, DWORD *pdwSigLen)
{
    tk_obj *h = tk_get(hHash, 'H'), *p;
    EVP_PKEY *k;
    EVP_PKEY_CTX *ctx = NULL;
    size_t n, i;
    unsigned char t;
    int ok;
    if (!h || !(p = tk_get(h->parent, 'P'))) return fail(ERROR_INVALID_HANDLE);
    if (dwKeySpec != AT_SIGNATURE || !tk_container_is(p->name) || !(k = tk_key("rsa_key.pem")))
        return fail(NTE_NO_KEY);
    n = (size_t)EVP_PKEY_get_size(k);
    if (!h->dlen && !EVP_DigestFinal_ex(h->md, h->dig, &h->dlen)) n = 0;
    ok = n > 0;
    if (ok && pbSignature && *pdwSigLen < n) {
        *pdwSigLen = (DWORD)n;
        EVP_PKEY_free(k);
        return fail(ERROR_MORE_DATA);
    }
    if (ok && pbSignature)
        ok = (ctx = EVP_PKEY_CTX_new(k, NULL)) && EVP_PKEY_sign_init(ctx) > 0
            && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0
            && EVP_PKEY_CTX_set_signature_md(ctx, EVP_sha1()) > 0
            && EVP_PKEY_sign(ctx, pbSignature, &n, h->dig, h->dlen) > 0;
    for (i = 0; ok && pbSignature && i < n / 2; i++) {
        t = pbSignature[i];
        pbSignature[i] = pbSignature[n - 1 - i];
        pbSignature[n - 1 - i] = t;
    }
    if (ok) *pdwSigLen = (DWORD)n;
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(k);
    return ok || fail(NTE_FAIL);
}
