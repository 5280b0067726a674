/*
 * Declares the certificate operations the application uses: reading certificate info, PKCS#1
 * signing and verifying, sealing a file and opening an envelope, with certificates passed as
 * string data.
 */
using System;

using certreqLib;
using Newtonsoft.Json;
using System.Data.Odbc;
namespace ZaldaTo
{
    public interface ICertificateCollectionX
    {
        CertInfoModel GetCertInfo();
        CertInfoModel GetSignCertInfo();
        CertInfoModel GetEncCertInfo();//获取加密证书信息
        String PKCS1String(String srcData, String certData);
        int PKCS1Verify(String singData, String srcData, String certData);
        int ExtSealFile(String srcFile, String dstFile, String encCertData = "");
        String EnvOpen(String data, String encCertData = "");
    }
}
