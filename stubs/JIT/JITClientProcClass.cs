// 替身：签名服务器与时间戳服务器的客户端 COM 组件 JITClientCOMAPILib（服务器，无法获得）。
// 服务器在进程内替代：连接只检查地址与端口，时间戳见 TimestampService，带原文的签名见 JITVCTKExClass.AttachSignStr。
using System;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using UsbKeyStandIn;

namespace JITClientCOMAPILib
{
    public class JITClientProcClass
    {
        public const int AddressInvalid = 101;
        public const int NotConnected = 102;
        public const int TimestampNotParsed = 103;
        public const int TimestampInvalid = 104;
        public const int SignedDataNotParsed = 105;
        public const int SignatureInvalid = 106;

        private bool connected;
        private int errorCode;

        private int Result(int code)
        {
            errorCode = code;
            return code;
        }

        public int InitServerConnectEx(string ip, int port)
        {
            IPAddress address;
            connected = IPAddress.TryParse(ip, out address) && port > 0 && port < 65536;
            return Result(connected ? 0 : AddressInvalid);
        }

        public int SetServerUriEx(string uri)
        {
            return Result(connected ? 0 : NotConnected);
        }

        public int SetAlgorithmEx(string hashAlg, string reserved)
        {
            return Result(connected ? 0 : NotConnected);
        }

        public int SetCertAliasEx(string alias)
        {
            return Result(connected ? 0 : NotConnected);
        }

        public void FinalizeServerConnectEx()
        {
            connected = false;
        }

        public string TsaSign(string certAlias, int type, string data)
        {
            if (!connected)
            {
                Result(NotConnected);
                return "";
            }
            Result(0);
            return TimestampService.Create(data);
        }

        /// <summary>
        /// 验证通过时返回带签发时间的消息；不通过时返回空字符串并设置错误码。
        /// </summary>
        public string VerifyTsaSign(string token)
        {
            if (!connected)
            {
                Result(NotConnected);
                return "";
            }
            int result = TimestampService.Verify(token, null);
            if (result != TimestampService.OK)
            {
                Result(result == TimestampService.NotParsed ? TimestampNotParsed : TimestampInvalid);
                return "";
            }
            Result(0);
            string t = TimestampService.Time(token);
            return "时间戳验证通过，签发时间：" + t.Substring(0, 4) + "-" + t.Substring(4, 2) + "-" + t.Substring(6, 2)
                + " " + t.Substring(8, 2) + ":" + t.Substring(10, 2) + ":" + t.Substring(12, 2);
        }

        /// <summary>
        /// 带原文的 PKCS#7 签名用其中的证书验证通过时为 0。
        /// </summary>
        public int VerifyAttachedSign(string signed)
        {
            if (!connected)
                return Result(NotConnected);
            SignedCms cms = new SignedCms();
            try
            {
                cms.Decode(Convert.FromBase64String(signed));
            }
            catch (Exception)
            {
                return Result(SignedDataNotParsed);
            }
            try
            {
                cms.CheckSignature(true);
            }
            catch (CryptographicException)
            {
                return Result(SignatureInvalid);
            }
            return Result(0);
        }

        public int GetErrorCodeEx()
        {
            return errorCode;
        }

        public string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 0: return "成功";
                case AddressInvalid: return "服务器地址或端口无效";
                case NotConnected: return "没有连接服务器";
                case TimestampNotParsed: return "时间戳格式错误";
                case TimestampInvalid: return "时间戳验证失败";
                case SignedDataNotParsed: return "签名数据格式错误";
                case SignatureInvalid: return "签名验证失败";
            }
            return "未知错误: " + code;
        }
    }
}
