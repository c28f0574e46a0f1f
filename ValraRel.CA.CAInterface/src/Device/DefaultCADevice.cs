namespace ValraRel.CA.CAInterface.Device
{
    using System.Security.Cryptography.X509Certificates;
    /// <summary>
    /// Base for device implementations. Close and StartLogin get do-nothing defaults here, so a
    /// subclass only has to supply the signing, verifying, timestamp and certificate members it
    /// actually talks to the device for.
    /// </summary>
    public abstract class DefaultCADevice : CADevice
    {
       /// <summary>
       /// Does nothing by default. Override it when the device holds a session or handle that must
       /// be released. Because instances are cached by CADeviceManager, nothing shown here calls it
       /// for you.
       /// </summary>
       virtual public void Close()
        {            
        }
        
        /// <summary>
        /// Override this in devices that support interactive login.
        /// </summary>
        virtual public UserInfo StartLogin()
        {
            // Null is the default, meaning this device offers no login. Callers must treat a null
            // UserInfo as "no login performed" rather than as a failed one.
            return null;
        }
        
        /// <summary>
        /// 获取签名证书
        /// </summary>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员id</param>
        /// <returns>X509Certificate2对象，包含签名证书的所有信息</returns>
        public abstract X509Certificate2 GetSignCert(string empName, string empIdNo, string userId);
        
        /// <summary>
        /// Returns the operator's signature image as a string. The operator is identified by the
        /// same empName, empIdNo and userId triple that the other members use.
        /// </summary>
        public abstract string GetUserPic(string empName, string empIdNo,string userId);

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="xmlParams">xml格式的初始化参数</param>
        public abstract void Init(string xmlParams);

        /// <summary>
        /// 批量签名
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员ID</param>
        /// <returns>签名后的数据对象结构</returns>
        public abstract SignResult[] Signature(string[] data,string[] dataPk,string[] dataOwner,string[] dataDesc , string empName,string empIdNo,string userId);

        /// <summary>
        /// 单条签名
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员ID</param>
        /// <returns>签名后的数据对象结构</returns>
        public abstract SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo,string userId);

        /// <summary>
        /// 单条签名数据的方法，返回签名结果对象
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员ID</param>
        /// <returns>签名后的数据对象结构</returns>
        public abstract SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId);

        /// <summary>
        /// 单条签名加时间戳
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员id</param>
        /// <returns>签名后的数据对象结构</returns>
        public abstract SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc, string empName,
            string empIdNo, string userId);

        /// <summary>
        /// 批量签名加时间戳
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员id</param>
        /// <returns>签名后的数据对象结构</returns>
        public abstract SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId);

        /// <summary>
        /// 批量对明文数据进行时间戳
        /// </summary>
        /// <param name="data">原始的数据字符串</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员id</param>
        /// <returns>时间戳结果</returns>
        public abstract SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId);

        /// <summary>
        /// 对单条明文数据进行时间戳
        /// </summary>
        /// <param name="data">原始的数据字符串</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员id</param>
        /// <returns>签名结果对象</returns>
        public abstract SignResult Timestamp(string data, string empName, string empIdNo, string userId);

        /// <summary>
        /// 验证签名，
        /// </summary>
        /// <param name="orginData">原始的数据字符串</param>
        /// <param name="signData">经过签名算法得到的已经编码的签名结果</param>
        /// <param name="empName">标识操作员姓名</param>
        /// <param name="empIdNo">标识操作员身份证号</param>
        /// <param name="userId">标识操作员pk_user</param>
        /// <returns>true验证通过，false验证不通过</returns>
        public abstract bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId);

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="orginData">原始的数据字符串</param>
        /// <param name="signData">经过签名算法得到的已经编码的签名结果</param>
        /// <param name="empName">标识操作员姓名</param>
        /// <param name="empIdNo">标识操作员身份证号</param>
        /// <param name="userId">标识操作员pk_user</param>
        /// <returns>true验证通过，false验证不通过</returns>
        public abstract bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId);

        /// <summary>
        /// 验时间戳，time
        /// </summary>
        /// <param name="orginData">原始数据</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="empName">当前用户姓名</param>
        /// <param name="empIdNo">当前用户身份证号</param>
        /// <param name="userId">当前用户pk_id</param>
        /// <returns>空字符串表示验证通过，否则返回不通过的具体原因</returns>
        public abstract string VerifyTimestamp(string orginData, 
            string timestamp, string empName, string empIdNo, string userId);
    }
}
