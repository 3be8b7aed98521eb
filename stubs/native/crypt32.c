/* Stand-in for the Windows crypt32.dll call EasySign makes: CertSetCertificateContextProperty,
 * with which the cloud certificate import links a certificate to its key provider
 * (CERT_KEY_PROV_INFO_PROP_ID) before adding it to the user's "My" store.
 * A plain stand-in: Mono's X509Certificate2.Handle is not a Windows certificate context, and
 * Mono's store keeps no context properties, so nothing can be set; it checks what it is given
 * (a handle, the key-provider info property and a provider info naming its container and its
 * provider) and answers success, and failure otherwise. Mapped by <dllmap> in EasySign.exe.config. */
#include <stddef.h>

#define CERT_KEY_PROV_INFO_PROP_ID 2

/* The start of CRYPT_KEY_PROV_INFO: the container and provider names, UTF-16 (LPWStr). */
typedef struct {
    const unsigned short *pwszContainerName;
    const unsigned short *pwszProvName;
} key_prov_info_names;

int CertSetCertificateContextProperty(void *pCertContext, int dwPropId, int dwFlags, const void *pvData)
{
    const key_prov_info_names *info = pvData;
    (void)dwFlags;
    return pCertContext != NULL && dwPropId == CERT_KEY_PROV_INFO_PROP_ID && info != NULL
        && info->pwszContainerName != NULL && info->pwszContainerName[0] != 0
        && info->pwszProvName != NULL && info->pwszProvName[0] != 0;
}
