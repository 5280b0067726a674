/* Stand-in for the USB key's SKF driver DLLs (GM/T 0016: SKF_APP.dll, mtoken_gm3000.dll,
   SKFAPI30910.dll, GEA.dll; one library installed under each name) over the soft token.
   Only the functions the code loads: device, application, container, certificate and public key
   export, PIN, SM3 digest with the signer's ID (Z value), SM2 signing, files. Sizes that the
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
