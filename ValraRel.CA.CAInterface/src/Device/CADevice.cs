namespace ValraRel.CA.CAInterface.Device
{
    using System.Security.Cryptography.X509Certificates;
    //CA设备接口定义，需要在具体的实现中实现对设备的初始化、签名(批量签名)、时间戳(批量时间戳)、验签。读取错误信息等方法
    public interface CADevice
    {
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="xmlParams">xml格式的初始化参数</param>
        void Init(string xmlParams);

        /// <summary>
        /// Releases whatever the device holds. Instances are shared from the CADeviceManager cache,
        /// so closing one affects every holder of it.
        /// </summary>
        void Close();

        /// <summary>
        /// 单条签名数据的方法，返回签名结果对象
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">原始签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">原始签名数据的描述</param>
        /// <returns>签名后的数据对象结构</returns>
        SignResult Signature(byte[] data,string dataPk,string dataOwner,string dataDesc,string empName, string empIdNo,string userId);

        /// <summary>
        /// 单条签名
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">原始签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">原始签名数据的描述</param>
        /// <param name="empName">当前操作员的名称</param>
        /// <param name="empIdNo">当前操作员的身份证号</param>
        /// <param name="userId">当前操作员的编号</param>
        /// <returns>签名后的数据对象结构</returns>
        SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId);
 
        /// <summary>
        /// 批量签名
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">原始签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">原始签名数据的描述</param>
        /// <param name="empName">当前操作员的名称</param>
        /// <param name="empIdNo">当前操作员的身份证号</param>
        /// <param name="userId">当前操作员的编号</param>
        /// <returns>签名后的数据对象结构</returns>
        SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc,string empName, string empIdNo,string userId);

        //单条签名时间戳
        /// <summary>
        /// 单条签名加时间戳
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">原始签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">原始签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员编号</param>
        /// <returns>签名后的数据对象结构</returns>
        SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc,
            string empName, string empIdNo,string userId);

        //多条签名时间戳
        /// <summary>
        /// 批量签名加时间戳
        /// </summary>
        /// <param name="data">原始签名数据</param>
        /// <param name="dataPk">原始签名数据的主键信息</param>
        /// <param name="dataOwner">原始签名数据的归属信息，一般指人员的编号或身份证号</param>
        /// <param name="dataDesc">签名数据的描述</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员编号</param>
        /// <returns>签名后的数据对象结构</returns>
        SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo,string userId);

        /// <summary>
        /// 验证签名
        /// </summary>
        /// <param name="orginData">原始的数据字符串</param>
        /// <param name="signData">经过签名算法得到的已经编码的签名结果</param>
        /// <param name="empName">标识操作员姓名</param>
        /// <param name="empIdNo">标识操作员身份证号</param>
        /// <param name="userId">标识操作员pk_user</param>
        /// <returns>true验证通过，false验证不通过</returns>
        bool VerifySignature(byte[] orignData, byte[] signData, 
            string empName, string empIdNo, string userId);

        /// <summary>
        /// 验证签名，
        /// </summary>
        /// <param name="orginData">原始的数据字符串</param>
        /// <param name="signData">经过签名算法得到的已经编码的签名结果</param>
        /// <param name="empName">标识操作员姓名</param>
        /// <param name="empIdNo">标识操作员身份证号</param>
        /// <param name="userId">标识操作员pk_user</param>
        /// <returns>true验证通过，false验证不通过</returns>
        bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId);

        /// <summary>
        /// 对明文数据进行时间戳
        /// </summary>
        /// <param name="data">原始的数据字符串</param>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">操作员ID</param>
        /// <returns>时间戳结果</returns>
        SignResult Timestamp(string data, string empName, string empIdNo, string userId);
        /// <summary>
        /// Batch form of Timestamp. Each input string gets its own SignResult carrying the
        /// timestamp.
        /// </summary>
        SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId);

        /// <summary>
        /// 验时间戳，time
        /// </summary>
        /// <param name="orginData">原始数据</param>
        /// <param name="timestamp">时间戳</param>
        /// <param name="empName">当前用户姓名</param>
        /// <param name="empIdNo">当前用户身份证号</param>
        /// <param name="userId">当前用户pk_id</param>
        /// <returns>空字符串表示验证通过，否则返回不通过的具体原因</returns>
        string VerifyTimestamp(string orginData, 
            string timestamp, string empName, string empIdNo, string userId);

        /// <summary>
        /// Returns the operator's signature image as a string for the operator named by empName,
        /// empIdNo and userId.
        /// </summary>
        string GetUserPic(string empName, string empIdNo,string userId);

        /// <summary>
        /// 获取签名证书
        /// </summary>
        /// <param name="empName">调用方的操作员姓名</param>
        /// <param name="empIdNo">调用方的操作员身份证号</param>
        /// <param name="userId">调用方的操作员pk_user</param>
        /// <returns>X509Certificate2对象，包含签名证书的所有信息</returns>
        X509Certificate2 GetSignCert(string empName, string empIdNo,string userId);

        /// <summary>
        /// Starts an interactive login on the device and returns the logged-in operator.
        /// DefaultCADevice returns null here, so callers must handle null.
        /// </summary>
        UserInfo StartLogin();
    }
}
