// 替身：手写签名板的 COM 组件 ASAppComLib（设备，无法获得），编译进 ValraRel.HS.HSXSSImpl。
// 只有 XSSDevice 调用的成员；没有真实的签名板，采集时把签名人姓名画成 PNG 代替笔迹，没有指纹仪。
// 错误码的数值由本替身自定，只保证 XSSDevice 中各个 case 互不相同。
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ASAppComLib
{
    public enum ASErrorCode
    {
        AS_SUCCESS = 0,
        AS_BASE = 0x1000,
        AS_CREATE_GUID = AS_BASE + 2,
        AS_NO_GUID,
        GUID_IS_NULL,
        AS_NO_SERSIAL,
        AS_NO_CHANNEL,
        AS_NO_PDFDATA,
        AS_NO_WG_SIGN,
        AS_WG_SIGN_MORE,
        AS_JSON_ERROR,
        AS_TYPE_ERROR,
        AS_RULE_IS_NULL,
        AS_SET_TYPE_ERROR,
        AS_SET_TIMEOUT_ERROR,
        AS_RULE_ERROR,
        AS_EV_IS_NULL,
        AS_EVHASH_NULL,
        AS_EVMIME_NULL,
        AS_EVMIME_INVALID,
        AS_EVTYPE_NULL,
        AS_HWPICFORMAT_INVALID,
        AS_HWPICCONTENT_NULL,
        AS_BZPICFORMAT_INVALID,
        AS_BZPICERROR,
        AS_FINGERPICFORMAT_INVALID,
        AS_FINGERPICCONTENT_NULL,
        AS_CAMERAPICFORMAT_INVALID,
        AS_CAMERAPVV_NULL,
        AS_VIDEOV_NULL,
        AS_AUDIOV_NULL,
        AS_HWV,
        AS_GET_HWPIC,
        AS_GET_FINGERPIC,
        AS_GET_GZPIC,
        AS_GET_PVV,
        AS_GET_AUDIOV,
        AS_GET_VIDEOV,
        AS_HWV_NULL,
        AS_BZV_NULL,
        AS_BZPICS_INVALID,
        AS_BZPIC_NULL,
        AS_BZCOORDS_INVALID,
        AS_GETBZPIC,
        AS_NO_HWV,
        AS_ENV_NULL,
        AS_SV_TYPE,
        AS_SV_NULL,
        AS_DATA_NULL,
        AS_INDATA_NULL,
        AS_USER_CLOSE,
        AS_SHOW_DLG_ERRR,
        AS_GET_ENV,
        AS_INPUT_PATH_INVALID,
        AS_BASE64DECODE_ERROR,
        AS_READ_FILE_ERROR,
        AS_PLAINDATA_NULL,
        AS_PLAINDATALEN_ZERO,
        AS_SIGNERNAME_NULL,
        AS_SIGNERIDTYPE_NULL,
        AS_SIGNERIDNO_NULL,
        AS_EVMIME_NOTSUPPORT,
        AS_NO_EVIDENCEDATA,
        AS_OP_TIMEOUT,
        AS_GET_SCREENPOS,
        AS_CHANNEL_SIZE,
        AS_CHANNEL_CONTENT,
        AS_SIGNCTRL_FALIED,
        AS_UTF8TOANSI,
        AS_ENCODE_TYPE,
        AS_HASH_TYPE,
        AS_FILENAME_NULL,
        AS_BUFFER_NULL,
        AS_BUFFERLEN_ZERO,
        AS_PATH_NULL,
        AS_PATH_NOTEXIST,
        AS_FILE_WRITE,
        AS_PATH_NOWRITE,
        AS_OPENCAMERA_ERROR,
        AS_TAKEPHOTO_ERROR,
        AS_GET_PVVPATH,
        AS_GET_AUDIOVPATH,
        AS_GET_VIDEOVPATH,
        AS_OPEN_MIC,
        AS_NO_DEC,
        AS_NO_SERSIAL_NULL,
        AS_NO_SERSIAL_CONTENT,
        AS_NO_CHANNEL_NULL,
        AS_NO_CHANNEL_CONTENT,
        AS_KEYWORD_NULL,
        AS_KEYWORD_CONTENT,
        AS_NO_PDFDATA_TYPE,
        AS_PDFDATA_NULL,
        AS_PTV_NULL,
        AS_NO_SERVERNAME,
        AS_DWSIGN_IMAGE_NULL,
        AS_DLG_INVALID,
        AS_LOAD_DLG_ERROR,
        AS_KEYWORD_SIZE_ERR,
        AS_CAMERAPIC_PATH_ERR,
        AS_AUDIOPATH_ERR,
        AS_VIDEOPATH_ERR,
        AS_CFGVALUE_NULL,
        AS_CFG_NOT_SUPPORT,
        AS_GET_SYSINFO,
        AS_CAC_HASH,
        AS_RELEASE_WND,
        AS_CONNECT_DEV,
        AS_DISCONNECT_DEV,
        AS_GET_HWSTATUS,
        AS_GET_FPSTATUS,
        AS_SET_HWND,
        AS_EMPTY_JSON,
        AS_PARSE_JSON,
        AS_GET_SIGNVALUE,
        AS_APPLY_CERT,
        AS_PARSEBIOFEATURE,
        AS_ENVDATA_NULL,
        AS_PLAIN_NULL,
        AS_ENVDATA_PARSE,
        AS_VERIFY_SIGNFAILED,
        AS_GET_CERTDATA,
        AS_EVENTCERT_NULL,
        AS_TSVALUE_NULL,
        AS_ALGORITHM_INVALID,
        AS_FINGERIMAGE_NULL,
        AS_HWIMAGE_NULL,
        AS_BIOFEATUREHASH_NULL,
        AS_GET_CERT_EXVALUE,
        AS_COMPARE_BIOHASH,
        AS_GET_SIGNER,
        AS_CERT_TYPE,
        AS_IS_JSONOBJ,
        AS_FILE_TOOBIG,
        AS_NO_TS_SIGNVALUE,
        AS_NO_TS_PLAIN,
        AS_FORMAT_TSTIME,
        AS_COMPARE_TSSIGN,
        AS_COMPARE_TSCERT,
        AS_NO_TS_PLAINDATA,
        AS_GET_CERT_HASH,
        AS_COMPARE_TEHAHSH,
        AS_FINGERIMAGE_PHOTO_IS_NULL,
        AS_CONTENT_ROW,
        AS_GET_SIGN_CAMERA_IMG,
        AS_DEV_ALREADY_CONNECT,
        AS_IMAGE_ZOON,
        AS_IMAGE_CHANGED,
        AS_GET_SIGNG_ATTACHMENT,
        AS_CERT_ID_NULL,
        AS_EV_NOT_USED,
        AS_WG_HWTRACE,
        AS_WG_EV_TYPE,
        AS_PICSIZE,
        AS_INDEX,
    }

    public class ASAppCom
    {
        private bool connected;
        private int lastError;
        private string plainData;
        private string signerName;
        private string signerIdType;
        private string signerIdNo;
        private string signImage;

        private int Result(ASErrorCode code)
        {
            lastError = (int)code;
            return lastError;
        }

        public int AS_ConnectDev()
        {
            if (connected)
                return Result(ASErrorCode.AS_DEV_ALREADY_CONNECT);
            connected = true;
            return Result(ASErrorCode.AS_SUCCESS);
        }

        public int AS_DisConnectDev()
        {
            connected = false;
            return Result(ASErrorCode.AS_SUCCESS);
        }

        public int AS_InitSign(int type)
        {
            if (type != 0 && type != 1)
                return Result(ASErrorCode.AS_TYPE_ERROR);
            plainData = signerName = signerIdType = signerIdNo = signImage = null;
            return Result(ASErrorCode.AS_SUCCESS);
        }

        public string AS_Base64Encode(string text, string encoding)
        {
            if (string.IsNullOrEmpty(text))
            {
                Result(ASErrorCode.AS_PLAINDATA_NULL);
                return "";
            }
            Encoding enc;
            try
            {
                enc = Encoding.GetEncoding(encoding);
            }
            catch (ArgumentException)
            {
                Result(ASErrorCode.AS_ENCODE_TYPE);
                return "";
            }
            Result(ASErrorCode.AS_SUCCESS);
            return Convert.ToBase64String(enc.GetBytes(text));
        }

        public int AS_SetSignPlain(string base64Plain)
        {
            if (string.IsNullOrEmpty(base64Plain))
                return Result(ASErrorCode.AS_PLAINDATA_NULL);
            try
            {
                Convert.FromBase64String(base64Plain);
            }
            catch (FormatException)
            {
                return Result(ASErrorCode.AS_BASE64DECODE_ERROR);
            }
            plainData = base64Plain;
            return Result(ASErrorCode.AS_SUCCESS);
        }

        public int AS_SetSignerInfo(string name, string idType, string idNo)
        {
            if (string.IsNullOrEmpty(name))
                return Result(ASErrorCode.AS_SIGNERNAME_NULL);
            if (string.IsNullOrEmpty(idType))
                return Result(ASErrorCode.AS_SIGNERIDTYPE_NULL);
            if (string.IsNullOrEmpty(idNo))
                return Result(ASErrorCode.AS_SIGNERIDNO_NULL);
            signerName = name;
            signerIdType = idType;
            signerIdNo = idNo;
            return Result(ASErrorCode.AS_SUCCESS);
        }

        /// <summary>
        /// 采集签名：需先设置原文和签名人；把签名人姓名画成 PNG 作为手写图像。
        /// </summary>
        public int AS_AddSignEvidenceData()
        {
            if (plainData == null)
                return Result(ASErrorCode.AS_PLAINDATA_NULL);
            if (signerName == null)
                return Result(ASErrorCode.AS_SIGNERNAME_NULL);
            using (Bitmap bmp = new Bitmap(320, 120))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 36))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                g.DrawString(signerName, font, Brushes.Black, 10, 25);
                bmp.Save(ms, ImageFormat.Png);
                signImage = Convert.ToBase64String(ms.ToArray());
            }
            return Result(ASErrorCode.AS_SUCCESS);
        }

        /// <summary>
        /// 0：手写图像（base64）；2：指纹图像，本替身没有指纹仪，总是空。
        /// </summary>
        public string AS_GetSignEvidenceData(int index)
        {
            if (index == 0)
            {
                Result(signImage == null ? ASErrorCode.AS_HWIMAGE_NULL : ASErrorCode.AS_SUCCESS);
                return signImage ?? "";
            }
            Result(index == 2 ? ASErrorCode.AS_FINGERIMAGE_NULL : ASErrorCode.AS_INDEX);
            return "";
        }

        /// <summary>
        /// 上一次调用的结果码：失败时是它的错误码，成功时为 0。
        /// </summary>
        public int AS_GetLastError()
        {
            return lastError;
        }

        /// <summary>
        /// 最后一块屏幕的位置，JSON：top、left、right、bottom。
        /// </summary>
        public string AS_GetExtendScreenPos()
        {
            if (!connected)
            {
                Result(ASErrorCode.AS_GET_SCREENPOS);
                return "";
            }
            Screen[] screens = Screen.AllScreens;
            Rectangle r = screens[screens.Length - 1].Bounds;
            Result(ASErrorCode.AS_SUCCESS);
            return "{\"top\":" + r.Top + ",\"left\":" + r.Left + ",\"right\":" + r.Right + ",\"bottom\":" + r.Bottom + "}";
        }

        public int AS_CloseDlg()
        {
            return Result(ASErrorCode.AS_SUCCESS);
        }
    }
}
