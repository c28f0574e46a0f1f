namespace ValraRel.HS.HSInterface.Device
{     
    /// <summary>
    /// 手签结果对象
    /// </summary>
    public class HandSignResult
    {
        /// <summary>
        /// (业务PK)业务数据PK
        /// </summary>
        public string dataPk {get;set;}

        /// <summary>
        /// (业务PK)业务标识
        /// </summary>
        public string dataOwner { get; set; }

        /// <summary>
        /// (业务PK)业务数据描述
        /// </summary>
        public string dataDesc {get;set;}

        /// <summary>
        /// (签名人要素)手签人名字
        /// </summary>
        public string signerName {get;set;}

        /// <summary>
        /// (签名人要素)手签人证件类型
        /// </summary>
        public string signerIdType {get;set;}

        /// <summary>
        /// (签名人要素)手签人证件号码
        /// </summary>
        public string signerIdNo {get;set;}

        /// <summary>
        /// (系统管理要素)业务系统用户名
        /// </summary>
        public string createrUserName {get;set;}

        /// <summary>
        /// (系统管理要素)业务系统用户证件号码
        /// </summary>
        public string createrUserIdNo { get; set; }

        /// <summary>
        /// (系统管理要素)业务系统用户ID
        /// </summary>
        public string createrUserId { get; set; }

        /// <summary>
        /// 手签图像字节流数据的BASE64编码
        /// </summary>
        public string signatureImage {get;set;}

        /// <summary>
        /// 指纹图像字节流数据的BASE64编码
        /// </summary>
        public string fingerprintImage {get;set;}

        /// <summary>
        /// 加密后的手签数据（QTSignData）base64
        /// </summary>
        public string signature {get;set;}

        /// <summary>
        /// 手签时间（当前时间）
        /// </summary>
        public string signatureTime {get;set;}

        /// <summary>
        /// 客户端私有的安全机制防护外键主键
        /// </summary>
        public string externalPk {get;set;}


        /// <summary>
        /// Spare text fields that a device may fill with data outside the named fields.
        /// </summary>
        public string ext1 { get; set; }

        public string ext2 { get; set; }

        public string ext3 { get; set; }

    }
}
