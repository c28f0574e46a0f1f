namespace ValraRel.HS.HSInterface.Device
{
    /// <summary>
    /// 设备需实现接口
    /// </summary>
    public interface HSDevice
    {
        /// <summary>
        /// 初始化设备
        /// </summary>
        void Init(string xmlParams);

        /// <summary>
        /// 关闭设备连接
        /// </summary>
        void Close();

        /// <summary>
        /// 关闭驱动
        /// </summary>
        void Finish();

        /// <summary>
        /// 进行手签
        /// </summary>
        HandSignResult HandSign(string data, string dataPk, string dataOwner, string dataDesc, string signerName, string signerIdType, string signerIdNo, string signKeyword, int signKeywordIndex,
            string createrUserName, string createrUserIdNo, string createrUserId);

        /// <summary>
        /// 获取客户端当前手签屏幕区域
        /// </summary>
        ScreenPosition GetHandSignScreenPos();

        /// <summary>
        /// 是否支持手签预览
        /// </summary>
        bool IsSupportHandSignPreview();
    }

    /// <summary>
    /// 手签客户端屏幕位置
    /// </summary>
    public class ScreenPosition
    {
        /// <summary>
        /// Top and Left give the corner of the signing area and Width and Height its size, all on
        /// the client screen.
        /// </summary>
        public int Top {get; set; }
        public int Left { get;set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
