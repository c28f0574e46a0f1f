/*
 * Wraps the ASAppCom handwriting-signature COM component so that it fits the DefaultHSDevice
 * contract. Init creates the component and reads a preview flag from a JSON string. HandSign,
 * GetHandSignScreenPos and Finish all need that component, and each throws HSBizException while it
 * is still null, so Init must run first and must succeed. Each device operation is a fixed chain
 * of component calls: a nonzero long return, or an empty string from a string-returning call,
 * counts as failure. GetASErrorMessage turns those codes into a message that includes the numeric
 * code. Device calls are wrapped by disconnect calls before and after, so each operation starts
 * and ends without a held connection.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using ASAppComLib;
using ValraRel.HS.HSInterface.Device;
using ValraRel.HS.HSInterface.Ex;
using System.Windows.Forms;

namespace ValraRel.HS.HSXSSImpl
{
    /// <summary>
    /// Overrides the DefaultHSDevice members that this component supports. The one asAppCom
    /// instance created in Init is shared by every later call on the same object.
    /// </summary>
    public class XSSDevice : DefaultHSDevice
    {
        /// <summary>
        /// One logger shared by all instances. Failures that are swallowed instead of thrown, in
        /// Init and Finish, show up only here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(XSSDevice));

        /// <summary>
        /// Starts as true, so it stays true when Init cannot parse its parameters or the key is
        /// missing.
        /// </summary>
        private bool supportPreview = true;
        /// <summary>
        /// This component is created by Init, which tells the user when the client is not
        /// installed. Until then it is null.
        /// </summary>
        ASAppCom asAppCom;

        /// <summary>
        /// Does two separate steps with different failure rules. If the component cannot be
        /// created, the user sees a message box and the exception goes to the caller. If the
        /// parameters cannot be parsed, the error is only logged and Init still returns normally.
        /// Despite the parameter name, the string is parsed as JSON, for example {"supportPreview":
        /// false}.
        /// </summary>
        public override void Init(string xmlParams)
        {
            //判断本地是否能加载手写板控件。
            try
            {
                // Creating the COM object is the only check that the client is installed locally.
                // If creation throws, asAppCom stays null, and every later device method then
                // fails with HSBizException.
                asAppCom = new ASAppComLib.ASAppCom();
            }
            catch (Exception e)
            {
                // The dialog blocks until the user dismisses it, and only then is the exception
                // passed on.
                MessageBox.Show("检测到本地没有安装信手书客户端， 请先安装");
                // Rethrowing makes the caller see Init fail, rather than going on with a device
                // that has no component.
                throw e;
            }

            try
            {
                // Any parse failure here, such as malformed JSON, a missing "supportPreview" key
                // or a value that cannot be cast to bool, lands in the catch below and leaves
                // supportPreview unchanged.
                JObject jsonObj = JObject.Parse(xmlParams);
                // The explicit bool cast needs the key to be present with a convertible value;
                // otherwise it throws and the earlier value is kept.
                supportPreview = (bool)jsonObj["supportPreview"];
            }
            catch (Exception e)
            {
                 // Logged and swallowed: bad parameters never stop Init, because the component has
                 // already been created.
                 log.Error("解析初始化参数失败",e);
            }
        }

        /// <summary>
        /// Closes the component's dialog. A nonzero return code is only logged, and any exception
        /// from the call itself is logged and swallowed, so Finish throws only when Init never
        /// created the component.
        /// </summary>
        public override void Finish()
        {
            // The same null guard as the other device methods, so a failed Init is reported here
            // as a business error instead of a null dereference.
            if (asAppCom == null)
            {
                throw new HSBizException("手写板初始化失败");
            }
            try
            {
                // A nonzero result is a component error code. It is turned into text for the log
                // and is not thrown.
                long ret = asAppCom.AS_CloseDlg();
                if (ret != 0)
                    log.Error(GetASErrorMessage(ret));
            }
            catch (Exception e)
            {
                // The log text ties an exception here to a client that lacks AS_CloseDlg.
                // Swallowing it lets Finish complete on such clients.
                log.Error("没有AS_CloseDlg方法，请升级信手书到2.8.5以上版本",e);
            }
        }
        /// <summary>
        /// Runs one signing session and returns the captured images. Only data, signerName,
        /// signerIdType and signerIdNo are passed to the component. The steps are: reset the
        /// connection, initialise signing, set the Base64 plain text, set signer details, collect
        /// evidence, then read evidence slots 0 and 2. The first failing step throws HSBizException
        /// with the mapped message. Every exception is logged and rethrown, and the finally block
        /// disconnects the device in every case.
        /// </summary>
        public override HandSignResult HandSign(string data, string dataPk, string dataOwner, string dataDesc, string signerName, string signerIdType, string signerIdNo, string signKeyword, int signKeywordIndex,
            string createrUserName, string createrUserIdNo, string createrUserId)
        {
            // Filled only after every check passes, so a caller never gets a partly filled result;
            // it gets either all three fields or an exception.
            var resultData = new HandSignResult();

            try
            {
                // Thrown inside the try, so this error is also logged by the catch below before it
                // reaches the caller.
                if (asAppCom == null)
                {
                    throw new HSBizException("手写板初始化失败");
                }

                // Disconnects first so that a connection left open by an earlier call does not
                // affect this session. Its return code is overwritten on the next line, so a
                // failed disconnect here is ignored.
                long ret = asAppCom.AS_DisConnectDev();

                // The first step whose result is checked; any nonzero code stops signing.
                ret = asAppCom.AS_InitSign(1);
                if (ret != 0)
                {
                    throw new HSBizException(GetASErrorMessage(ret));
                }

                // Encodes the caller's text as GBK and then Base64 before handing it to the
                // component. This call returns a string instead of a code, so failure is signalled
                // by an empty result.
                string sPlainData = asAppCom.AS_Base64Encode(data,"GBK");
                // An empty result carries no code of its own, so the code is fetched from
                // AS_GetLastError before throwing. This means an empty data argument also ends
                // here if the component returns "" for it.
                if (sPlainData == "")
                {
                    // Reads the component's last error so that the thrown message has a real code
                    // instead of a generic failure.
                    ret = asAppCom.AS_GetLastError();
                    throw new HSBizException(GetASErrorMessage(ret));
                }

                // Passes the Base64 text, not the raw data; the component receives the data only
                // in this encoded form.
                ret = asAppCom.AS_SetSignPlain(sPlainData);
                if (ret != 0)
                {
                    throw new HSBizException(GetASErrorMessage(ret));
                }
                // Signer name, ID type and ID number are passed through unchanged; rejected values
                // come back as nonzero codes and throw.
                ret = asAppCom.AS_SetSignerInfo(signerName, signerIdType, signerIdNo);
                if (ret != 0)
                {
                    throw new HSBizException(GetASErrorMessage(ret));
                }

                // The evidence is read in the steps below only after this call returns 0, so
                // reading it depends on this step succeeding.
                ret = asAppCom.AS_AddSignEvidenceData();
                if (ret != 0)
                {
                    throw new HSBizException(GetASErrorMessage(ret));
                }

                // Slot 0 is stored as the signature image and is required: an empty string is
                // treated as failure and its code is taken from AS_GetLastError.
                string strHSImage = asAppCom.AS_GetSignEvidenceData(0);
                // Same rule as the Base64 step: empty means failure, and the code comes from the
                // component's last-error call.
                if (strHSImage == "")
                {
                    ret = asAppCom.AS_GetLastError();
                    throw new HSBizException(GetASErrorMessage(ret));
                }

                // Unlike slot 0, slot 2 is not checked, so an empty string here still gives a
                // successful result with an empty fingerprintImage.
                string strFingerImage = asAppCom.AS_GetSignEvidenceData(2);

                // Both images are stored as the component returned them, without any conversion.
                resultData.signatureImage = strHSImage;
                resultData.fingerprintImage = strFingerImage;
                // Uses the local machine clock at the moment the result is built, formatted as,
                // for example, 2000-01-31 14:05:09 with a 24-hour hour.
                resultData.signatureTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            }
            catch (Exception e)
            {
                // The catch covers every step, including the null guard and HSBizException, so
                // each failure is logged once here before it reaches the caller.
                log.Error("手写签名发生异常", e);
                throw e;
            }
            finally
            {
                // Runs on success and on failure, so the device is always released after a signing
                // attempt. Its return code is not checked.
                asAppCom.AS_DisConnectDev();
            }
            

            // Reached only when no exception escaped the try block.
            return resultData;
        }


        /// <summary>
        /// Reads the extended-screen rectangle from the component and converts it to
        /// ScreenPosition. It connects, reads the position, checks AS_GetLastError, and disconnects
        /// before parsing, so the device is released both on the error path and on the success
        /// path. Width and height are derived from the right and bottom edges.
        /// </summary>
        public override ScreenPosition GetHandSignScreenPos()
        {
            if (asAppCom == null)
            {
                throw new HSBizException("手写板初始化失败");
            }

            // Disconnects before connecting so that a connection still held from an earlier call
            // does not make AS_ConnectDev fail; this result is overwritten on the next line.
            long ret = asAppCom.AS_DisConnectDev();
            // The only checked connect. On failure nothing else was opened, so it throws without a
            // further disconnect.
            ret = asAppCom.AS_ConnectDev();
            if (ret != 0)
            {
                throw new HSBizException(GetASErrorMessage(ret));
            }

            // The position comes back as a JSON string, and the code below expects the keys top,
            // left, right and bottom.
            string tempScreenPos = asAppCom.AS_GetExtendScreenPos();
            // AS_GetExtendScreenPos returns a string, so errors are found through AS_GetLastError
            // instead. The device is disconnected before this throws.
            ret = asAppCom.AS_GetLastError();

            // Disconnects before throwing, so a failed read does not leave the device connected.
            if (ret != 0)
            {
                asAppCom.AS_DisConnectDev();
                throw new HSBizException(GetASErrorMessage(ret));
            }
            // Its return code is not checked; the position string was already read, so parsing
            // goes ahead whatever the disconnect result.
            ret = asAppCom.AS_DisConnectDev();

            // Parsing happens after the device is released, so malformed JSON throws from here
            // with no connection left open.
            JObject jsonObject = JObject.Parse(tempScreenPos);
            if (jsonObject != null)
            {
                var screenModel = new ScreenPosition();
                // Top and Left are copied as given; the size is derived from them on the next
                // lines.
                screenModel.Top = (int)jsonObject["top"];
                screenModel.Left = (int)jsonObject["left"];

                // Width is right minus left. For example, left 1920 and right 3200 give a width of
                // 1280.
                screenModel.Width = (int)jsonObject["right"] - (int)jsonObject["left"]; 
                // Height is bottom minus top. For example, top 0 and bottom 800 give a height of
                // 800.
                screenModel.Height = (int)jsonObject["bottom"] - (int)jsonObject["top"];
                return screenModel;
            }
            else
            {
                return null;
            }
           

        }
        /// <summary>
        /// Maps a component return code to text and always appends the label and the numeric code,
        /// so the code survives even when the text is generic. Success is handled before the
        /// switch. Each case compares the long code with an ASErrorCode value cast to int. Any code
        /// matching no case falls to the default text, so the method never throws and never returns
        /// an empty string.
        /// </summary>
        public string GetASErrorMessage(Int64 ErrorCode)
        {
            string strRet = "";

            // Handles success first, so a zero-like success code still gets a message, "成功"
            // followed by the code. This matters when callers log a result without checking it.
            if (ErrorCode == (int)ASErrorCode.AS_SUCCESS)
                strRet = "成功";
            else
                switch (ErrorCode)
                {
                    // The +1 applies to the int value after the cast, so this case matches the
                    // code one above AS_BASE and has no enum member of its own.
                    case (int)ASErrorCode.AS_BASE+1:
                        strRet = "传入的参数为空值";
                        break;
                    // Each case casts an enum member to int. C# rejects duplicate case constants,
                    // so every member listed here has a distinct value.
                    case (int)ASErrorCode.AS_CREATE_GUID:
                        strRet = "生成guid出错";
                        break;
                    case (int)ASErrorCode.AS_NO_GUID:
                        strRet = "找不到guid";
                        break;
                    case (int)ASErrorCode.GUID_IS_NULL:
                        strRet = "暂时还没有成功的签名，guid为空";
                        break;
                    case (int)ASErrorCode.AS_NO_SERSIAL:
                        strRet = "没有设置工单号";
                        break;
                    case (int)ASErrorCode.AS_NO_CHANNEL:
                        strRet = "没有设置渠道号";
                        break;
                    case (int)ASErrorCode.AS_NO_PDFDATA:
                        strRet = "没有设置生成pdf的数据";
                        break;
                    case (int)ASErrorCode.AS_NO_WG_SIGN:
                        strRet = "外设签名信息，数据包中没有签名信息。";
                        break;
                    case (int)ASErrorCode.AS_WG_SIGN_MORE:
                        strRet = "外设签名信息，数据包中签名信息太多，超过了一张。";
                        break;
                    case (int)ASErrorCode.AS_JSON_ERROR:
                        strRet = "json对象不是string类型";
                        break;
                    case (int)ASErrorCode.AS_TYPE_ERROR:
                        strRet = "签名类型出错，0为pdf签名，1位数据签名，用户输入了错误的类型";
                        break;
                    case (int)ASErrorCode.AS_RULE_IS_NULL:
                        strRet = "签名规则为空";
                        break;
                    case (int)ASErrorCode.AS_SET_TYPE_ERROR:
                        strRet = "设置业务类型出错";
                        break;
                    case (int)ASErrorCode.AS_SET_TIMEOUT_ERROR:
                        strRet = "设置超时时长小于等于0";
                        break;
                    case (int)ASErrorCode.AS_RULE_ERROR:
                        strRet = "设置签名坐标错误";
                        break;
                    case (int)ASErrorCode.AS_EV_IS_NULL:
                        strRet = "签名证据数据为空";
                        break;
                    case (int)ASErrorCode.AS_EVHASH_NULL:
                        strRet = "输入的证据哈希为空";
                        break;
                    case (int)ASErrorCode.AS_EVMIME_NULL:
                        strRet = "输入的证据哈希对应的原文mime类型为空";
                        break;
                    case (int)ASErrorCode.AS_EVMIME_INVALID:
                        strRet = "输入的证据哈希对应的原文mime类型不支持";
                        break;
                    case (int)ASErrorCode.AS_EVTYPE_NULL:
                        strRet = "输入的证据类型为空";
                        break;
                    case (int)ASErrorCode.AS_HWPICFORMAT_INVALID:
                        strRet = "手写图片格式不对";
                        break;
                    case (int)ASErrorCode.AS_HWPICCONTENT_NULL:
                        strRet = "手写签名图片内容为空";
                        break;
                    case (int)ASErrorCode.AS_BZPICFORMAT_INVALID:
                        strRet = "批注图片格式不对";
                        break;
                    case (int)ASErrorCode.AS_BZPICERROR:
                        strRet = "批注图片错误";
                        break;
                    case (int)ASErrorCode.AS_FINGERPICFORMAT_INVALID:
                        strRet = "指纹图片格式错误";
                        break;
                    case (int)ASErrorCode.AS_FINGERPICCONTENT_NULL:
                        strRet = "指纹图片内容为空";
                        break;
                    case (int)ASErrorCode.AS_CAMERAPICFORMAT_INVALID:
                        strRet = "拍照图片格式错误";
                        break;
                    case (int)ASErrorCode.AS_CAMERAPVV_NULL:
                        strRet = "照片为空";
                        break;
                    case (int)ASErrorCode.AS_VIDEOV_NULL:
                        strRet = "视频为空";
                        break;
                    case (int)ASErrorCode.AS_AUDIOV_NULL:
                        strRet = "音频为空";
                        break;
                    case (int)ASErrorCode.AS_HWV:
                        strRet = "解压缩手写轨迹时失败";
                        break;
                    case (int)ASErrorCode.AS_GET_HWPIC:
                        strRet = "获取手写签名图片失败";
                        break;
                    case (int)ASErrorCode.AS_GET_FINGERPIC:
                        strRet = "获取指纹图片失败";
                        break;
                    case (int)ASErrorCode.AS_GET_GZPIC:
                        strRet = "获取手写和指纹相关信息失败";
                        break;
                    case (int)ASErrorCode.AS_GET_PVV:
                        strRet = "获取照片证据失败";
                        break;
                    case (int)ASErrorCode.AS_GET_AUDIOV:
                        strRet = "获取音频证据失败";
                        break;
                    case (int)ASErrorCode.AS_GET_VIDEOV:
                        strRet = "获取视频证据失败";
                        break;
                    case (int)ASErrorCode.AS_HWV_NULL:
                        strRet = "手写签名轨迹数据为空";
                        break;
                    case (int)ASErrorCode.AS_BZV_NULL:
                        strRet = "批注内容为空";
                        break;
                    case (int)ASErrorCode.AS_BZPICS_INVALID:
                        strRet = "批注合并数目错误";
                        break;
                    case (int)ASErrorCode.AS_BZPIC_NULL:
                        strRet = "批注图片为空";
                        break;
                    case (int)ASErrorCode.AS_BZCOORDS_INVALID:
                        strRet = "设置批注坐标错误";
                        break;
                    case (int)ASErrorCode.AS_GETBZPIC:
                        strRet = "获取采集到的批注图片失败";
                        break;
                    case (int)ASErrorCode.AS_NO_HWV:
                        strRet = "没有添加手写签名";
                        break;
                    case (int)ASErrorCode.AS_ENV_NULL:
                        strRet = "加密包为空";
                        break;
                    case (int)ASErrorCode.AS_SV_TYPE:
                        strRet = "签名值中的数据类型出错";
                        break;
                    case (int)ASErrorCode.AS_SV_NULL:
                        strRet = "签名值为空";
                        break;
                    case (int)ASErrorCode.AS_DATA_NULL:
                        strRet = "压缩数据为空";
                        break;
                    case (int)ASErrorCode.AS_INDATA_NULL:
                        strRet = "内部证据数据为空";
                        break;
                    case (int)ASErrorCode.AS_USER_CLOSE:
                        strRet = "用户取消签名";
                        break;
                    case (int)ASErrorCode.AS_SHOW_DLG_ERRR:
                        strRet = "显示签名对话框失败";
                        break;
                    case (int)ASErrorCode.AS_GET_ENV:
                        strRet = "获取加密包数据失败";
                        break;
                    case (int)ASErrorCode.AS_INPUT_PATH_INVALID:
                        strRet = "输入文件路径错误";
                        break;
                    case (int)ASErrorCode.AS_BASE64DECODE_ERROR:
                        strRet = "base64解码失败";
                        break;
                    case (int)ASErrorCode.AS_READ_FILE_ERROR:
                        strRet = "读取文件失败";
                        break;
                    case (int)ASErrorCode.AS_PLAINDATA_NULL:
                        strRet = "输入的数据内容为空";
                        break;
                    case (int)ASErrorCode.AS_PLAINDATALEN_ZERO:
                        strRet = "输入的数据长度为0";
                        break;
                    case (int)ASErrorCode.AS_SIGNERNAME_NULL:
                        strRet = "没有输入签名人姓名";
                        break;
                    case (int)ASErrorCode.AS_SIGNERIDTYPE_NULL:
                        strRet = "没有输入签名人的证件类型";
                        break;
                    case (int)ASErrorCode.AS_SIGNERIDNO_NULL:
                        strRet = "没有输入签名人的证件号码";
                        break;
                    case (int)ASErrorCode.AS_EVMIME_NOTSUPPORT:
                        strRet = "输入的证据MimeType不支持";
                        break;
                    case (int)ASErrorCode.AS_NO_EVIDENCEDATA:
                        strRet = "没有输入证据数据";
                        break;
                    case (int)ASErrorCode.AS_OP_TIMEOUT:
                        strRet = "用户操作超时";
                        break;
                    case (int)ASErrorCode.AS_GET_SCREENPOS:
                        strRet = "获取扩展屏坐标失败";
                        break;
                    case (int)ASErrorCode.AS_CHANNEL_SIZE:
                        strRet = "渠道号长度超过限制，最多20个字符";
                        break;
                    case (int)ASErrorCode.AS_CHANNEL_CONTENT:
                        strRet = "渠道号必须由数字组成";
                        break;
                    case (int)ASErrorCode.AS_SIGNCTRL_FALIED:
                        strRet = "签名控件窗口未能创建";
                        break;
                    case (int)ASErrorCode.AS_UTF8TOANSI:
                        strRet = "UTF-8转换到Ansi失败";
                        break;
                    case (int)ASErrorCode.AS_ENCODE_TYPE:
                        strRet = "不支持的编码类型";
                        break;
                    case (int)ASErrorCode.AS_HASH_TYPE:
                        strRet = "不支持的哈希算法";
                        break;
                    case (int)ASErrorCode.AS_FILENAME_NULL:
                        strRet = "输入签名文件名为空";
                        break;
                    case (int)ASErrorCode.AS_BUFFER_NULL:
                        strRet = "输入文件内容为空";
                        break;
                    case (int)ASErrorCode.AS_BUFFERLEN_ZERO:
                        strRet = "输入文件内容长度为0";
                        break;
                    case (int)ASErrorCode.AS_PATH_NULL:
                        strRet = "输入的路径名不合法";
                        break;
                    case (int)ASErrorCode.AS_PATH_NOTEXIST:
                        strRet = "输入的路径不存在";
                        break;
                    case (int)ASErrorCode.AS_FILE_WRITE:
                        strRet = "写文件出现错误";
                        break;
                    case (int)ASErrorCode.AS_PATH_NOWRITE:
                        strRet = "目录不具有写权限";
                        break;
                    case (int)ASErrorCode.AS_OPENCAMERA_ERROR:
                        strRet = "打开摄像头失败";
                        break;
                    case (int)ASErrorCode.AS_TAKEPHOTO_ERROR:
                        strRet = "拍照失败";
                        break;
                    case (int)ASErrorCode.AS_GET_PVVPATH:
                        strRet = "访问照片存储路径失败";
                        break;
                    case (int)ASErrorCode.AS_GET_AUDIOVPATH:
                        strRet = "访问音频存储路径失败";
                        break;
                    case (int)ASErrorCode.AS_GET_VIDEOVPATH:
                        strRet = "访问视频存储路径失败";
                        break;
                    case (int)ASErrorCode.AS_OPEN_MIC:
                        strRet = "打开Mic失败，请查看设备是否正常连接";
                        break;
                    case (int)ASErrorCode.AS_NO_DEC:
                        strRet = "没有安装相应的视屏编码器";
                        break;
                    case (int)ASErrorCode.AS_NO_SERSIAL_NULL:
                        strRet = "输入的工单号为空";
                        break;
                    case (int)ASErrorCode.AS_NO_SERSIAL_CONTENT:
                        strRet = "输入的工单号信息无内容";
                        break;
                    case (int)ASErrorCode.AS_NO_CHANNEL_NULL:
                        strRet = "输入的渠道号为空";
                        break;
                    case (int)ASErrorCode.AS_NO_CHANNEL_CONTENT:
                        strRet = "输入的渠道号信息无内容";
                        break;
                    case (int)ASErrorCode.AS_KEYWORD_NULL:
                        strRet = "输入的关键字为空";
                        break;
                    case (int)ASErrorCode.AS_KEYWORD_CONTENT:
                        strRet = "输入的关键字信息无内容";
                        break;
                    case (int)ASErrorCode.AS_NO_PDFDATA_TYPE:
                        strRet = "输入了错误的PDF数据类型";
                        break;
                    case (int)ASErrorCode.AS_PDFDATA_NULL:
                        strRet = "输入的PDF数据为空";
                        break;
                    case (int)ASErrorCode.AS_PTV_NULL:
                        strRet = "签名笔迹轨迹为空";
                        break;
                    case (int)ASErrorCode.AS_NO_SERVERNAME:
                        strRet = "输入的服务器应用名为空";
                        break;
                    case (int)ASErrorCode.AS_DWSIGN_IMAGE_NULL:
                        strRet = "输入的单位签章图片为空";
                        break;
                    case (int)ASErrorCode.AS_DLG_INVALID:
                        strRet = "设置的对话框窗口无效，已超出屏幕范围";
                        break;
                    case (int)ASErrorCode.AS_LOAD_DLG_ERROR:
                        strRet = "加载对话框界面出现错误";
                        break;
                    case (int)ASErrorCode.AS_KEYWORD_SIZE_ERR:
                        strRet = "关键字长度超出限制";
                        break;
                    case (int)ASErrorCode.AS_CAMERAPIC_PATH_ERR:
                        strRet = "拍照路径不可写";
                        break;
                    case (int)ASErrorCode.AS_AUDIOPATH_ERR:
                        strRet = "录音路径不可写";
                        break;
                    case (int)ASErrorCode.AS_VIDEOPATH_ERR:
                        strRet = "录像路径不可写";
                        break;
                    case (int)ASErrorCode.AS_CFGVALUE_NULL:
                        strRet = "设置的配置项参数为空";
                        break;
                    case (int)ASErrorCode.AS_CFG_NOT_SUPPORT:
                        strRet = "不支持的修改的配置项";
                        break;
                    case (int)ASErrorCode.AS_GET_SYSINFO:
                        strRet = "获取操作系统信息失败";
                        break;
                    case (int)ASErrorCode.AS_CAC_HASH:
                        strRet = "计算哈希值失败";
                        break;
                    case (int)ASErrorCode.AS_RELEASE_WND:
                        strRet = "释放签名或批注窗口失败";
                        break;
                    case (int)ASErrorCode.AS_CONNECT_DEV:
                        strRet = "连接手写签名设备失败";
                        break;
                    case (int)ASErrorCode.AS_DISCONNECT_DEV:
                        strRet = "断开手写签名设备失败";
                        break;
                    case (int)ASErrorCode.AS_GET_HWSTATUS:
                        strRet = "获取手写签名设备状态失败";
                        break;
                    case (int)ASErrorCode.AS_GET_FPSTATUS:
                        strRet = "获取指纹仪设备状态失败";
                        break;
                    case (int)ASErrorCode.AS_SET_HWND:
                        strRet = "设置窗口句柄失败";
                        break;
                    case (int)ASErrorCode.AS_EMPTY_JSON:
                        strRet = "数据的json为空";
                        break;
                    case (int)ASErrorCode.AS_PARSE_JSON:
                        strRet = "输入的json解析失败";
                        break;
                    case (int)ASErrorCode.AS_GET_SIGNVALUE:
                        strRet = "获取签名值失败";
                        break;
                    case (int)ASErrorCode.AS_APPLY_CERT:
                        strRet = "申请证书失败";
                        break;
                    case (int)ASErrorCode.AS_PARSEBIOFEATURE:
                        strRet = "解析BioFeature失败";
                        break;
                    case (int)ASErrorCode.AS_ENVDATA_NULL:
                        strRet = "输入的签名包为空";
                        break;
                    case (int)ASErrorCode.AS_PLAIN_NULL:
                        strRet = "输入的原文为空";
                        break;
                    case (int)ASErrorCode.AS_ENVDATA_PARSE:
                        strRet = "解析输入的签名包数据格式错误";
                        break;
                    case (int)ASErrorCode.AS_VERIFY_SIGNFAILED:
                        strRet = "签名值验证失败";
                        break;
                    case (int)ASErrorCode.AS_GET_CERTDATA:
                        strRet = "获取证书内容数据失败";
                        break;
                    case (int)ASErrorCode.AS_EVENTCERT_NULL:
                        strRet = "签名包中EventCert为空";
                        break;
                    case (int)ASErrorCode.AS_TSVALUE_NULL:
                        strRet = "签名包中TSValue为空";
                        break;
                    case (int)ASErrorCode.AS_ALGORITHM_INVALID:
                        strRet = "输入的签名算法不是有效参数";
                        break;
                    case (int)ASErrorCode.AS_FINGERIMAGE_NULL:
                        strRet = "获取签名包数据中指纹图片为空";
                        break;
                    case (int)ASErrorCode.AS_HWIMAGE_NULL:
                        strRet = "获取签名包手写图片为空";
                        break;
                    case (int)ASErrorCode.AS_BIOFEATUREHASH_NULL:
                        strRet = "Biofeatur哈希值为空";
                        break;
                    case (int)ASErrorCode.AS_GET_CERT_EXVALUE:
                        strRet = "获取证书扩展项失败";
                        break;
                    case (int)ASErrorCode.AS_COMPARE_BIOHASH:
                        strRet = "比较证书BIO_HASH失败";
                        break;
                    case (int)ASErrorCode.AS_GET_SIGNER:
                        strRet = "获取证书签名人失败";
                        break;
                    case (int)ASErrorCode.AS_CERT_TYPE:
                        strRet = "证件类型不正确";
                        break;
                    case (int)ASErrorCode.AS_IS_JSONOBJ:
                        strRet = "解析后的json不是json object";
                        break;
                    case (int)ASErrorCode.AS_FILE_TOOBIG:
                        strRet = "输入的文件太大，无法签名或者验证。";
                        break;
                    case (int)ASErrorCode.AS_NO_TS_SIGNVALUE:
                        strRet = "输入的时间戳签名值为空";
                        break;
                    case (int)ASErrorCode.AS_NO_TS_PLAIN:
                        strRet = "输入的时间戳原文为空";
                        break;
                    case (int)ASErrorCode.AS_FORMAT_TSTIME:
                        strRet = "格式化时间戳时间失败";
                        break;
                    case (int)ASErrorCode.AS_COMPARE_TSSIGN:
                        strRet = "验证时间戳签名失败";
                        break;
                    case (int)ASErrorCode.AS_COMPARE_TSCERT:
                        strRet = "验证证书有效性失败（三级根配置不正确也会导致此错误）";
                        break;
                    case (int)ASErrorCode.AS_NO_TS_PLAINDATA:
                        strRet = "获取时间戳原文为空";
                        break;
                    case (int)ASErrorCode.AS_GET_CERT_HASH:
                        strRet = "解析证书中的哈希值失败";
                        break;
                    case (int)ASErrorCode.AS_COMPARE_TEHAHSH:
                        strRet = "比较证书中的哈希与手写笔迹哈希失败";
                        break;
                    case (int)ASErrorCode.AS_FINGERIMAGE_PHOTO_IS_NULL:
                        strRet = "指纹和照片必须存在一种";
                        break;
                    case (int)ASErrorCode.AS_CONTENT_ROW:
                        strRet = "设置任意内容签字时，初始界面显示行数错误，取值范围在1~10之间 ";
                        break;
                    case (int)ASErrorCode.AS_GET_SIGN_CAMERA_IMG:
                        strRet = "获取签名包数据中拍照图片为空";
                        break;
                    case (int)ASErrorCode.AS_DEV_ALREADY_CONNECT:
                        strRet = "手写签名设备已连接，不能重复连接";
                        break;
                    case (int)ASErrorCode.AS_IMAGE_ZOON:
                        strRet = "对图像进行缩放发生错误";
                        break;
                    case (int)ASErrorCode.AS_IMAGE_CHANGED:
                        strRet = "对图像进行格式转换发生错误";
                        break;
                    case (int)ASErrorCode.AS_GET_SIGNG_ATTACHMENT:
                        strRet = "获取签名包数据中批注数据为空";
                        break;
                    case (int)ASErrorCode.AS_CERT_ID_NULL:
                        strRet = "获取证书ID失败";
                        break;
                    case (int)ASErrorCode.AS_EV_NOT_USED:
                        strRet = "本次签名证据hash信息不正确";
                        break;
                    case (int)ASErrorCode.AS_WG_HWTRACE:
                        strRet = "外设手写轨迹格式错误";
                        break;
                    case (int)ASErrorCode.AS_WG_EV_TYPE:
                        strRet = "不支持的外设证据类型";
                        break;
                    case (int)ASErrorCode.AS_PICSIZE:
                        strRet = "签名图片宽高设置错误";
                        break;
                    case (int)ASErrorCode.AS_INDEX:
                        strRet = "输入的索引号错误，签名包中找不到对应的签名值";
                        break;
                    // Unmatched codes get a fixed prefix; the code added after the switch is then
                    // the only way to tell them apart.
                    default:
                        strRet = "未知错误：";
                        break;

                }
            // Builds the final text in every branch. For a code that matches no case, the result
            // is the default prefix, then " 错误码：", then the code in decimal.
            return strRet + " 错误码：" + ErrorCode;
        }

        /// <summary>
        /// Returns the supportPreview value that Init read, true when Init read none.
        /// </summary>
        public override bool IsSupportHandSignPreview()
        {
            // Only returns the field, so the answer is fixed once Init has run, or is true if Init
            // never parsed a value.
            return supportPreview;//测试是否支持预览功能
        }
    }
   

}
