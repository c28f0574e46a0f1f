/*
 * Loads a device implementation by reflection, calls its Init once with the XML parameters, and
 * caches it for the whole process keyed only by class name, so later calls get that first instance
 * whatever assembly name or xmlParam they pass.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using ValraRel.CDSS.CDSSInterface.Ex;

namespace ValraRel.CDSS.CDSSInterface.Device
{
    public class CDSSDeviceManager
    {
        private static ConcurrentDictionary<string, CDSSDevice> devices = new ConcurrentDictionary<string, CDSSDevice>();

        private static object _lock = new object();

        /// <summary>
        /// 根据程序集名称和类名创建接口实例
        /// </summary>
        /// <param name="assemblyName">程序集名称</param>
        /// <param name="fullClassName">类命名空间(包含类名)</param>
        /// <param name="xmlParam">设备初始化传入的XML配置参数</param>
        /// <returns>该接口的类实例</returns>
        public static CDSSDevice GetDevice(string assemblyName, string fullClassName, string xmlParam)
        {
            if (string.IsNullOrEmpty(assemblyName)) {
                return null;
            }

            // Double-checked locking: the unlocked check skips the lock once cached, and the inner
            // check keeps two racing threads from both loading and initializing.
            if (!devices.ContainsKey(fullClassName)) {
                lock (_lock) {
                    if (!devices.ContainsKey(fullClassName))
                    {
                        //加载设备实例
                        try
                        {
                            Assembly asm = Assembly.Load(assemblyName);

                            // A missing or non-CDSSDevice class yields null here, so Init throws
                            // and is wrapped below.
                            CDSSDevice intf = asm.CreateInstance(fullClassName) as CDSSDevice;
                            intf.Init(xmlParam);

                            // Cached only after Init succeeds, so a failed load leaves nothing
                            // stored and the next call retries.
                            devices[fullClassName] = intf;
                        }
                        catch (Exception e)
                        {
                            throw new CDSSBizException("获取临床决策支持设备实现类发生异常", e);
                        }
                    }
                }
            }
            return devices[fullClassName];
        }
    }
}
