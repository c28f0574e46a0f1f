namespace ValraRel.CA.CAInterface.Device
{
    /// <summary>
    ///  签名结果数据
    /// </summary>
    public class SignResult
    {
        /// <summary>
        /// 原始数据PK
        /// </summary>
        public string dataPk { get; set; }
        /// <summary>
        /// 原始数据归属信息
        /// </summary>
        public string dataOwner { get; set; }
        /// <summary>
        /// 原始数据业务描述
        /// </summary>
        public string dataDesc { get; set; }
        /// <summary>
        /// 签名用户的用户ID
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// 签名序列号
        /// </summary>
        public string signSn { get; set; }
        /// <summary>
        /// 证书序列号
        /// </summary>
        public string certSn { get; set; }
        /// <summary>
        /// 签名证书内容
        /// </summary>
        public string signCert { get; set; }
        /// <summary>
        /// 签名数据
        /// </summary>
        public string signature { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public string timestamp { get; set; }
        /// <summary>
        /// 签名时间
        /// </summary>
        public string signTime { get; set; }
    }
}
