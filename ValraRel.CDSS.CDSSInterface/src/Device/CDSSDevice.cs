using Newtonsoft.Json.Linq;

namespace ValraRel.CDSS.CDSSInterface.Device
{
    /// <summary>
    /// CDSS端标准对外服务接口
    /// 第三方CDSS设备开发者需实现此接口
    /// </summary>
    public interface CDSSDevice
    {
        /// <summary>
        /// CDSS的初始化接口，用于设备注册时对设备进行初始化
        /// </summary>
        /// <param name="xmlParams"></param>
        void Init(string xmlParams);

        /// <summary>
        /// CDSS的关闭接口，用于对CDSS设备执行关闭操作
        /// </summary>
        void Close();

        /// <summary>
        /// CDSS页面切换接口，由CDSS服务端调用该接口获取智能提示和知识树
        /// </summary>
        /// <param name="pageSource">页面来源，为报表编码值</param>
        /// <param name="recordType">录入节点类型</param>
        /// <param name="recordAction">录入动作</param>
        /// <param name="patientInfo">患者相关信息</param>
        /// <param name="userInfo">用户相关信息</param>
        /// <param name="recordData">报表数据</param>
        void SwitchCDSSPage(string pageSource, string recordType, string recordAction, JObject patientInfo, JObject userInfo, JArray recordData);
    }
}
