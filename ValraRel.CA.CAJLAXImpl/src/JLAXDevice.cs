/*
 * Implements the CA device operations over two COM libraries: signing, timestamping, verifying,
 * and returning the user's certificate and photo. A VCTK object makes attached signatures with the
 * user's key, and the JITClient object talks to a sign server and a timestamp server whose
 * addresses Init reads. Signing, signature verification and the certificate and photo getters
 * first go through CheckUserLogin, which shows a login dialog and caches the certificate, PIN, DN
 * and photo in fields for later calls with the same ID number. Array overloads loop over the
 * single-item methods, and byte overloads decode UTF-8 and then delegate. Failures are logged or
 * shown in message boxes and returned as null or false, except that the byte overloads wrap
 * exceptions in CABizException.
 */
using System;
using System.Text;
using ValraRel.CA.CAInterface.Device;
using ValraRel.CA.CAInterface.Ex;
using Newtonsoft.Json.Linq;
using JITComVCTKExLib;
using System.Windows.Forms;
using JITClientCOMAPILib;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace ValraRel.CA.CAJLAXImpl
{
    public class JLAXDevice : DefaultCADevice
    {
        /// <summary>
        /// Passed to VCTK.Initialize at the start of every single signature; it names one SKF
        /// library by its encoded DLL name and sets SHA1 hashing, with sm3 for SM2 keys.
        /// </summary>
        private String InitParam = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
            + "<authinfo><liblist>"
            + "<lib type=\"SKF\" version=\"1.1\" dllname=\"bXRva2VuX2dtMzAwMF9wY3NjLmRsbA==\" >"
            + "<algid val=\"SHA1\" sm2_hashalg=\"sm3\"/></lib>"
            + "</liblist></authinfo>";

        /// <summary>
        /// One client shared by all server calls; each call opens a connection on it through
        /// ConnectToTsaServer or ConnectToSignServer and closes it with FinalizeServerConnectEx.
        /// </summary>
        private JITClientProcClass JITClient = new JITClientProcClass();
        /// <summary>
        /// Last JITClient error code, overwritten by each server call.
        /// </summary>
        private int errlogid;                     //记录错误信息的ID
        /// <summary>
        /// Created anew in each single Signature call and finalized on every exit path after
        /// Initialize.
        /// </summary>
        JITVCTKEx VCTK;                           //JITVCTKEx类成员

        /// <summary>
        /// These fields are filled only by CheckUserLogin from the login dialog; an empty strCertId
        /// means no login has happened yet.
        /// </summary>
        private String strCertId;                 //证书序列号HEX
        private String strUserCert;               //用户证书Base64
        private String strCertvalidDateStart;     //用户证书有效期起 YYYYMMDD
        private String strCertvalidDateEnd;       //用户证书有效期止
        private String strPicBase64;              //人员照片Base64
        private String strEmpName;                //人员姓名
        private String strEmpIdNo;                //身份证号
        private String keyPassword;               //用户证书Pin码
        private String certDN;                    //用户证书DN

        /// <summary>
        /// Defaults stay in effect if Init is never called or fails before reaching a key.
        /// </summary>
        private String signSrvIP = "";
        private int signSrvPort = 8000;

        private String tsSrvIP = "";
        private int tsSrvPort = 8000;

        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(JLAXDevice));

        public override void Init(string xmlParams)
        {
            try
            {
                // The string is parsed as JSON, not XML, and must hold the keys signSrvIP,
                // signSrvPort, tsSrvIP and tsSrvPort.
                JObject param = JObject.Parse(xmlParams);
                this.signSrvIP = (String)param["signSrvIP"];
                this.signSrvPort = (int)param["signSrvPort"];
                this.tsSrvIP = (String)param["tsSrvIP"];
                this.tsSrvPort = (int)param["tsSrvPort"];

            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown; fields assigned before the failing key
                // keep their new values, and the rest keep their defaults.
                log.Error("解析初始化参数失败", e);
            }

        }

        /// <summary>
        /// Returns null after showing a message when data is empty, login fails, or any VCTK step
        /// reports an error.
        /// </summary>
        public override SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc,  string empName, string empIdNo, string userId)
        {
            if (String.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // Login may open a dialog; it also sets certDN and keyPassword, which are used below.
            if (!this.CheckUserLogin(empName, empIdNo)) return null;

            try
            {
                VCTK = new JITVCTKExClass();
            }
            catch (Exception e)
            {
                log.Error("创建VCTK对象失败", e);
                MessageBox.Show("创建VCTK对象失败。", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return null;
            }

            String strSignResult;                //数据签名结果
            // Initialize reports failure only through GetErrorCode, so the code is checked right
            // after it.
            VCTK.Initialize(this.InitParam);
            if (VCTK.GetErrorCode() != 0)
            {
                String errorMsg = VCTK.GetErrorMessage(VCTK.GetErrorCode());
                log.Error(errorMsg);
                MessageBox.Show(errorMsg, "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                VCTK.Finalize();
                return null;
            }

            // Chooses the certificate whose DN was remembered at login.
            VCTK.SetCertChooseType(1);
            VCTK.SetCert("SC", certDN, "", "", "", "");
            if (VCTK.GetErrorCode() != 0)
            {
                MessageBox.Show("选择认证证书失败。", "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                VCTK.Finalize();
                return null;
            }

            strSignResult = "";
            // If SetPinCode fails, strSignResult stays empty and the check below reports the PIN
            // error message.
            VCTK.SetPinCode(keyPassword);
            if (VCTK.GetErrorCode() == 0)
            {
                strSignResult = VCTK.AttachSignStr("", data);
            }

            if (strSignResult == null || strSignResult == "")
            {
                MessageBox.Show("客户端签名失败，调用吉林安信的AttachSignStr返回数据为空, " + VCTK.GetErrorMessage(VCTK.GetErrorCode()), "提示",
                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
                VCTK.Finalize();
                return null;
            }

            VCTK.Finalize();

            //返回签名值

            return new SignResult()
            {
                dataPk = dataPk,
                dataOwner = dataOwner,
                dataDesc = dataDesc,
                userId = userId,

                signSn = "",
                certSn = this.strCertId,
                signCert = this.strUserCert,
                signature = strSignResult
            };

        }

        /// <summary>
        /// Element i of data is paired with dataPk[i], or with dataPk[0] when dataPk is shorter.
        /// For example, three data items and one dataPk give all three results the same dataPk, and
        /// likewise for dataOwner and dataDesc. A failed item leaves null in its slot, and once
        /// login has succeeded, later items reuse it without a dialog.
        /// </summary>
        public override SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc,  string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            SignResult[] results = new SignResult[data.Length];
            for (int i=0;i< data.Length; i++)
            {
                results[i] = this.Signature(
                    data[i],
                    dataPk.Length > i?dataPk[i]:dataPk[0], 
                    dataOwner.Length > i? dataOwner[i]:dataOwner[0],
                    dataDesc.Length > i? dataDesc[i]:dataDesc[0],
                    empName,
                    empIdNo,
                    userId
                    );

            }

            return results;
        }

        /// <summary>
        /// The bytes are decoded as UTF-8 text; a null result from the string overload passes
        /// through, and only exceptions are wrapped.
        /// </summary>
        public override SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc,  string empName, string empIdNo, string userId)
        {
            try
            {
                return this.Signature(Encoding.UTF8.GetString(data), dataPk, dataOwner, dataDesc,  empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CABizException("对数据进行签名发生异常", e);
            }
        }


        /// <summary>
        /// The signature and timestamp are made independently over the same original data. A failed
        /// timestamp still returns the signature without a timestamp, while a failed signature
        /// returns null even when the timestamp succeeded.
        /// </summary>
        public override SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc,  string empName, string empIdNo, string userId)
        {
            //签名
            SignResult signResult = this.Signature(data, dataPk, dataOwner, dataDesc,  empName, empIdNo, userId);
            //加盖时间戳
            SignResult tsResult = this.Timestamp(data,  empName, empIdNo, userId);

            if (signResult != null && tsResult != null)
            {
                signResult.timestamp = tsResult.timestamp;
            }
            return signResult;

        }

        /// <summary>
        /// Pairs dataPk, dataOwner and dataDesc with data the same way as the Signature array
        /// overload.
        /// </summary>
        public override SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            SignResult[] results = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                results[i] = this.SignatureAndTimestamp(
                    data[i],
                    dataPk.Length > i ? dataPk[i] : dataPk[0],
                    dataOwner.Length > i ? dataOwner[i] : dataOwner[0],
                    dataDesc.Length > i ? dataDesc[i] : dataDesc[0],
                    empName,
                    empIdNo,
                    userId
                    );

            }

            return results;
        }

        /// <summary>
        /// Asks the timestamp server from Init for a token over data, without any login. Returns a
        /// SignResult holding only timestamp, or null.
        /// </summary>
        public override SignResult Timestamp(string data, string empName, string empIdNo, string userId)
        {
            SignResult tsResult = null;

            if (String.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            log.Info("准备调用TsaSign: " + data);
            //吉林安信提供tsa服务
            this.ConnectToTsaServer(this.tsSrvIP, this.tsSrvPort);
            String tsResultData = JITClient.TsaSign("", 1, data);
            log.Info("调用TsaSign返回: " + tsResultData);
            if (tsResultData == null || tsResultData == "")
            {

                // TsaSign returns a string, so the error code must be fetched separately.
                errlogid = JITClient.GetErrorCodeEx();
                String msg = "加盖时间戳失败, 调用吉林安信的TsaSign接口没有返回数据, " + errlogid + JITClient.GetErrorMessage(errlogid);
                MessageBox.Show(msg, "提示",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                log.Error(msg);
            }
            else
            {
                tsResult = new SignResult()
                {
                    timestamp = tsResultData
                };
            }
            // The connection is closed whether or not a token came back.
            JITClient.FinalizeServerConnectEx();

            return tsResult;
        }

        /// <summary>
        /// Each element opens and closes its own timestamp server connection.
        /// </summary>
        public override SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            SignResult[] results = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                results[i] = this.Timestamp(
                    data[i],
                    empName,
                    empIdNo,
                    userId
                    );

            }

            return results;
        }

        /// <summary>
        /// Both checks must pass: the server verifies the PKCS#7 attached signature, then the
        /// content embedded in it is compared locally with orginData.
        /// </summary>
        public override bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId)
        {
            if (!this.CheckUserLogin(empName, empIdNo)) return false;

            //验Pkcs7签名结果
            this.ConnectToSignServer(this.signSrvIP, this.signSrvPort);
            errlogid = JITClient.VerifyAttachedSign(signData);
            if (errlogid != 0)
            {
                log.Error("验证失败！ " + errlogid + JITClient.GetErrorMessage(errlogid));
                // 验证签名失败，关闭连接
                JITClient.FinalizeServerConnectEx();

                return false;
            }
            // 验证Pkcs7签名成功，关闭连接
            JITClient.FinalizeServerConnectEx();

            // 签名中的原文须与传入的原文一致
            SignedCms signedCms = new SignedCms();
            // signData is Base64 of CMS SignedData; Decode only extracts the content here, and the
            // signature check has already been done by the server.
            signedCms.Decode(Convert.FromBase64String(signData));
            // Ordinal, case-sensitive comparison of the UTF-8 decoded content with the given text.
            return Encoding.UTF8.GetString(signedCms.ContentInfo.Content) == orginData;
        }

        /// <summary>
        /// signData bytes are read as the UTF-8 text of the Base64 string, not as raw DER.
        /// </summary>
        public override bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId)
        {
            try
            {
                string originStr = Encoding.UTF8.GetString(orignData);
                string signDataStr = Encoding.UTF8.GetString(signData);
                return this.VerifySignature(originStr, signDataStr, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CABizException("验签时发生异常", e);
            }
        }

        /// <summary>
        /// Returns the text from VerifyTsaSign when the error code is zero, otherwise null; no
        /// login is required.
        /// </summary>
        public override string VerifyTimestamp(string data, string timestamp, string empName, string empIdNo, string userId)
        {
            this.ConnectToTsaServer(this.tsSrvIP, this.tsSrvPort);
            string tsMsg = JITClient.VerifyTsaSign(timestamp);
            errlogid = JITClient.GetErrorCodeEx();
            if (errlogid != 0)
            {
                errlogid = JITClient.GetErrorCodeEx();
                log.Error("验证失败！ " + errlogid + JITClient.GetErrorMessage(errlogid));
                // 验证失败，关闭连接
                JITClient.FinalizeServerConnectEx();

                return null;
            }

            // 验证成功，关闭连接
            JITClient.FinalizeServerConnectEx();

            return tsMsg;

        }

        /// <summary>
        /// Builds the certificate from the Base64 stored at login.
        /// </summary>
        public override X509Certificate2 GetSignCert(string empName, string empIdNo, string userId)
        {
            if (!this.CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            return new X509Certificate2(Convert.FromBase64String(this.strUserCert));
        }


        /// <summary>
        /// Returns the Base64 photo from login, whose presence is also the login success test.
        /// </summary>
        public override string GetUserPic(string empName, string empIdNo, string userId)
        {
            if (!this.CheckUserLogin(empName, empIdNo))
            {
                return null;
            }

            return this.strPicBase64;

        }

        /// <summary>
        /// Opens the dialog when nobody is logged in or empIdNo differs from the cached ID; empName
        /// is not compared. For example, with ID A cached, a call with A returns true at once,
        /// while a call with B shows the dialog. Every field is overwritten from the dialog before
        /// the result is judged.
        /// </summary>
        private bool CheckUserLogin(string empName, string empIdNo)
        {
            if (String.IsNullOrEmpty(this.strCertId) || empIdNo != this.strEmpIdNo)
            {
                LoginForm loginForm = new LoginForm();
                loginForm.AttachEmployee(empName, empIdNo);
                loginForm.ShowDialog();
                this.strCertId = loginForm.StrCertId;
                this.strUserCert = loginForm.StrUserCert;
                this.strCertvalidDateStart = loginForm.StrCertvalidDateStart;
                this.strCertvalidDateEnd = loginForm.StrCertvalidDateEnd;
                this.strPicBase64 = loginForm.StrPicBase64;
                this.strEmpIdNo = loginForm.StrEmpIdNo;
                this.keyPassword = loginForm.KeyPassword;
                this.certDN = loginForm.CertDN;

                // An empty photo is the only thing treated as a failed login.
                if (String.IsNullOrEmpty(loginForm.StrPicBase64))
                {
                    loginForm.Dispose();
                    return false;
                }

                loginForm.Dispose();
                loginForm = null;
            }
            return true;
        }

        /// <summary>
        /// Prepares the timestamp connection: channel, request URI, then SHA1 algorithm. Failures
        /// are only logged, and the caller still sends its request and closes the connection
        /// afterwards.
        /// </summary>
        private void ConnectToTsaServer(String tsSrvIP, int tsSrvPort)
        {
            //建立Http通道
            int result = JITClient.InitServerConnectEx(tsSrvIP, tsSrvPort);
            // An init failure is logged, and the next steps still run.
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
            }
            //设置服务请求URI
            result = JITClient.SetServerUriEx("/signserver/service/xml");
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
                JITClient.FinalizeServerConnectEx();
                return;
            }
            //设置服务算法
            result = JITClient.SetAlgorithmEx("SHA1", "");
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
                JITClient.FinalizeServerConnectEx();
                return;
            }
        }

        /// <summary>
        /// Same setup as ConnectToTsaServer, but the last step sets an empty certificate alias for
        /// verification instead of an algorithm.
        /// </summary>
        private void ConnectToSignServer(String signSrvIP, int signSrvPort)
        {
            //建立Http通道
            int result = JITClient.InitServerConnectEx(signSrvIP, signSrvPort);
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
            }
            //设置服务请求URI
            result = JITClient.SetServerUriEx("/signserver/service/xml");
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
                JITClient.FinalizeServerConnectEx();
                return;
            }
            //设置验证签名用证书
            result = JITClient.SetCertAliasEx("");
            if (result != 0)
            {
                log.Error(JITClient.GetErrorMessage(result));
                JITClient.FinalizeServerConnectEx();
                return;
            }

        }
    }
}
