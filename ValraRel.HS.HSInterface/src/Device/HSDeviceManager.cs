/*
 * Loads a hand-sign device class by assembly and type name through reflection and calls Init on it
 * with the XML parameters. It then caches the instance in a static dictionary keyed by type name
 * for the rest of the process. A few known type names are first rewritten to another assembly and
 * type. Creation runs under one lock, and calls after caching take no lock.
 */
using System.Collections.Concurrent;
using ValraRel.HS.HSInterface.Ex;
using System;
using System.Reflection;

namespace ValraRel.HS.HSInterface.Device
{   
    /// <summary>
    /// 手签设备接口工厂类
    /// </summary>
    public class HSDeviceManager
    {
        private static ConcurrentDictionary<string, HSDevice> devices = new ConcurrentDictionary<string, HSDevice>(); 
        private static object _lock = new object();

        /// <summary>
        /// 获取手签设备实现对象
        /// </summary>
        public static HSDevice GetDevice(string assemblyName, string fullClassName, string xmlParam)
        {
            // This check runs before remapping, so an empty assembly name returns null even for a
            // known type name.
            if (string.IsNullOrEmpty(assemblyName))
            {
                return null;
            }
            // Rewrites known names, for example "ValraRel.HSXSSImpl.XSSDevice" becomes assembly
            // "ValraRel.HS.HSXSSImpl" and type "ValraRel.HS.HSXSSImpl.XSSDevice"; any other name
            // passes through unchanged.
            switch (fullClassName)
            {
                case "ValraRel.HSXSSImpl.XSSDevice":
                    assemblyName = "ValraRel.HS.HSXSSImpl";
                    fullClassName = "ValraRel.HS.HSXSSImpl.XSSDevice";
                    break;
                case "ValraRel.HSBJAXImpl.BJAXDevice":
                    assemblyName = "ValraRel.HS.HSBJAXImpl";
                    fullClassName = "ValraRel.HS.HSBJAXImpl.BJAXDevice";
                    break;
                case "ValraRel.HSBJAXV1_7Impl.BJAXDevice":
                    assemblyName = "ValraRel.HS.HSBJAXV1_7Impl";
                    fullClassName = "ValraRel.HS.HSBJAXV1_7Impl.BJAXDevice";
                    break;
            }
            if (!devices.ContainsKey(fullClassName))
            {
                lock (_lock)
                {
                    // The second check stops two threads that both passed the first check from
                    // each creating and initialising an instance.
                    if (!devices.ContainsKey(fullClassName))
                    {
                        try
                        {
                            Assembly hsAssembly = Assembly.Load(assemblyName);
                            // An unknown type, or one not implementing HSDevice, gives null here,
                            // so the Init call throws and is wrapped below.
                            HSDevice hsDevice = hsAssembly.CreateInstance(fullClassName) as HSDevice;
                            hsDevice.Init(xmlParam);
                            // The instance is stored only after Init succeeds, so a failed load
                            // caches nothing and a later call retries. Later calls for the same
                            // type reuse this instance and ignore their xmlParam.
                            devices[fullClassName] = hsDevice;
                        } 
                        catch (Exception ex)
                        { 
                          throw new HSBizException("获取手签设备实现类发生异常", ex);
                        }
                    }
                }
            } 
            // This read happens outside the lock; the concurrent dictionary keeps it safe while
            // another thread adds a different class.
            return devices[fullClassName];
        }
    }
}
