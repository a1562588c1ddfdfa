/*
 * Stand-in for the vendor's DechnicCrypt.dll and the certificate device behind it, over OpenSSL's
 * libcrypto. It exports the five DECHNIC_ calls that Crypter.DataEncryption declares. The device's
 * store is the folder certs/ beside this library: PEM files, each one certificate and its key.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <stdio.h>
#include <string.h>
#include <openssl/evp.h>
#include <openssl/pem.h>
#include <openssl/pkcs7.h>
#include <openssl/x509.h>

#define DECHNIC_ERR_PARAM 0x2001
#define DECHNIC_ERR_CERT 0x2002
#define DECHNIC_ERR_SIGN 0x2003
#define DECHNIC_ERR_VERIFY 0x2004
#define DECHNIC_ERR_SIGNATURE 0x2005
#define DECHNIC_ERR_ENCRYPT 0x2006
#define DECHNIC_ERR_DECRYPT 0x2007
#define DECHNIC_ERR_BUFFER 0x2008
#define DECHNIC_ERR_NOCERT 0x2009

/* Called for each identity in the store; a non-zero return stops the walk with that value. */
typedef int (*identity_fn)(X509 *cert, EVP_PKEY *key, void *arg);

static int walk_store(identity_fn fn, void *arg)
{
    Dl_info info;
    char dir[4096], path[4096 + 256];
    if (!dladdr((void *)walk_store, &info))
        return 0;
    snprintf(dir, sizeof dir, "%s", info.dli_fname);
    snprintf(path, sizeof path, "%s/certs", dirname(dir));
    DIR *d = opendir(path);
    if (!d)
        return 0;
    int result = 0;
    struct dirent *e;
    while (!result && (e = readdir(d))) {
        size_t n = strlen(e->d_name);
        if (n < 5 || strcmp(e->d_name + n - 4, ".pem"))
            continue;
        char file[4096 + 512];
        snprintf(file, sizeof file, "%s/%s", path, e->d_name);
        FILE *f = fopen(file, "r");
        if (!f)
            continue;
        X509 *cert = PEM_read_X509(f, NULL, NULL, NULL);
        rewind(f);
        EVP_PKEY *key = PEM_read_PrivateKey(f, NULL, NULL, NULL);
        fclose(f);
        if (cert && key)
            result = fn(cert, key, arg);
        X509_free(cert);
        EVP_PKEY_free(key);
    }
    closedir(d);
    return result;
}

/* Writes len bytes into out when they fit in its capacity *outLen (or capacity < 0: unchecked). */
static int put(const unsigned char *data, int len, unsigned char *out, int *outLen, int capacity)
{
    if (capacity >= 0 && len > capacity)
        return DECHNIC_ERR_BUFFER;
    memcpy(out, data, len);
    *outLen = len;
    return 0;
}

static int put_der(int len, unsigned char *der, unsigned char *out, int *outLen, int capacity)
{
    int rc = len > 0 ? put(der, len, out, outLen, capacity) : DECHNIC_ERR_PARAM;
    OPENSSL_free(der);
    return rc;
}

struct find_thumbprint { const unsigned char *prm; int prmLen; unsigned char *der; int derLen; };

static int match_thumbprint(X509 *cert, EVP_PKEY *key, void *arg)
{
    struct find_thumbprint *a = arg;
    unsigned char md[EVP_MAX_MD_SIZE];
    unsigned int mdLen;
    (void)key;
    if (!X509_digest(cert, EVP_sha1(), md, &mdLen) || (int)mdLen != a->prmLen || memcmp(md, a->prm, mdLen))
        return 0;
    a->derLen = i2d_X509(cert, &a->der);
    return 1;
}

int DECHNIC_GetCertByPrm(const unsigned char *certPrm, int certPrmLen, unsigned char *pCert, int *pCertLen)
{
    if (!certPrm || certPrmLen <= 0 || !pCert || !pCertLen)
        return DECHNIC_ERR_PARAM;
    struct find_thumbprint a = { certPrm, certPrmLen, NULL, 0 };
    if (!walk_store(match_thumbprint, &a))
        return DECHNIC_ERR_NOCERT;
    return put_der(a.derLen, a.der, pCert, pCertLen, *pCertLen);
}

struct sign_job { X509 *cert; BIO *data; PKCS7 *p7; };

static int sign_with(X509 *cert, EVP_PKEY *key, void *arg)
{
    struct sign_job *job = arg;
    if (X509_cmp(cert, job->cert))
        return 0;
    job->p7 = PKCS7_sign(cert, key, NULL, job->data, PKCS7_BINARY);
    return 1;
}

int DECHNIC_PKCS7Sign(const unsigned char *pbCertData, int nCertDataLen, const unsigned char *pbDataBuf, int nDataBufLen,
                      unsigned char *pbSignedDataBuf, int *pnSignedDataLen)
{
    if (!pbCertData || nCertDataLen <= 0 || !pbDataBuf || nDataBufLen < 0 || !pbSignedDataBuf || !pnSignedDataLen)
        return DECHNIC_ERR_PARAM;
    X509 *cert = d2i_X509(NULL, &pbCertData, nCertDataLen);
    if (!cert)
        return DECHNIC_ERR_CERT;
    struct sign_job job = { cert, BIO_new_mem_buf(pbDataBuf, nDataBufLen), NULL };
    int found = walk_store(sign_with, &job);
    X509_free(cert);
    BIO_free(job.data);
    if (!found)
        return DECHNIC_ERR_NOCERT;
    if (!job.p7)
        return DECHNIC_ERR_SIGN;
    unsigned char *der = NULL;
    int len = i2d_PKCS7(job.p7, &der);
    PKCS7_free(job.p7);
    return put_der(len, der, pbSignedDataBuf, pnSignedDataLen, -1);
}

int DECHNIC_PKCS7Verify(const unsigned char *pbSignedDataBuf, int nSignedDataLen, unsigned char *pbDataBuf, int *pnDataBufLen,
                        unsigned char *pchSenderCertData, int *pnSenderCertDataLen,
                        const unsigned char *pchRootCertData, int nRootCertDataLen, const unsigned char *pchCRLData, int nCRLDataLen)
{
    (void)pchRootCertData; (void)nRootCertDataLen; (void)pchCRLData; (void)nCRLDataLen;
    if (!pbSignedDataBuf || nSignedDataLen <= 0 || !pbDataBuf || !pnDataBufLen || !pchSenderCertData || !pnSenderCertDataLen)
        return DECHNIC_ERR_PARAM;
    PKCS7 *p7 = d2i_PKCS7(NULL, &pbSignedDataBuf, nSignedDataLen);
    if (!p7 || !PKCS7_type_is_signed(p7)) {
        PKCS7_free(p7);
        return DECHNIC_ERR_VERIFY;
    }
    X509_STORE *store = X509_STORE_new();
    BIO *out = BIO_new(BIO_s_mem());
    int rc = PKCS7_verify(p7, NULL, store, NULL, out, PKCS7_NOVERIFY | PKCS7_BINARY) ? 0 : DECHNIC_ERR_SIGNATURE;
    STACK_OF(X509) *signers = rc ? NULL : PKCS7_get0_signers(p7, NULL, 0);
    if (!rc && sk_X509_num(signers) < 1)
        rc = DECHNIC_ERR_VERIFY;
    if (!rc) {
        unsigned char *content;
        long len = BIO_get_mem_data(out, &content);
        rc = put(content, (int)len, pbDataBuf, pnDataBufLen, *pnDataBufLen);
    }
    if (!rc) {
        unsigned char *der = NULL;
        int len = i2d_X509(sk_X509_value(signers, 0), &der);
        rc = put_der(len, der, pchSenderCertData, pnSenderCertDataLen, -1);
    }
    sk_X509_free(signers);
    BIO_free(out);
    X509_STORE_free(store);
    PKCS7_free(p7);
    return rc;
}

int DECHNIC_EncodeEnvelop(const unsigned char *pbSenderCertData, int nSenderCertDataLen, const unsigned char *pbRecipientCertData,
                          int nRecipientCertDataLen, const unsigned char *pbDataBuf, int nDataLen,
                          unsigned char *pbEncodedDataBuf, int *pnEncodedDataBufLen)
{
    if (!pbSenderCertData || nSenderCertDataLen <= 0 || !pbRecipientCertData || nRecipientCertDataLen <= 0 || !pbDataBuf
        || nDataLen < 0 || !pbEncodedDataBuf || !pnEncodedDataBufLen)
        return DECHNIC_ERR_PARAM;
    X509 *sender = d2i_X509(NULL, &pbSenderCertData, nSenderCertDataLen);
    X509 *recipient = d2i_X509(NULL, &pbRecipientCertData, nRecipientCertDataLen);
    int rc = sender && recipient ? 0 : DECHNIC_ERR_CERT;
    if (!rc) {
        STACK_OF(X509) *recipients = sk_X509_new_null();
        sk_X509_push(recipients, recipient);
        BIO *data = BIO_new_mem_buf(pbDataBuf, nDataLen);
        PKCS7 *p7 = PKCS7_encrypt(recipients, data, EVP_aes_256_cbc(), PKCS7_BINARY);
        unsigned char *der = NULL;
        int len = p7 ? i2d_PKCS7(p7, &der) : 0;
        rc = p7 ? put_der(len, der, pbEncodedDataBuf, pnEncodedDataBufLen, *pnEncodedDataBufLen) : DECHNIC_ERR_ENCRYPT;
        PKCS7_free(p7);
        BIO_free(data);
        sk_X509_free(recipients);
    }
    X509_free(sender);
    X509_free(recipient);
    return rc;
}

struct decrypt_job { PKCS7 *p7; BIO *out; };

static int decrypt_with(X509 *cert, EVP_PKEY *key, void *arg)
{
    struct decrypt_job *job = arg;
    return PKCS7_decrypt(job->p7, key, cert, job->out, PKCS7_BINARY);
}

int DECHNIC_DecodeEnvelop(const unsigned char *pbEncodedDataBuf, int nEncodedDataBufLen, unsigned char *pbDataBuf, int *pnDataBufLen)
{
    if (!pbEncodedDataBuf || nEncodedDataBufLen <= 0 || !pbDataBuf || !pnDataBufLen)
        return DECHNIC_ERR_PARAM;
    PKCS7 *p7 = d2i_PKCS7(NULL, &pbEncodedDataBuf, nEncodedDataBufLen);
    if (!p7 || !PKCS7_type_is_enveloped(p7)) {
        PKCS7_free(p7);
        return DECHNIC_ERR_DECRYPT;
    }
    struct decrypt_job job = { p7, BIO_new(BIO_s_mem()) };
    int rc = walk_store(decrypt_with, &job) ? 0 : DECHNIC_ERR_NOCERT;
    if (!rc) {
        unsigned char *content;
        long len = BIO_get_mem_data(job.out, &content);
        rc = put(content, (int)len, pbDataBuf, pnDataBufLen, *pnDataBufLen);
    }
    BIO_free(job.out);
    PKCS7_free(p7);
    return rc;
}
