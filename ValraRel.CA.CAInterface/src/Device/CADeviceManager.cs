/*
 * Loads a CA device class by reflection, runs Init once, and caches the device by class name in a
 * static map shared by all callers; later calls with that class name return the cached device and
 * ignore their xmlParam.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using ValraRel.CA.CAInterface.Ex;

namespace ValraRel.CA.CAInterface.Device
{
    public class CADeviceManager
    {
        private static ConcurrentDictionary<string, CADevice> devices = new ConcurrentDictionary<string, CADevice>();
        private static object _lock = new object();
        public static CADevice GetDevice(string assemblyName,string fullClassName, string xmlParam)
        {
            if (string.IsNullOrEmpty(assemblyName))
                return null;
            // Both names map to one assembly and class, so they share one cached device.
            if ("ValraRel.CABJCAImpl.BJCADevice"==fullClassName || "ValraRel.CABJCANoXSSImpl.BJCANoXSSDevice"==fullClassName)
            {
                assemblyName = "ValraRel.CA.CABJCAImpl";
                fullClassName = "ValraRel.CA.CABJCAImpl.BJCADevice";
            }
            if (!devices.ContainsKey(fullClassName))
            {
                lock (_lock)
                {
                    // Rechecked under the lock so two threads that both missed the first check
                    // don't each create and Init a device.
                    if (!devices.ContainsKey(fullClassName))
                    {
                        try
                        {
                            Assembly ass = Assembly.Load(assemblyName);
                            CADevice device = ass.CreateInstance(fullClassName) as CADevice;
                            device.Init(xmlParam);
                            // Cached only after Init succeeds; any failure is wrapped in
                            // CABizException, nothing is cached, and the next call tries again.
                            devices[fullClassName] = device;
                        }
                        catch (Exception ex)
                        {
                            throw new CABizException("获取CA设备实现类发生异常",ex);
                        }
                    }
                }
            }
            return devices[fullClassName];
        }
    }
}
