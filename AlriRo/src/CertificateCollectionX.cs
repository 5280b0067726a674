/*
 * Holds the certificates read from a token through a provider module. Callers pick one by index,
 * by a fixed KeyUsage value, or through the standard Windows certificate selection dialog.
 * ProviderModuleName must be set before Load, which fills size and both collections from an
 * SKFHelper. Until a Load finds certificates, size stays 0 and every selector returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace AlriRo
{
    class CertificateCollectionX
    {
        private int size = 0;

        private string providerModuleName;

        private int cF_KeyUsage;

        private X509Certificate2Collection certificate2Collection = new X509Certificate2Collection();

        internal List<CertificateX> lisCertificateX { get; set; } = new List<CertificateX>();

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetForegroundWindow();

        internal CertificateX GetAt(int pos)
        {
            // The checks use size rather than the list count, so after a Load that finds nothing,
            // entries left over from an earlier Load are never returned.
            if (size == 0 || pos >= size) return null;
            else return lisCertificateX[pos];
        }

        internal CertificateX SelectCertificateDialog()
        {
            if (size == 0)
            {
                return null;
            }
            else
            {
                // The dialog is owned by the current foreground window and allows a single
                // selection. The chosen certificate is mapped back to its CertificateX by serial
                // number, so when two entries share a serial number the first match wins.
                X509Certificate2Collection selectedCerts = X509Certificate2UI.SelectFromCollection(certificate2Collection, "选择证书", "", X509SelectionFlag.SingleSelection, GetForegroundWindow());
                if (selectedCerts.Count > 0)
                {
                    return lisCertificateX.Where(u => u.SerialNumber == selectedCerts[0].SerialNumber).FirstOrDefault();
                }
                else return null;
            }
        }

        internal CertificateX SelectSignCertificate()
        {
            if (size == 0)
            {
                return null;
            }
            else
            {
                // Returns the first certificate whose KeyUsage is 1, or null if there is none;
                // SelectEncCertificate below does the same with the value 2.
                return lisCertificateX.Where(u => u.KeyUsage == 1).FirstOrDefault();
            }
        }

        internal CertificateX SelectEncCertificate()
        {
            if (size == 0)
            {
                return null;
            }
            else
            {
                return lisCertificateX.Where(u => u.KeyUsage == 2).FirstOrDefault();
            }
        }

        internal int Size
        {
            get
            {
                return size;
            }
        }
        internal string ProviderModuleName
        {
            set
            {
                providerModuleName = value;
            }
        }
        internal int CF_KeyUsage
        {
            set
            {
                cF_KeyUsage = value;
            }
        }

        internal int Load()
        {
            if (string.IsNullOrEmpty(providerModuleName))
            {
                size = 0;
            }
            else
            {
                using (SKFHelper sKFHelper = new SKFHelper(providerModuleName))
                {
                    size = sKFHelper.Size;
                    // The collections are taken only when certificates were found, and before
                    // sKFHelper is disposed at the end of the using block. Otherwise the earlier
                    // ones stay in place, hidden by size being 0.
                    if (size > 0)
                    {
                        certificate2Collection = sKFHelper.certificate2Collection;
                        lisCertificateX = sKFHelper.lisCertificateX;
                    }
                }
            }
            return Size;
        }
    }
}
