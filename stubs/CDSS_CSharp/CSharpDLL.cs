// 替身：JHDevice 通过反射加载的 CDSS 库 CDSS_CSharp.dll（外部代码，无法获得）。
// 只有 JHDevice 调用的成员，把收到的内容打印出来。
using System;

namespace CDSS_CSharp
{
    public class CSharpDLL
    {
        public CSharpDLL()
        {
        }

        public void SendData(int handle, string json)
        {
            Console.WriteLine("CDSS_CSharp.SendData(" + handle + "): " + json);
        }

        public void closeExtendEXE(string arg)
        {
            Console.WriteLine("CDSS_CSharp.closeExtendEXE(\"" + arg + "\")");
        }
    }
}
