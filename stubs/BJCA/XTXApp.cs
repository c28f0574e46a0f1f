// 替身：USB key 的客户端 COM 组件 XTXAppCOMLib.XTXApp（设备，无法获得），编译进 ValraRel.CA.CABJCAImpl。
// 只有 BJCADevice 与 LoginForm 调用的成员，在 usbkey 文件夹（见 UsbKeyFolder）上做真实的登录与签名。
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using UsbKeyStandIn;

namespace XTXAppCOMLib
{
    public class XTXApp
    {
        // SOF_GetCertInfo 的信息类型，编号由本替身自定
        public const int CertInfoValidFrom = 11;
        public const int CertInfoValidTo = 12;
        public const int CertInfoIssuer = 17;
        public const int CertInfoHolderName = 21;
        public const int CertInfoHolderIdNo = 22;

        /// <summary>
        /// usbkey 文件夹里增加或删除文件（插拔 key）时触发。
        /// </summary>
        public event _IXTXAppEvents_OnUsbkeyChangeEventHandler OnUsbkeyChange;

        private readonly Dictionary<string, X509Certificate2> logins = new Dictionary<string, X509Certificate2>();
        private readonly FileSystemWatcher watcher;
        private string lastErrMsg = "";

        public XTXApp()
        {
            if (Directory.Exists(UsbKeyFolder.KeyDir))
            {
                watcher = new FileSystemWatcher(UsbKeyFolder.KeyDir);
                watcher.Created += KeyChanged;
                watcher.Deleted += KeyChanged;
                watcher.Renamed += KeyChanged;
                watcher.EnableRaisingEvents = true;
            }
        }

        private void KeyChanged(object sender, FileSystemEventArgs e)
        {
            _IXTXAppEvents_OnUsbkeyChangeEventHandler handler = OnUsbkeyChange;
            if (handler != null)
                handler();
        }

        /// <summary>
        /// key 上的证书 ID。
        /// </summary>
        public string[] SOF_GetUserList()
        {
            return UsbKeyFolder.CertIds();
        }

        public bool SOF_Login(string certId, string pin)
        {
            try
            {
                logins[certId] = UsbKeyFolder.Open(certId, pin);
                return true;
            }
            catch (Exception e)
            {
                lastErrMsg = "登录失败: " + e.Message;
                return false;
            }
        }

        public bool SOF_IsLogin(string certId)
        {
            return certId != null && logins.ContainsKey(certId) && UsbKeyFolder.PublicCert(certId) != null;
        }

        public bool SOF_Logout(string certId)
        {
            return certId != null && logins.Remove(certId);
        }

        /// <summary>
        /// 证书（base64）；证书不在 key 上时为空字符串。
        /// </summary>
        public string SOF_ExportUserCert(string certId)
        {
            X509Certificate2 cert = UsbKeyFolder.PublicCert(certId);
            if (cert == null)
            {
                lastErrMsg = "key上没有证书: " + certId;
                return "";
            }
            return Convert.ToBase64String(cert.RawData);
        }

        public string SOF_GetCertInfo(string certBase64, int type)
        {
            X509Certificate2 cert = UsbKeyFolder.FromBase64(certBase64);
            if (cert == null)
            {
                lastErrMsg = "证书格式错误";
                return "";
            }
            switch (type)
            {
                case CertInfoValidFrom:
                    return cert.NotBefore.ToString("yyyyMMdd");
                case CertInfoValidTo:
                    return cert.NotAfter.ToString("yyyyMMdd");
                case CertInfoIssuer:
                    return cert.Issuer;
                case CertInfoHolderName:
                    return UsbKeyFolder.SubjectField(cert, "CN");
                case CertInfoHolderIdNo:
                    return UsbKeyFolder.SubjectField(cert, "SERIALNUMBER");
            }
            lastErrMsg = "不支持的证书信息类型: " + type;
            return "";
        }

        /// <summary>
        /// 用已登录证书的私钥对 UTF-8 原文做 RSA 签名（base64）；未登录时为空字符串。
        /// </summary>
        public string SOF_SignData(string certId, string data)
        {
            if (!SOF_IsLogin(certId))
            {
                lastErrMsg = "证书没有登录: " + certId;
                return "";
            }
            return UsbKeyFolder.Sign(logins[certId], data);
        }

        public string SOF_GetLastErrMsg()
        {
            return lastErrMsg;
        }
    }
}
