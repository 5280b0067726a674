/* Reading the soft token folder (stubs/SoftToken, found through SOFTTOKEN_DIR) for the native
   stand-ins of the USB key's driver DLLs, the CSP and the key tools. */
#ifndef TOKEN_H
#define TOKEN_H
#include <stddef.h>
#include <openssl/evp.h>
#include <openssl/x509.h>

#define TK_NAME 256
/* container types as GM/T 0016 SKF_GetContainerType reports them */
#define TK_EMPTY 0
#define TK_RSA 1
#define TK_ECC 2

/* handles of the stand-ins; a value that is not a live handle (a length, zero) is refused */
typedef struct {
    char kind;
    int login, type, index;
    void *parent;
    EVP_MD_CTX *md;
    EVP_CIPHER_CTX *cx;
    unsigned char dig[64];
    unsigned int dlen;
    char name[TK_NAME];
} tk_obj;
tk_obj *tk_open(char kind);
tk_obj *tk_get(void *h, char kind);
int tk_close(void *h, char kind);

int tk_path(char *out, size_t n, const char *name);
int tk_read(const char *name, char *buf, size_t n);
int tk_has(const char *name);
int tk_present(void);
int tk_container(char *name);
int tk_container_is(const char *name);
int tk_container_type(void);
int tk_has_cert(void);
int tk_delete_container(const char *name);
EVP_PKEY *tk_key(const char *name);
int tk_cert_der(const char *name, unsigned char *out, size_t *len);

/* the token's seals/ folder (seals.c): one JSON object per seal in seals/<vendor>_<id>.json */
int sl_clear(const char *vendor);
int sl_write(const char *vendor, const char *id, const char *json);
char *sl_list(const char *vendor, int *count);
char *sl_quote(const char *s);
void *sl_bstr(const char *utf8);

#endif
