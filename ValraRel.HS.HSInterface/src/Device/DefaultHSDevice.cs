/*
 * Abstract base for hand-sign devices that implements HSDevice. Drivers must supply
 * initialisation, shutdown, signing and the screen-region query. Preview support defaults to true
 * and Close defaults to doing nothing, so a subclass overrides those two only when its device
 * differs.
 */
using ValraRel.HS.HSInterface.Ex;
using ValraRel.HS.HSInterface.Utils;

namespace ValraRel.HS.HSInterface.Device
{  
    /// <summary>
    /// 手签设备抽象类
    /// </summary>
    public abstract class DefaultHSDevice : HSDevice
    { 
        /// <summary>
        /// 获取客户端当前手签屏幕区域
        /// </summary>
        public abstract ScreenPosition GetHandSignScreenPos();

        /// <summary>
        /// 进行手签
        /// </summary>
        public abstract HandSignResult HandSign(string data, string dataPk, string dataOwner, string dataDesc, string signerName, string signerIdType, string signerIdNo, string signKeyword, int signKeywordIndex,
            string createrUserName, string createrUserIdNo, string createrUserId);

        /// <summary>
        /// 初始化设备
        /// </summary>
        public abstract void Init(string xmlParams);

        /// <summary>
        /// 关闭驱动
        /// </summary>
        public abstract void Finish();

        /// <summary>
        /// 默认支持手签预览
        /// </summary>
        public virtual bool IsSupportHandSignPreview()
        {
            // A device that cannot show a signing preview must override this and return false.
            return true;
        }

        /// <summary>
        /// 关闭设备连接
        /// </summary>
        public virtual void Close()
        {
        }
    }
}
