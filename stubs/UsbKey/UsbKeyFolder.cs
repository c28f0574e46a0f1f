// 替身：USB key（设备，无法获得），BJCA 与 JIT 两套替身共用。
// USB key 是程序目录下的 usbkey 文件夹：每个 PFX 文件是一张证书，其密码就是 PIN；同名 .cer 是公开的证书，
// 同名 .png 是持有人照片。持有人姓名在证书主题的 CN，身份证号在主题的 SERIALNUMBER。
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UsbKeyStandIn
{
    internal static class UsbKeyFolder
    {
        public static readonly string StandInDir = AppDomain.CurrentDomain.BaseDirectory;

        public static string KeyDir
        {
            get { return Path.Combine(StandInDir, "usbkey"); }
        }

        /// <summary>
        /// key 上的证书，以文件名（不含扩展名）作为证书 ID。
        /// </summary>
        public static string[] CertIds()
        {
            if (!Directory.Exists(KeyDir))
                return new string[0];
            return Directory.GetFiles(KeyDir, "*.pfx").Select(f => Path.GetFileNameWithoutExtension(f)).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// 公开的证书；不在 key 上时为 null。
        /// </summary>
        public static X509Certificate2 PublicCert(string certId)
        {
            string file = Path.Combine(KeyDir, certId + ".cer");
            return File.Exists(file) ? new X509Certificate2(File.ReadAllBytes(file)) : null;
        }

        /// <summary>
        /// 用 PIN 打开带私钥的证书；PIN 错误时抛出 CryptographicException。
        /// </summary>
        public static X509Certificate2 Open(string certId, string pin)
        {
            return new X509Certificate2(File.ReadAllBytes(Path.Combine(KeyDir, certId + ".pfx")), pin ?? "");
        }

        public static string PictureBase64(string certId)
        {
            string file = Path.Combine(KeyDir, certId + ".png");
            return File.Exists(file) ? Convert.ToBase64String(File.ReadAllBytes(file)) : "";
        }

        /// <summary>
        /// 主题中的一项，例如 CN 或 SERIALNUMBER；没有时为空字符串。
        /// </summary>
        public static string SubjectField(X509Certificate2 cert, string field)
        {
            string prefix = field + "=";
            string line = cert.SubjectName.Format(true).Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(prefix));
            return line == null ? "" : line.Substring(prefix.Length);
        }

        public static string Sign(X509Certificate2 withKey, string text)
        {
            byte[] sig = withKey.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(sig);
        }

        public static bool Verify(X509Certificate2 cert, string text, string signatureBase64)
        {
            try
            {
                return cert.GetRSAPublicKey().VerifyData(Encoding.UTF8.GetBytes(text ?? ""), Convert.FromBase64String(signatureBase64), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static X509Certificate2 FromBase64(string certBase64)
        {
            try
            {
                return new X509Certificate2(Convert.FromBase64String(certBase64));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 证书是否在有效期内。
        /// </summary>
        public static bool IsValidNow(X509Certificate2 cert)
        {
            DateTime now = DateTime.Now;
            return cert != null && cert.NotBefore <= now && now <= cert.NotAfter;
        }
    }
}
