/* Soft token reader shared by the native stand-ins (SKF driver, CSP, key tools).
   The folder is $SOFTTOKEN_DIR (see stubs/SoftToken/README.md). The token holds one container,
   named in container.txt; it is an ECC container when sign_key.pem is present, else RSA when
   rsa_key.pem is, else empty. A deleted container's name is added to deleted.txt, and the
   application's files are the plain files of the subfolder files/. */
#include "token.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <openssl/pem.h>

int tk_path(char *out, size_t n, const char *name)
{
    const char *dir = getenv("SOFTTOKEN_DIR");
    if (!dir || !*dir) return 0;
    return snprintf(out, n, "%s/%s", dir, name) < (int)n;
}

int tk_read(const char *name, char *buf, size_t n)
{
    char p[1024];
    FILE *f;
    size_t len;
    if (!tk_path(p, sizeof p, name) || !(f = fopen(p, "rb"))) return -1;
    len = fread(buf, 1, n - 1, f);
    fclose(f);
    while (len && strchr(" \t\r\n", buf[len - 1])) len--;
    buf[len] = 0;
    return (int)len;
}

int tk_has(const char *name)
{
    char p[1024];
    return tk_path(p, sizeof p, name) && access(p, R_OK) == 0;
}

int tk_present(void)
{
    char s[64];
    return tk_read("serial.txt", s, sizeof s) > 0;
}

int tk_container_is(const char *name)
{
    char c[TK_NAME];
    return name && tk_container(c) && strcmp(c, name) == 0;
}

int tk_container(char *name)
{
    char del[8192], *line;
    if (tk_read("container.txt", name, TK_NAME) <= 0) return 0;
    if (tk_read("deleted.txt", del, sizeof del) < 0) return 1;
    for (line = strtok(del, "\r\n"); line; line = strtok(NULL, "\r\n"))
        if (strcmp(line, name) == 0) return 0;
    return 1;
}

int tk_container_type(void)
{
    if (tk_has("sign_key.pem")) return TK_ECC;
    if (tk_has("rsa_key.pem")) return TK_RSA;
    return TK_EMPTY;
}

int tk_has_cert(void)
{
    return tk_has("sign_cert.pem") || tk_has("enc_cert.pem") || tk_has("rsa_cert.pem");
}

int tk_delete_container(const char *name)
{
    char p[1024];
    FILE *f;
    if (!tk_container_is(name) || !tk_path(p, sizeof p, "deleted.txt") || !(f = fopen(p, "a")))
        return 0;
    fprintf(f, "%s\n", name);
    fclose(f);
    return 1;
}

EVP_PKEY *tk_key(const char *name)
{
    char p[1024];
    FILE *f;
    EVP_PKEY *k;
    if (!tk_path(p, sizeof p, name) || !(f = fopen(p, "r"))) return NULL;
    k = PEM_read_PrivateKey(f, NULL, NULL, NULL);
    fclose(f);
    return k;
}

/* DER of a PEM certificate; with out NULL only *len is set. Returns 0 when missing. */
int tk_cert_der(const char *name, unsigned char *out, size_t *len)
{
    char p[1024];
    FILE *f;
    X509 *x;
    int n;
    if (!tk_path(p, sizeof p, name) || !(f = fopen(p, "r"))) return 0;
    x = PEM_read_X509(f, NULL, NULL, NULL);
    fclose(f);
    if (!x) return 0;
    n = i2d_X509(x, NULL);
    if (out && n > 0 && (size_t)n <= *len) i2d_X509(x, &out);
    X509_free(x);
    if (n <= 0) return 0;
    *len = (size_t)n;
    return 1;
}

static tk_obj *live[64];

tk_obj *tk_open(char kind)
{
    int i;
    for (i = 0; i < 64; i++)
        if (!live[i] && (live[i] = calloc(1, sizeof(tk_obj)))) {
            live[i]->kind = kind;
            return live[i];
        }
    return NULL;
}

tk_obj *tk_get(void *h, char kind)
{
    int i;
    for (i = 0; h && i < 64; i++)
        if (live[i] == h) return live[i]->kind == kind ? live[i] : NULL;
    return NULL;
}

int tk_close(void *h, char kind)
{
    int i;
    tk_obj *o = tk_get(h, kind);
    if (!o) return 0;
    for (i = 0; i < 64; i++)
        if (live[i] == o) live[i] = NULL;
    EVP_MD_CTX_free(o->md);
    EVP_CIPHER_CTX_free(o->cx);
    free(o);
    return 1;
}
