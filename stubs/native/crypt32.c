/* Stand-in for the Windows crypt32.dll call EasySign makes: CertSetCertificateContextProperty,
 * with which the cloud certificate import links a certificate to its key provider
 * (CERT_KEY_PROV_INFO_PROP_ID) before adding it to the user's "My" store.
 * A plain stand-in: Mono's X509Certificate2.Handle is not a Windows certificate context, and
 * Mono's store keeps no context properties, so nothing can be set; it only answers success when
 * it is given a handle (and property data), and failure otherwise. Mapped by <dllmap> in EasySign.exe.config. */
int CertSetCertificateContextProperty(void *pCertContext, int dwPropId, int dwFlags, const void *pvData)
{
    (void)dwPropId; (void)dwFlags;
    return pCertContext != 0 && pvData != 0;
}
