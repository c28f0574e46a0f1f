// 替身：USB key 的客户端工具包 COM 组件 JITComVCTKExLib（设备，无法获得），编译进 ValraRel.CA.CAJLAXImpl。
// 只有 JLAXDevice 与 LoginForm 调用的成员，在 usbkey 文件夹（见 UsbKeyFolder）上做真实的证书选择、PIN 校验与签名。
// 初始化 XML 原样接收，只检查它是合法的 XML。
using System;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using UsbKeyStandIn;

namespace JITComVCTKExLib
{
    public interface JITVCTKEx
    {
        void Initialize(string initParam);
        int GetErrorCode();
        string GetErrorMessage(int errorCode);
        void Finalize();
        void SetCertChooseType(int chooseType);
        void SetCert(string certType, string dn, string sn, string issuer, string email, string reserved);
        void SetPinCode(string pin);
        string AttachSignStr(string certId, string data);
    }

    public class JITVCTKExClass : JITVCTKEx
    {
        public const int InitParamInvalid = 1;
        public const int CertNotFound = 2;
        public const int PinInvalid = 3;
        public const int CertNotReady = 4;

        private int errorCode;
        private string certId;
        private X509Certificate2 signCert;

        public void Initialize(string initParam)
        {
            try
            {
                new XmlDocument().LoadXml(initParam);
                errorCode = 0;
            }
            catch (XmlException)
            {
                errorCode = InitParamInvalid;
            }
        }

        public int GetErrorCode()
        {
            return errorCode;
        }

        public string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 0: return "成功";
                case InitParamInvalid: return "初始化参数不是合法的XML";
                case CertNotFound: return "key上没有找到指定的证书";
                case PinInvalid: return "PIN码错误";
                case CertNotReady: return "没有选择证书或没有校验PIN码";
            }
            return "未知错误: " + code;
        }

        void JITVCTKEx.Finalize()
        {
            certId = null;
            signCert = null;
        }

        /// <summary>
        /// 本替身只有按 DN 选择证书一种方式（SetCert）。
        /// </summary>
        public void SetCertChooseType(int chooseType)
        {
        }

        /// <summary>
        /// 按主题 DN 选择 key 上的证书。
        /// </summary>
        public void SetCert(string certType, string dn, string sn, string issuer, string email, string reserved)
        {
            signCert = null;
            certId = UsbKeyFolder.CertIds().FirstOrDefault(id => UsbKeyFolder.PublicCert(id).Subject == dn);
            errorCode = certId == null ? CertNotFound : 0;
        }

        public void SetPinCode(string pin)
        {
            if (certId == null)
            {
                errorCode = CertNotReady;
                return;
            }
            try
            {
                signCert = UsbKeyFolder.Open(certId, pin);
                errorCode = 0;
            }
            catch (Exception)
            {
                errorCode = PinInvalid;
            }
        }

        /// <summary>
        /// 带原文的 PKCS#7 签名（base64），原文按 UTF-8 编码，附签名证书。
        /// </summary>
        public string AttachSignStr(string certId, string data)
        {
            if (signCert == null)
            {
                errorCode = CertNotReady;
                return "";
            }
            SignedCms signed = new SignedCms(new ContentInfo(Encoding.UTF8.GetBytes(data)), false);
            signed.ComputeSignature(new CmsSigner(signCert));
            errorCode = 0;
            return Convert.ToBase64String(signed.Encode());
        }

        /// <summary>
        /// key 上证书的主题 DN。
        /// </summary>
        public string[] GetCertList()
        {
            return UsbKeyFolder.CertIds().Select(id => UsbKeyFolder.PublicCert(id).Subject).ToArray();
        }

        /// <summary>
        /// SetCert 选中的证书（base64）。
        /// </summary>
        public string GetCert()
        {
            return certId == null ? "" : Convert.ToBase64String(UsbKeyFolder.PublicCert(certId).RawData);
        }

        /// <summary>
        /// SetCert 选中证书持有人的照片（base64）。
        /// </summary>
        public string GetCertPhoto()
        {
            return certId == null ? "" : UsbKeyFolder.PictureBase64(certId);
        }
    }
}
