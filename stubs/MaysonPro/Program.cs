// 替身：HMDevice 启动并连接的临床决策支持主程序（宿主程序，无法获得）。
// 只在 127.0.0.1:8889 上监听，把收到的每条消息原样打印出来，直到被结束；端口已被占用时直接退出。
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MaysonPro
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8889);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.WriteLine("MaysonPro: 端口8889已被占用, 退出: " + e.Message);
                return 1;
            }
            Console.WriteLine("MaysonPro: 正在监听 127.0.0.1:8889");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Receive(client)) { IsBackground = true }.Start();
            }
        }

        private static void Receive(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[65536];
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Console.WriteLine("MaysonPro 收到: " + Encoding.UTF8.GetString(buffer, 0, n));
                }
            }
        }
    }
}
