// 替身：读取 key 持有人签名图片的 COM 组件 GETKEYPICLib.GetPic（设备，无法获得）。
using UsbKeyStandIn;

namespace GETKEYPICLib
{
    public class GetPic : IGetPic
    {
        /// <summary>
        /// 证书 ID 对应的持有人图片（base64）；没有时为空字符串。
        /// </summary>
        string IGetPic.GetPic(string bstrConName)
        {
            return UsbKeyFolder.PictureBase64(bstrConName);
        }
    }
}
