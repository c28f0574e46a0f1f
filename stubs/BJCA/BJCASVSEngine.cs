// 替身：签名验证服务器的客户端 COM 组件 BJCA_SVS_CLIENTCOMLib（服务器，无法获得），在进程内验证。
using System.Security.Cryptography.X509Certificates;
using UsbKeyStandIn;

namespace BJCA_SVS_CLIENTCOMLib
{
    public class BJCASVSEngine
    {
        public const int CertUnreadable = -1;
        public const int CertOutOfDate = -2;
        public const int SignatureInvalid = -3;

        /// <summary>
        /// 签名用该证书验证通过时为 0。
        /// </summary>
        public int VerifySignedData(string certBase64, string text, string signature)
        {
            X509Certificate2 cert = UsbKeyFolder.FromBase64(certBase64);
            if (cert == null)
                return CertUnreadable;
            return UsbKeyFolder.Verify(cert, text, signature) ? 0 : SignatureInvalid;
        }

        /// <summary>
        /// 证书在有效期内时为 0。
        /// </summary>
        public int ValidateCertificate(string certBase64)
        {
            X509Certificate2 cert = UsbKeyFolder.FromBase64(certBase64);
            if (cert == null)
                return CertUnreadable;
            return UsbKeyFolder.IsValidNow(cert) ? 0 : CertOutOfDate;
        }
    }
}
