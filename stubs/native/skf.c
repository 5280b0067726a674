/* Stand-in for the USB key's SKF driver DLLs (GM/T 0016: SKF_APP.dll, mtoken_gm3000.dll,
   SKFAPI30910.dll, GEA.dll, the soft token's SKF_SoftToken.dll; one library installed under each
   name) over the soft token.
   Only the functions the code loads: device, application, container, certificate and public key
   export, PIN, SM3 digest with the signer's ID (Z value), SM2 signing, SM2 encryption with an
   outside public key, session key import (SM2 or RSA PKCS#1) and SM4 decryption, files. Sizes that the
   project's delegates pass as IntPtr are pointer-sized (size_t) here, the others 32-bit; the
   structs have GM/T 0016's packed layout (DEVINFO 294 bytes, to be declared with Pack = 1). */
#include "token.h"
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <openssl/core_names.h>
#include <openssl/ec.h>
#include <openssl/rsa.h>

typedef uint32_t ULONG;
typedef int BOOL;

#define SAR_OK 0
#define SAR_FAIL 0x0A000001
#define SAR_NOTSUPPORTYETERR 0x0A000003
#define SAR_INVALIDHANDLEERR 0x0A000005
#define SAR_INVALIDPARAMERR 0x0A000006
#define SAR_KEYNOTFOUNTERR 0x0A00001B
#define SAR_CERTNOTFOUNTERR 0x0A00001C
#define SAR_BUFFER_TOO_SMALL 0x0A000020
#define SAR_PIN_INCORRECT 0x0A000024
#define SAR_PIN_LOCKED 0x0A000025
#define SAR_USER_TYPE_INVALID 0x0A00002A
#define SAR_USER_NOT_LOGGED_IN 0x0A00002D
#define SAR_APPLICATION_NOT_EXISTS 0x0A00002E
#define SAR_FILE_NOT_EXIST 0x0A000031
#define SGD_SM3 0x00000001
#define SGD_SM4_CBC 0x00000402
#define USER_TYPE 1
#define MAX_RETRY 10

#pragma pack(push, 1)
typedef struct { unsigned char major, minor; } VERSION;
typedef struct {
    VERSION Version;
    char Manufacturer[64], Issuer[64], Label[32], SerialNumber[32];
    VERSION HWVersion, FirmwareVersion;
    ULONG AlgSymCap, AlgAsymCap, AlgHashCap, DevAuthAlgId, TotalSpace, FreeSpace,
        MaxECCBufferSize, MaxBufferSize;
    unsigned char Reserved[64];
} DEVINFO;
typedef struct { ULONG BitLen; unsigned char X[64], Y[64]; } ECCPUBLICKEYBLOB;
typedef struct { unsigned char r[64], s[64]; } ECCSIGNATUREBLOB;
typedef struct { unsigned char X[64], Y[64], HASH[32]; ULONG CipherLen; unsigned char Cipher[1]; } ECCCIPHERBLOB;
typedef struct { unsigned char IV[32]; ULONG IVLen, PaddingType, FeedBitLen; } BLOCKCIPHERPARAM;
#pragma pack(pop)

static const char DEV[] = "SoftToken", APP[] = "SoftTokenApp";

/* copies need bytes to out when out is given; *len is the room in, the size out */
static ULONG put(const void *src, size_t need, void *out, size_t *len)
{
    size_t room = *len;
    *len = need;
    if (!out) return SAR_OK;
    if (room < need) return SAR_BUFFER_TOO_SMALL;
    memcpy(out, src, need);
    return SAR_OK;
}

static ULONG put32(const void *src, size_t need, void *out, ULONG *len)
{
    size_t l = *len;
    ULONG r = put(src, need, out, &l);
    *len = (ULONG)l;
    return r;
}

/* one name as a list: "name\0\0", or nothing */
static ULONG put_list(const char *name, void *out, size_t *len)
{
    char buf[TK_NAME + 2] = { 0 };
    size_t n = name ? strlen(name) : 0;
    memcpy(buf, name ? name : "", n);
    return put(buf, n ? n + 2 : 0, out, len);
}

ULONG SKF_EnumDev(BOOL bPresent, char *szNameList, size_t *pulSize)
{
    return put_list(tk_present() ? DEV : NULL, szNameList, pulSize);
}

ULONG SKF_ConnectDev(const char *szName, void **phDev)
{
    if (!szName || strcmp(szName, DEV) != 0 || !tk_present()) return SAR_FAIL;
    *phDev = tk_open('D');
    return *phDev ? SAR_OK : SAR_FAIL;
}

ULONG SKF_DisConnectDev(void *hDev)
{
    return tk_close(hDev, 'D') ? SAR_OK : SAR_INVALIDHANDLEERR;
}

ULONG SKF_GetDevInfo(void *hDev, DEVINFO *pDevInfo)
{
    if (!tk_get(hDev, 'D')) return SAR_INVALIDHANDLEERR;
    memset(pDevInfo, 0, sizeof *pDevInfo);
    pDevInfo->Version.major = 1;
    tk_read("provider.txt", pDevInfo->Manufacturer, sizeof pDevInfo->Manufacturer);
    snprintf(pDevInfo->Label, sizeof pDevInfo->Label, "%s", DEV);
    if (tk_read("serial.txt", pDevInfo->SerialNumber, sizeof pDevInfo->SerialNumber) <= 0)
        return SAR_FAIL;
    pDevInfo->AlgAsymCap = 0x00020100 | 0x00010000; /* SGD_SM2_1 | SGD_RSA */
    pDevInfo->AlgHashCap = SGD_SM3;
    return SAR_OK;
}

ULONG SKF_EnumApplication(void *hDev, char *szAppName, size_t *pulSize)
{
    if (!tk_get(hDev, 'D')) return SAR_INVALIDHANDLEERR;
    return put_list(APP, szAppName, pulSize);
}

ULONG SKF_OpenApplication(void *hDev, const char *szAppName, void **phApplication)
{
    if (!tk_get(hDev, 'D')) return SAR_INVALIDHANDLEERR;
    if (!szAppName || strcmp(szAppName, APP) != 0) return SAR_APPLICATION_NOT_EXISTS;
    *phApplication = tk_open('A');
    return *phApplication ? SAR_OK : SAR_FAIL;
}

ULONG SKF_CloseApplication(void *hApplication)
{
    return tk_close(hApplication, 'A') ? SAR_OK : SAR_INVALIDHANDLEERR;
}

/* the tries left are kept in pin_retry.txt; a right PIN sets them back to MAX_RETRY */
ULONG SKF_VerifyPIN(void *hApplication, ULONG ulPINType, const char *szPIN, ULONG *pulRetryCount)
{
    tk_obj *a = tk_get(hApplication, 'A');
    char pin[128], left[16], p[1024];
    int n = MAX_RETRY;
    FILE *f;
    if (!a) return SAR_INVALIDHANDLEERR;
    if (ulPINType != USER_TYPE) return SAR_USER_TYPE_INVALID;
    if (tk_read("pin.txt", pin, sizeof pin) < 0) return SAR_FAIL;
    if (tk_read("pin_retry.txt", left, sizeof left) > 0) n = atoi(left);
    if (n > 0 && szPIN && strcmp(szPIN, pin) == 0) n = MAX_RETRY;
    else if (n > 0) n--;
    *pulRetryCount = (ULONG)n;
    if (tk_path(p, sizeof p, "pin_retry.txt") && (f = fopen(p, "w"))) {
        fprintf(f, "%d\n", n);
        fclose(f);
    }
    if (n == 0) return SAR_PIN_LOCKED;
    a->login = n == MAX_RETRY;
    return a->login ? SAR_OK : SAR_PIN_INCORRECT;
}

ULONG SKF_EnumContainer(void *hApplication, char *szContainerName, size_t *pulSize)
{
    char c[TK_NAME];
    if (!tk_get(hApplication, 'A')) return SAR_INVALIDHANDLEERR;
    return put_list(tk_container(c) ? c : NULL, szContainerName, pulSize);
}

ULONG SKF_OpenContainer(void *hApplication, const char *szContainerName, void **phContainer)
{
    tk_obj *c;
    if (!tk_get(hApplication, 'A')) return SAR_INVALIDHANDLEERR;
    if (!tk_container_is(szContainerName) || !(c = tk_open('C'))) return SAR_FAIL;
    c->parent = hApplication;
    c->type = tk_container_type();
    *phContainer = c;
    return SAR_OK;
}

ULONG SKF_CloseContainer(void *hContainer)
{
    return tk_close(hContainer, 'C') ? SAR_OK : SAR_INVALIDHANDLEERR;
}

ULONG SKF_GetContainerType(void *hContainer, ULONG *pulContainerType)
{
    tk_obj *c = tk_get(hContainer, 'C');
    if (!c) return SAR_INVALIDHANDLEERR;
    *pulContainerType = (ULONG)c->type;
    return SAR_OK;
}

ULONG SKF_ExportCertificate(void *hContainer, BOOL bSignFlag, unsigned char *pbCert, size_t *pulCertLen)
{
    tk_obj *c = tk_get(hContainer, 'C');
    const char *name;
    size_t need;
    if (!c) return SAR_INVALIDHANDLEERR;
    name = c->type == TK_RSA ? (bSignFlag ? "rsa_cert.pem" : NULL)
         : c->type == TK_ECC ? (bSignFlag ? "sign_cert.pem" : "enc_cert.pem") : NULL;
    if (!name || !tk_cert_der(name, NULL, &need)) return SAR_CERTNOTFOUNTERR;
    if (pbCert && *pulCertLen < need) {
        *pulCertLen = need;
        return SAR_BUFFER_TOO_SMALL;
    }
    *pulCertLen = need;
    if (pbCert) tk_cert_der(name, pbCert, pulCertLen);
    return SAR_OK;
}

ULONG SKF_ExportPublicKey(void *hContainer, BOOL bSignFlag, unsigned char *pbBlob, ULONG *pulBlobLen)
{
    tk_obj *c = tk_get(hContainer, 'C');
    ECCPUBLICKEYBLOB blob = { 256 };
    unsigned char pt[65];
    size_t n = 0;
    EVP_PKEY *k;
    if (!c) return SAR_INVALIDHANDLEERR;
    if (c->type != TK_ECC) return SAR_NOTSUPPORTYETERR;
    if (!(k = tk_key(bSignFlag ? "sign_key.pem" : "enc_key.pem"))) return SAR_KEYNOTFOUNTERR;
    EVP_PKEY_get_octet_string_param(k, OSSL_PKEY_PARAM_PUB_KEY, pt, sizeof pt, &n);
    EVP_PKEY_free(k);
    if (n != 65) return SAR_FAIL;
    memcpy(blob.X + 32, pt + 1, 32);
    memcpy(blob.Y + 32, pt + 33, 32);
    return put32(&blob, sizeof blob, pbBlob, pulBlobLen);
}

/* Z = SM3(ENTL || ID || a || b || xG || yG || xA || yA) (GM/T 0003), fed to the digest first */
static int sm2_z(EVP_MD_CTX *md, const ECCPUBLICKEYBLOB *pub, const unsigned char *id, ULONG idlen)
{
    EC_GROUP *g = EC_GROUP_new_by_curve_name(NID_sm2);
    BIGNUM *v[5];
    unsigned char z[32], buf[32], entl[2] = { (unsigned char)(idlen * 8 >> 8), (unsigned char)(idlen * 8) };
    EVP_MD_CTX *zc = EVP_MD_CTX_new();
    int i, ok = g && zc && idlen < 8192;
    for (i = 0; i < 5; i++) v[i] = BN_new();
    ok = ok && EC_GROUP_get_curve(g, v[0], v[1], v[2], NULL)
        && EC_POINT_get_affine_coordinates(g, EC_GROUP_get0_generator(g), v[3], v[4], NULL)
        && EVP_DigestInit_ex(zc, EVP_sm3(), NULL) && EVP_DigestUpdate(zc, entl, 2)
        && EVP_DigestUpdate(zc, id, idlen);
    for (i = 1; ok && i < 5; i++)
        ok = BN_bn2binpad(v[i], buf, 32) == 32 && EVP_DigestUpdate(zc, buf, 32);
    ok = ok && EVP_DigestUpdate(zc, pub->X + 32, 32) && EVP_DigestUpdate(zc, pub->Y + 32, 32)
        && EVP_DigestFinal_ex(zc, z, NULL) && EVP_DigestUpdate(md, z, 32);
    for (i = 0; i < 5; i++) BN_free(v[i]);
    EC_GROUP_free(g);
    EVP_MD_CTX_free(zc);
    return ok;
}

ULONG SKF_DigestInit(void *hDev, ULONG ulAlgID, const ECCPUBLICKEYBLOB *pPubKey,
                     const unsigned char *pucID, ULONG ulIDLen, void **phHash)
{
    tk_obj *h;
    if (!tk_get(hDev, 'D')) return SAR_INVALIDHANDLEERR;
    if (ulAlgID != SGD_SM3) return SAR_NOTSUPPORTYETERR;
    if (!(h = tk_open('H'))) return SAR_FAIL;
    h->md = EVP_MD_CTX_new();
    if (!EVP_DigestInit_ex(h->md, EVP_sm3(), NULL)
        || (pPubKey && ulIDLen && !sm2_z(h->md, pPubKey, pucID, ulIDLen))) {
        tk_close(h, 'H');
        return SAR_FAIL;
    }
    *phHash = h;
    return SAR_OK;
}

/* one-shot: the hash object is spent once the digest has been written */
ULONG SKF_Digest(void *hHash, const unsigned char *pbData, ULONG ulDataLen,
                 unsigned char *pbHashData, ULONG *pulHashLen)
{
    tk_obj *h = tk_get(hHash, 'H');
    if (!h) return SAR_INVALIDHANDLEERR;
    if (!pbHashData) {
        *pulHashLen = 32;
        return SAR_OK;
    }
    if (*pulHashLen < 32) {
        *pulHashLen = 32;
        return SAR_BUFFER_TOO_SMALL;
    }
    *pulHashLen = 32;
    if (!EVP_DigestUpdate(h->md, pbData, ulDataLen) || !EVP_DigestFinal_ex(h->md, pbHashData, NULL)) {
        tk_close(h, 'H');
        return SAR_FAIL;
    }
    tk_close(h, 'H');
    return SAR_OK;
}

ULONG SKF_ECCSignData(void *hContainer, const unsigned char *pbData, ULONG ulDataLen,
                      ECCSIGNATUREBLOB *pSignature)
{
    tk_obj *c = tk_get(hContainer, 'C'), *a;
    EVP_PKEY *k;
    EVP_PKEY_CTX *ctx = NULL;
    unsigned char der[80];
    const unsigned char *q = der;
    size_t n = sizeof der;
    ECDSA_SIG *sig = NULL;
    int ok;
    if (!c) return SAR_INVALIDHANDLEERR;
    if (!(a = tk_get(c->parent, 'A')) || !a->login) return SAR_USER_NOT_LOGGED_IN;
    if (c->type != TK_ECC || ulDataLen != 32) return SAR_INVALIDPARAMERR;
    if (!(k = tk_key("sign_key.pem"))) return SAR_KEYNOTFOUNTERR;
    ok = (ctx = EVP_PKEY_CTX_new(k, NULL)) && EVP_PKEY_sign_init(ctx) > 0
        && EVP_PKEY_sign(ctx, der, &n, pbData, ulDataLen) > 0
        && (sig = d2i_ECDSA_SIG(NULL, &q, (long)n));
    memset(pSignature, 0, sizeof *pSignature);
    ok = ok && BN_bn2binpad(ECDSA_SIG_get0_r(sig), pSignature->r + 32, 32) == 32
        && BN_bn2binpad(ECDSA_SIG_get0_s(sig), pSignature->s + 32, 32) == 32;
    ECDSA_SIG_free(sig);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(k);
    return ok ? SAR_OK : SAR_FAIL;
}

ULONG SKF_EnumFiles(void *hApplication, char *szFileList, ULONG *pulSize)
{
    char dir[1024], list[8192], p[1400];
    size_t n = 0, l;
    struct dirent *e;
    struct stat st;
    DIR *d;
    if (!tk_get(hApplication, 'A')) return SAR_INVALIDHANDLEERR;
    if (tk_path(dir, sizeof dir, "files") && (d = opendir(dir))) {
        while ((e = readdir(d))) {
            snprintf(p, sizeof p, "%s/%s", dir, e->d_name);
            l = strlen(e->d_name) + 1;
            if (stat(p, &st) == 0 && S_ISREG(st.st_mode) && n + l < sizeof list) {
                memcpy(list + n, e->d_name, l);
                n += l;
            }
        }
        closedir(d);
    }
    if (n) list[n++] = 0;
    return put32(list, n, szFileList, pulSize);
}

ULONG SKF_DeleteFile(void *hApplication, const char *szFileName)
{
    char p[1024], name[TK_NAME + 8];
    if (!tk_get(hApplication, 'A')) return SAR_INVALIDHANDLEERR;
    if (!szFileName || !*szFileName || strchr(szFileName, '/') || strlen(szFileName) >= TK_NAME
        || strcmp(szFileName, ".") == 0 || strcmp(szFileName, "..") == 0)
        return SAR_INVALIDPARAMERR;
    snprintf(name, sizeof name, "files/%s", szFileName);
    if (!tk_path(p, sizeof p, name) || remove(p) != 0) return SAR_FILE_NOT_EXIST;
    return SAR_OK;
}

/* SM2 ciphertext: OpenSSL's DER SEQUENCE { x, y, hash, cipher } <-> ECCCIPHERBLOB */
static int blob_from_der(const unsigned char *der, long n, ECCCIPHERBLOB *blob)
{
    STACK_OF(ASN1_TYPE) *seq = d2i_ASN1_SEQUENCE_ANY(NULL, &der, n);
    ASN1_TYPE *t[4];
    BIGNUM *x = NULL, *y = NULL;
    int i, ok = seq && sk_ASN1_TYPE_num(seq) == 4;
    for (i = 0; ok && i < 4; i++)
        ok = (t[i] = sk_ASN1_TYPE_value(seq, i))->type == (i < 2 ? V_ASN1_INTEGER : V_ASN1_OCTET_STRING);
    ok = ok && (x = ASN1_INTEGER_to_BN(t[0]->value.integer, NULL))
        && (y = ASN1_INTEGER_to_BN(t[1]->value.integer, NULL))
        && ASN1_STRING_length(t[2]->value.octet_string) == 32
        && BN_bn2binpad(x, blob->X + 32, 32) == 32 && BN_bn2binpad(y, blob->Y + 32, 32) == 32;
    if (ok) {
        memset(blob->X, 0, 32);
        memset(blob->Y, 0, 32);
        memcpy(blob->HASH, ASN1_STRING_get0_data(t[2]->value.octet_string), 32);
        blob->CipherLen = (ULONG)ASN1_STRING_length(t[3]->value.octet_string);
        memcpy(blob->Cipher, ASN1_STRING_get0_data(t[3]->value.octet_string), blob->CipherLen);
    }
    BN_free(x);
    BN_free(y);
    sk_ASN1_TYPE_pop_free(seq, ASN1_TYPE_free);
    return ok;
}

static int blob_to_der(const ECCCIPHERBLOB *blob, unsigned char **der)
{
    STACK_OF(ASN1_TYPE) *seq = sk_ASN1_TYPE_new_null();
    const unsigned char *part[4] = { blob->X + 32, blob->Y + 32, blob->HASH, blob->Cipher };
    int len[4] = { 32, 32, 32, (int)blob->CipherLen }, i, n = -1, ok = seq != NULL;
    for (i = 0; ok && i < 4; i++) {
        ASN1_TYPE *t = ASN1_TYPE_new();
        BIGNUM *b = i < 2 ? BN_bin2bn(part[i], 32, NULL) : NULL;
        ASN1_STRING *v = i < 2 ? (b ? BN_to_ASN1_INTEGER(b, NULL) : NULL) : ASN1_OCTET_STRING_new();
        ok = t && v && (i < 2 || ASN1_OCTET_STRING_set(v, part[i], len[i]));
        if (ok) ASN1_TYPE_set(t, i < 2 ? V_ASN1_INTEGER : V_ASN1_OCTET_STRING, v);
        else { ASN1_TYPE_free(t); ASN1_STRING_free(v); }
        ok = ok && sk_ASN1_TYPE_push(seq, t);
        BN_free(b);
    }
    if (ok) n = i2d_ASN1_SEQUENCE_ANY(seq, der);
    sk_ASN1_TYPE_pop_free(seq, ASN1_TYPE_free);
    return n;
}

ULONG SKF_ExtECCEncrypt(void *hDev, const ECCPUBLICKEYBLOB *pECCPubKeyBlob, const unsigned char *pbPlainText,
                        ULONG ulPlainTextLen, ECCCIPHERBLOB *pCipherText)
{
    unsigned char pt[65] = { 4 }, *der = NULL;
    size_t n = 0;
    EVP_PKEY *k = NULL;
    EVP_PKEY_CTX *ctx = EVP_PKEY_CTX_new_from_name(NULL, "SM2", NULL), *ec = NULL;
    OSSL_PARAM p[] = {
        OSSL_PARAM_utf8_string(OSSL_PKEY_PARAM_GROUP_NAME, "SM2", 0),
        OSSL_PARAM_octet_string(OSSL_PKEY_PARAM_PUB_KEY, pt, sizeof pt), OSSL_PARAM_END };
    int ok;
    if (!tk_get(hDev, 'D')) return SAR_INVALIDHANDLEERR;
    if (!pECCPubKeyBlob || !pbPlainText || !ulPlainTextLen || !pCipherText) return SAR_INVALIDPARAMERR;
    memcpy(pt + 1, pECCPubKeyBlob->X + 32, 32);
    memcpy(pt + 33, pECCPubKeyBlob->Y + 32, 32);
    ok = ctx && EVP_PKEY_fromdata_init(ctx) > 0 && EVP_PKEY_fromdata(ctx, &k, EVP_PKEY_PUBLIC_KEY, p) > 0
        && (ec = EVP_PKEY_CTX_new(k, NULL)) && EVP_PKEY_encrypt_init(ec) > 0
        && EVP_PKEY_encrypt(ec, NULL, &n, pbPlainText, ulPlainTextLen) > 0 && (der = malloc(n))
        && EVP_PKEY_encrypt(ec, der, &n, pbPlainText, ulPlainTextLen) > 0
        && blob_from_der(der, (long)n, pCipherText) && pCipherText->CipherLen == ulPlainTextLen;
    free(der);
    EVP_PKEY_CTX_free(ec);
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(k);
    return ok ? SAR_OK : SAR_FAIL;
}

/* the session key is unwrapped with the container's encryption key (enc_key.pem in an ECC
   container, rsa_key.pem in an RSA one) and kept in the key handle until SKF_DecryptInit */
ULONG SKF_ImportSessionKey(void *hContainer, ULONG ulAlgId, const unsigned char *pbWrapedData,
                           ULONG ulWrapedLen, void **phKey)
{
    tk_obj *c = tk_get(hContainer, 'C'), *a, *key;
    unsigned char *der = NULL;
    const unsigned char *in = pbWrapedData;
    size_t inlen = ulWrapedLen, n = sizeof key->dig;
    EVP_PKEY *k;
    EVP_PKEY_CTX *ctx = NULL;
    int ok;
    if (!c) return SAR_INVALIDHANDLEERR;
    if (!(a = tk_get(c->parent, 'A')) || !a->login) return SAR_USER_NOT_LOGGED_IN;
    if (ulAlgId != SGD_SM4_CBC || !pbWrapedData || !phKey) return SAR_INVALIDPARAMERR;
    if (c->type == TK_ECC) {
        if (ulWrapedLen < sizeof(ECCCIPHERBLOB) - 1
            || ((const ECCCIPHERBLOB *)in)->CipherLen != ulWrapedLen - (sizeof(ECCCIPHERBLOB) - 1))
            return SAR_INVALIDPARAMERR;
        if ((ok = blob_to_der((const ECCCIPHERBLOB *)pbWrapedData, &der)) <= 0) return SAR_FAIL;
        in = der;
        inlen = (size_t)ok;
    }
    if (!(k = tk_key(c->type == TK_ECC ? "enc_key.pem" : "rsa_key.pem"))) {
        OPENSSL_free(der);
        return SAR_KEYNOTFOUNTERR;
    }
    key = tk_open('K');
    ok = key && (ctx = EVP_PKEY_CTX_new(k, NULL)) && EVP_PKEY_decrypt_init(ctx) > 0
        && (c->type == TK_ECC || EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_PKCS1_PADDING) > 0)
        && EVP_PKEY_decrypt(ctx, key->dig, &n, in, inlen) > 0 && n == 16;
    EVP_PKEY_CTX_free(ctx);
    EVP_PKEY_free(k);
    OPENSSL_free(der);
    if (!ok) {
        tk_close(key, 'K');
        return SAR_FAIL;
    }
    key->dlen = (unsigned int)n;
    *phKey = key;
    return SAR_OK;
}

ULONG SKF_DecryptInit(void *hKey, BLOCKCIPHERPARAM DecryptParam)
{
    tk_obj *key = tk_get(hKey, 'K');
    if (!key) return SAR_INVALIDHANDLEERR;
    if (DecryptParam.IVLen != 16) return SAR_INVALIDPARAMERR;
    EVP_CIPHER_CTX_free(key->cx);
    if (!(key->cx = EVP_CIPHER_CTX_new())
        || !EVP_DecryptInit_ex(key->cx, EVP_sm4_cbc(), NULL, key->dig, DecryptParam.IV)
        || !EVP_CIPHER_CTX_set_padding(key->cx, DecryptParam.PaddingType == 1))
        return SAR_FAIL;
    return SAR_OK;
}

/* one-shot: the data is decrypted whole and its padding taken off */
ULONG SKF_Decrypt(void *hKey, const unsigned char *pbEncryptedData, ULONG ulEncryptedLen,
                  unsigned char *pbData, ULONG *pulDataLen)
{
    tk_obj *key = tk_get(hKey, 'K');
    int n = 0, f = 0;
    if (!key || !key->cx) return SAR_INVALIDHANDLEERR;
    if (!pbData) {
        *pulDataLen = ulEncryptedLen;
        return SAR_OK;
    }
    if (*pulDataLen < ulEncryptedLen) {
        *pulDataLen = ulEncryptedLen;
        return SAR_BUFFER_TOO_SMALL;
    }
    if (!EVP_DecryptUpdate(key->cx, pbData, &n, pbEncryptedData, (int)ulEncryptedLen)
        || !EVP_DecryptFinal_ex(key->cx, pbData + n, &f))
        return SAR_FAIL;
    *pulDataLen = (ULONG)(n + f);
    return SAR_OK;
}

ULONG SKF_CloseHandle(void *hHandle)
{
    return tk_close(hHandle, 'K') || tk_close(hHandle, 'H') ? SAR_OK : SAR_INVALIDHANDLEERR;
}
