// 替身：时间戳服务器（服务器，无法获得），BJCA 与 JIT 两套替身共用，在进程内签发与验证。
// 时间戳是 base64 编码的三行文本：签发时间 yyyyMMddHHmmss、原文 SHA-256 的 base64、
// 时间戳私钥（stubs/tsa/tsa.pfx）对前两行的签名。
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace UsbKeyStandIn
{
    internal static class TimestampService
    {
        public const int OK = 0;
        public const int NotParsed = 1;
        public const int BadSignature = 2;
        public const int HashMismatch = 3;

        private static readonly X509Certificate2 tsaKey = new X509Certificate2(
            File.ReadAllBytes(Path.Combine(UsbKeyFolder.StandInDir, "tsa", "tsa.pfx")), "tsa");

        public static string CertBase64
        {
            get { return Convert.ToBase64String(tsaKey.RawData); }
        }

        public static string Create(string text)
        {
            string body = DateTime.Now.ToString("yyyyMMddHHmmss") + "\n" + Hash(text);
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(body + "\n" + UsbKeyFolder.Sign(tsaKey, body)));
        }

        /// <summary>
        /// 签发时间 yyyyMMddHHmmss；解析不了时为 null。
        /// </summary>
        public static string Time(string token)
        {
            string[] parts = Parse(token);
            return parts == null ? null : parts[0];
        }

        /// <summary>
        /// 验证签名；text 不为 null 时还核对原文的哈希。
        /// </summary>
        public static int Verify(string token, string text)
        {
            string[] parts = Parse(token);
            if (parts == null)
                return NotParsed;
            if (!UsbKeyFolder.Verify(tsaKey, parts[0] + "\n" + parts[1], parts[2]))
                return BadSignature;
            if (text != null && parts[1] != Hash(text))
                return HashMismatch;
            return OK;
        }

        private static string[] Parse(string token)
        {
            try
            {
                string[] parts = Encoding.UTF8.GetString(Convert.FromBase64String(token)).Split('\n');
                return parts.Length == 3 && parts[0].Length == 14 ? parts : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }
    }
}
