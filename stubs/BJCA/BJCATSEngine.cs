// 替身：时间戳服务器的客户端 COM 组件 BJCA_TS_CLIENTCOMLib（服务器，无法获得），见 TimestampService。
using UsbKeyStandIn;

namespace BJCA_TS_CLIENTCOMLib
{
    public class BJCATSEngine
    {
        private string lastError = "";

        public string CreateTSByOriginalData(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                lastError = "原文为空";
                return "";
            }
            return TimestampService.Create(text);
        }

        /// <summary>
        /// 时间戳的签名与原文哈希都成立时为 0。
        /// </summary>
        public int VerifyTS(string token, string text)
        {
            int result = TimestampService.Verify(token, text);
            if (result != TimestampService.OK)
                lastError = "时间戳验证失败: " + result;
            return result;
        }

        /// <summary>
        /// 1：签发时间 yyyyMMddHHmmss；3：时间戳证书（base64）；解析不了的时间戳为空字符串。
        /// </summary>
        public string GetTSInfo(string token, int type)
        {
            string time = TimestampService.Time(token);
            if (time == null)
            {
                lastError = "时间戳格式错误";
                return "";
            }
            if (type == 1)
                return time;
            if (type == 3)
                return TimestampService.CertBase64;
            lastError = "不支持的时间戳信息类型: " + type;
            return "";
        }

        public string GetLastError()
        {
            return lastError;
        }
    }
}
