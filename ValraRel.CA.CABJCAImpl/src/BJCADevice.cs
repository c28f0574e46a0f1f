/*
 * Implements the CA device operations by driving COM components: XTXApp signs data and reports
 * login state, the SVS engine verifies signatures, and the TS engine creates and checks
 * timestamps. The signing, timestamp-creation, signature-verification, certificate and picture
 * methods first run CheckUserLogin. That method opens the modal LoginForm whenever no certificate
 * ID is cached, the expected ID number differs, or XTXApp reports the certificate as logged out.
 * The dialog's results are copied into the instance fields, so later calls reuse that certificate
 * until another login. Batch and byte-array overloads convert their input and delegate to the
 * single-string methods.
 */
using System;

using System.Text;
using ValraRel.CA.CAInterface.Device;
using BJCA_SVS_CLIENTCOMLib;
using BJCA_TS_CLIENTCOMLib;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

using GETKEYPICLib;
using XTXAppCOMLib;
using log4net;

namespace ValraRel.CA.CABJCAImpl
{
    public class BJCADevice : DefaultCADevice
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(typeof(BJCADevice));

        /// <summary>
        /// These COM objects live as long as this instance and are handed to LoginForm, so the
        /// login dialog and the signing calls work on the same objects.
        /// </summary>
        private BJCASVSEngine svs = new BJCASVSEngine();
        private BJCATSEngine ts = new BJCATSEngine();
        private GetPic pic = new GetPic();
        private XTXApp xtxapp = new XTXApp();

        /// <summary>
        /// Set only from LoginForm; while it is null or empty, CheckUserLogin forces a new login
        /// before any certificate operation.
        /// </summary>
        private string strCertId;
        /// <summary>
        /// Base64 certificate text from the login dialog; decoded in GetSignCert and passed to
        /// VerifySignedData.
        /// </summary>
        private string strUserCert;
        private string strCertvalidDateStart;
        private string strCertvalidDateEnd;
        /// <summary>
        /// An empty value after the dialog closes is how CheckUserLogin detects a failed or
        /// cancelled login.
        /// </summary>
        private string strPicBase64;

        private string strEmpName;
        /// <summary>
        /// Compared with the caller's empIdNo to decide whether the card holder matches the
        /// expected user.
        /// </summary>
        private string strEmpIdNo;



        //初始化
        public override void Init(string xmlParams)
        {
            //不需要
        }

        //关闭
        public override void Close()
        {
            
        }

        /// <summary>
        /// 对数据进行签名
        /// empName和empIdNo用于确保证书和登录用户是同一个人
        /// </summary>
        /// <param name="data">原文</param>
        /// <param name="dataPk">原文ID， 写入到单个签名结果里面</param>
        /// <param name="dataOwner">数据所有者， 写入到单个签名结果里面</param>
        /// <param name="dataDesc">数据描述， 写入到单个签名结果里面</param>
        public override SignResult Signature(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // Null or empty input shows a warning and returns null rather than throwing, so
            // callers must check for null.
            if (string.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            // This may open the modal login dialog and refresh strCertId and strUserCert, which
            // the next lines rely on.
            if (!CheckUserLogin(empName, empIdNo))    //先确保插卡的用户和登录的是同一人
            {
                return null;
            }

            String signature = xtxapp.SOF_SignData(strCertId, data);    //进行签名
            if (signature == null || signature == "")
            {
                MessageBox.Show("客户端签名失败，调用北京CA的SOF_SignData返回数据为空, " + xtxapp.SOF_GetLastErrMsg(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            SignResult sr = new SignResult();
            sr.dataPk = dataPk;
            sr.dataOwner = dataOwner;
            sr.dataDesc = dataDesc;
            sr.userId = userId;

            // signSn is left empty; certSn and signCert come from the login state, not from the
            // parameters.
            sr.signSn = "";
            sr.certSn = strCertId;
            sr.signCert = strUserCert;
            sr.signature = signature;
            return sr;
        }

        /// <summary>
        /// 批量对数据进行签名
        /// </summary>
        public override SignResult[] Signature(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            SignResult[] sr = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Metadata arrays shorter than data fall back to their first element: with 3 data
                // items and a dataPk of length 2, item 2 gets dataPk[0] because 2 > 2 fails. An
                // item that fails leaves null in its slot and the loop goes on, so the result can
                // mix nulls and results.
                sr[i] = Signature(data[i], dataPk.Length > i ? dataPk[i] : dataPk[0], dataOwner.Length > i ? dataOwner[i] : dataOwner[0], dataDesc.Length > i ? dataDesc[i] : dataDesc[0], empName, empIdNo, userId);
            }

            return sr;
        }


        public override SignResult Signature(byte[] data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            try
            {
                // Bytes are read as UTF-8 text, so the signature covers that decoded string; any
                // exception is wrapped in CABizException.
                return Signature(Encoding.UTF8.GetString(data), dataPk, dataOwner, dataDesc, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CAInterface.Ex.CABizException("对数据进行签名发生异常", e);
            }
        }



        /// <summary>
        /// 签名并加盖时间戳
        /// empName和empIdNo用于确保证书和登录用户是同一个人
        /// </summary>
        public override SignResult SignatureAndTimestamp(string data, string dataPk, string dataOwner, string dataDesc, string empName, string empIdNo, string userId)
        {
            // The signature comes first; if it fails, no timestamp is requested.
            SignResult sr = Signature(data, dataPk, dataOwner, dataDesc, empName, empIdNo, userId);
            if (sr == null)
            {
                return null;
            }
            // The timestamp is made over the original data, not over the signature; only its
            // timestamp field is copied into the signing result.
            SignResult tmp = Timestamp(data, empName, empIdNo, userId);
            if (tmp == null)
            {
                return null;
            }
            sr.timestamp = tmp.timestamp;
            return sr;
        }

        /// <summary>
        /// 批量签名并加盖时间戳
        /// empName和empIdNo用于确保证书和登录用户是同一个人
        /// </summary>
        public override SignResult[] SignatureAndTimestamp(string[] data, string[] dataPk, string[] dataOwner, string[] dataDesc, string empName, string empIdNo, string userId)
        {
            SignResult[] sr = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Same first-element fallback as the batch Signature method; failed items become
                // null entries.
                sr[i] = SignatureAndTimestamp(data[i], dataPk.Length > i ? dataPk[i] : dataPk[0], dataOwner.Length > i ? dataOwner[i] : dataOwner[0], dataDesc.Length > i ? dataDesc[i] : dataDesc[0], empName, empIdNo, userId);
            }

            return sr;
        }

        /// <summary>
        /// 加盖时间戳
        /// empName和empIdNo用于确保证书和登录用户是同一个人
        /// </summary>
        public override SignResult Timestamp(string data, string empName, string empIdNo, string userId)
        {
            if (string.IsNullOrEmpty(data))
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            if (!CheckUserLogin(empName, empIdNo))    //先确保插卡的用户和登录的是同一人
            {
                return null;
            }
            log.Info("准备调用CreateTSByOriginalData: " + data);
            // The original text is logged before and after the call to help trace timestamp
            // problems.
            string timestamp = ts.CreateTSByOriginalData(data);    //生成时间戳
            log.Info("调用CreateTSByOriginalData返回: " + timestamp);
            if (timestamp == null || timestamp == "")
            {
                string msg = "加盖时间戳失败, 调用北京CA的CreateTSByOriginalData接口没有返回数据, " + ts.GetLastError();
                MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                log.Error(msg);
                return null;
            }

            // Only timestamp is filled; the other fields keep their defaults.
            SignResult sr = new SignResult();
            sr.timestamp = timestamp;

            return sr;
        }

        /// <summary>
        /// 批量加盖时间戳
        /// empName和empIdNo用于确保证书和登录用户是同一个人
        /// </summary>
        public override SignResult[] Timestamp(string[] data, string empName, string empIdNo, string userId)
        {
            if (data == null)
            {
                MessageBox.Show("签名原文不能为空", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }

            SignResult[] sr = new SignResult[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Each item runs its own login check; a failed item leaves null in that slot.
                sr[i] = Timestamp(data[i], empName, empIdNo, userId);
            }

            return sr;
        }

        //验证签名
        public override bool VerifySignature(string orginData, string signData, string empName, string empIdNo, string userId)
        {
            // Verification uses the certificate cached at login, so the login check must pass
            // before it.
            if (!CheckUserLogin(empName, empIdNo))    //先确保插卡的用户和登录的是同一人
            {
                return false;
            }

            string certRoot;
            certRoot = xtxapp.SOF_GetCertInfo(strUserCert, 17);

            // Only a return value of 0 from VerifySignedData counts as a valid signature.
            return svs.VerifySignedData(strUserCert, orginData, signData) == 0;
        }

        //验证签名
        public override bool VerifySignature(byte[] orignData, byte[] signData, string empName, string empIdNo, string userId)
        {
            try
            {
                // Both arrays are decoded as UTF-8 text before being passed to the string
                // overload.
                string oData = Encoding.UTF8.GetString(orignData);
                string sData = Encoding.UTF8.GetString(signData);
                return VerifySignature(oData, sData, empName, empIdNo, userId);
            }
            catch (Exception e)
            {
                throw new CAInterface.Ex.CABizException("验签时发生异常", e);
            }
        }

        //验证时间戳    debug的时候使用
        public override string VerifyTimestamp(string data, string timestamp, string empName, string empIdNo, string userId)
        {
            int k;
            // No login check runs here; a VerifyTS result of 0 is treated as valid.
            k = ts.VerifyTS(timestamp, data);

            string Cert;
            Cert = ts.GetTSInfo(timestamp, 3);
            if (k == 0)
            {
                string Stime;
                // The string is cut at fixed offsets 0, 4, 6, 8, 10 and 12, so it needs at least
                // 14 characters; for example "12345678901234" becomes "1234-56-78 90:12:34".
                Stime = ts.GetTSInfo(timestamp, 1);
                string y, M, d, h, m, s;
                y = Stime.Substring(0, 4);
                M = Stime.Substring(4, 2);
                d = Stime.Substring(6, 2);
                h = Stime.Substring(8, 2);
                m = Stime.Substring(10, 2);
                s = Stime.Substring(12, 2);
                return y + "-" + M + "-" + d + " " + h + ":" + m + ":" + s;
            }
            // A timestamp that fails verification yields null, not an error message.
            return null;
        }



        /// <summary>
        /// 获取用户使用时选择的签名证书
        /// </summary>
        public override X509Certificate2 GetSignCert(string empName, string empIdNo, string userId)
        {
            if (!CheckUserLogin(empName, empIdNo))    //先确保插卡的用户和登录的是同一人
            {
                return null;
            }
            // The cached Base64 certificate is decoded into a new X509Certificate2 on each call.
            return new X509Certificate2(Convert.FromBase64String(strUserCert));

        }

        /// <summary>
        /// 获取用户的图片信息
        /// </summary>
        public override string GetUserPic(string empName, string empIdNo, string userId)
        {
            if (!CheckUserLogin(empName, empIdNo))    //先确保插卡的用户和登录的是同一人
            {
                return null;
            }

            // Returns the Base64 picture captured during the login dialog, unchanged.
            return strPicBase64;
        }


        /// <summary>
        /// 检查是否已登录, 并且是否是期望登录的人,  不是的话则让用户重新插卡登录
        /// </summary>
        private bool CheckUserLogin(string empName, string empIdNo)
        {
            // Only the ID number is compared; empName is passed on to the dialog but not checked
            // here.
            if (string.IsNullOrEmpty(strCertId) || empIdNo != strEmpIdNo || !xtxapp.SOF_IsLogin(strCertId))
            {
                LoginForm loginForm = new LoginForm();
                // The expected name and ID number let the dialog check which person logs in.
                loginForm.AttachXTXApp(xtxapp, svs, pic, empName, empIdNo);
                loginForm.ShowDialog();
                // The fields are overwritten with whatever the dialog holds, even when login did
                // not succeed.
                this.strCertId = loginForm.StrCertId;
                this.strUserCert = loginForm.StrUserCert;
                this.strCertvalidDateStart = loginForm.StrCertvalidDateStart;
                this.strCertvalidDateEnd = loginForm.StrCertvalidDateEnd;
                this.strPicBase64 = loginForm.StrPicBase64;
                this.strEmpIdNo = loginForm.StrEmpIdNo;

                // An empty picture marks the login as failed; the form is disposed on both paths.
                if (string.IsNullOrEmpty(loginForm.StrPicBase64))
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
        /// Logs out any current certificate, then opens the dialog with no expected person, so any
        /// card holder can log in.
        /// </summary>
        public override UserInfo StartLogin()
        {
            UserInfo ui = null;
            if (!string.IsNullOrEmpty(strCertId))
            {
                xtxapp.SOF_Logout(strCertId);
            }

            LoginForm loginForm = new LoginForm();
            loginForm.AttachXTXApp(xtxapp, svs, pic, null, null);
            loginForm.ShowDialog();
            strCertId = loginForm.StrCertId;
            strUserCert = loginForm.StrUserCert;
            strCertvalidDateStart = loginForm.StrCertvalidDateStart;
            strCertvalidDateEnd = loginForm.StrCertvalidDateEnd;
            strPicBase64 = loginForm.StrPicBase64;
            strEmpIdNo = loginForm.StrEmpIdNo;

            // A null certificate ID yields a null UserInfo; UserId is always left null.
            if (strCertId != null)
            {
                ui = new UserInfo();
                ui.UserId = null;
                ui.Name = loginForm.StrEmpName;
                ui.IdNo = loginForm.StrEmpIdNo;
                ui.CertId = loginForm.StrCertId;
                ui.Cert = loginForm.StrUserCert;
                ui.SignPic = loginForm.StrPicBase64;
            }

            // The form is disposed only after all its properties have been read.
            loginForm.Dispose();
            loginForm = null;

            return ui;
        }


    }
}
