/*
 * A console driver for the three device families. Main requires exactly four arguments and opens
 * one device through that family's manager. It then reads standard input line by line until end of
 * input. Each line is split into words; the first word picks the command, and Ca, Cdss or Hs turns
 * the rest into one device call whose result is printed as JSON. CA calls share the operator set
 * by the latest user command through static fields, which stay null until then. Exit code 2 means
 * wrong usage, 1 means the device could not be opened, and 0 means input ended.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ValraRel.CA.CAInterface.Device;
using ValraRel.CDSS.CDSSInterface.Device;
using ValraRel.HS.HSInterface.Device;

namespace Example
{
    /// <summary>
    /// 扮演护理客户端：Example.exe &lt;ca|cdss|hs&gt; &lt;assemblyName&gt; &lt;fullClassName&gt; &lt;initSettings&gt;，
    /// 从对应的工厂取得设备，然后逐行读取标准输入中的命令，调用设备并打印结果，直到输入结束。
    /// </summary>
    public static class Program
    {
        private static string empName, empIdNo, userId;

        /// <summary>
        /// WinForms dialogs and COM components expect the main thread to be a single-threaded
        /// apartment.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // UTF-8 without a byte-order mark in both directions keeps Chinese text intact and
            // writes no BOM before the first output.
            Console.OutputEncoding = new UTF8Encoding(false);
            Console.InputEncoding = new UTF8Encoding(false);
            // Sets up log4net's basic console output so log lines appear among the results.
            log4net.Config.BasicConfigurator.Configure();
            if (args.Length != 4)
            {
                Console.Error.WriteLine("用法: Example.exe <ca|cdss|hs> <assemblyName> <fullClassName> <initSettings>");
                return 2;
            }
            Func<string[], object> run;
            try
            {
                // Any failure here, such as an unknown family or a manager that throws, ends the
                // program with code 1.
                run = Open(args[0], args[1], args[2], args[3]);
            }
            catch (Exception e)
            {
                PrintError(e);
                return 1;
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // RemoveEmptyEntries collapses runs of spaces and skips blank lines. There is no
                // quoting, so no argument can contain a space; for example "sign a b" signs two
                // texts, "a" and "b".
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                try
                {
                    // Each result prints as the command, an arrow and JSON, so "close" prints
                    // close => "closed" and a null result prints null.
                    Console.WriteLine(words[0] + " => " + JsonConvert.SerializeObject(run(words)));
                }
                catch (Exception e)
                {
                    // Errors are caught per line, so a bad command, including a missing argument
                    // that indexes past the words, does not end the session.
                    PrintError(e);
                }
            }
            return 0;
        }

        private static void PrintError(Exception e)
        {
            // Only one level of InnerException is shown after the arrow.
            Console.WriteLine("错误: " + e.GetType().Name + ": " + e.Message + (e.InnerException == null ? "" : " <- " + e.InnerException.Message));
        }

        private static Func<string[], object> Open(string family, string assemblyName, string fullClassName, string initSettings)
        {
            // The family name is matched case-sensitively, so "CA" falls through to the
            // ArgumentException.
            switch (family)
            {
                case "ca":
                    // The device is created once, and the returned closure sends every later
                    // command line to this same instance.
                    CADevice ca = CADeviceManager.GetDevice(assemblyName, fullClassName, initSettings);
                    return w => Ca(ca, w);
                case "cdss":
                    CDSSDevice cdss = CDSSDeviceManager.GetDevice(assemblyName, fullClassName, initSettings);
                    return w => Cdss(cdss, w);
                case "hs":
                    HSDevice hs = HSDeviceManager.GetDevice(assemblyName, fullClassName, initSettings);
                    return w => Hs(hs, w);
            }
            throw new ArgumentException("未知的设备类别: " + family);
        }

        private static object Ca(CADevice device, string[] w)
        {
            // texts holds every word after the command. The pk, owner and description arrays each
            // hold one fixed value.
            string[] texts = w.Skip(1).ToArray();
            string[] pks = { "pk1" }, owners = { "owner1" }, descs = { "desc1" };
            switch (w[0])
            {
                case "user":
                    // The name and ID number are required, so fewer than three words throws and
                    // Main prints the error. userId is optional and becomes null when omitted.
                    empName = w[1];
                    empIdNo = w[2];
                    userId = w.Length > 3 ? w[3] : null;
                    return new { empName, empIdNo, userId };
                case "login":
                    return device.StartLogin();
                case "sign":
                    // One text uses the single-value overload; zero or several texts use the array
                    // overload. The object cast gives both branches of the conditional a common
                    // type.
                    return texts.Length == 1 ? (object)device.Signature(texts[0], pks[0], owners[0], descs[0], empName, empIdNo, userId)
                        : device.Signature(texts, pks, owners, descs, empName, empIdNo, userId);
                case "signbytes":
                    // Only w[1] is signed, as UTF-8 bytes; any further words are ignored.
                    return device.Signature(Encoding.UTF8.GetBytes(w[1]), pks[0], owners[0], descs[0], empName, empIdNo, userId);
                case "timestamp":
                    return texts.Length == 1 ? (object)device.Timestamp(texts[0], empName, empIdNo, userId)
                        : device.Timestamp(texts, empName, empIdNo, userId);
                case "signts":
                    return texts.Length == 1 ? (object)device.SignatureAndTimestamp(texts[0], pks[0], owners[0], descs[0], empName, empIdNo, userId)
                        : device.SignatureAndTimestamp(texts, pks, owners, descs, empName, empIdNo, userId);
                case "verify":
                    return device.VerifySignature(w[1], w[2], empName, empIdNo, userId);
                case "verifybytes":
                    return device.VerifySignature(Encoding.UTF8.GetBytes(w[1]), Encoding.UTF8.GetBytes(w[2]), empName, empIdNo, userId);
                case "verifyts":
                    return device.VerifyTimestamp(w[1], w[2], empName, empIdNo, userId);
                case "cert":
                    X509Certificate2 cert = device.GetSignCert(empName, empIdNo, userId);
                    // Only four certificate fields are printed, and the result is null when the
                    // device returns no certificate.
                    return cert == null ? null : new { cert.Subject, cert.SerialNumber, cert.NotBefore, cert.NotAfter };
                case "pic":
                    return device.GetUserPic(empName, empIdNo, userId);
                case "close":
                    device.Close();
                    return "closed";
            }
            throw new ArgumentException("未知的命令: " + w[0]);
        }

        private static object Cdss(CDSSDevice device, string[] w)
        {
            switch (w[0])
            {
                case "page":
                    // Words 4 to 6 are file paths whose contents must parse as two JSON objects
                    // and a JSON array; a read or parse error is printed by Main.
                    device.SwitchCDSSPage(w[1], w[2], w[3], JObject.Parse(File.ReadAllText(w[4])), JObject.Parse(File.ReadAllText(w[5])), JArray.Parse(File.ReadAllText(w[6])));
                    return "sent";
                case "close":
                    device.Close();
                    return "closed";
            }
            throw new ArgumentException("未知的命令: " + w[0]);
        }

        private static object Hs(HSDevice device, string[] w)
        {
            switch (w[0])
            {
                case "sign":
                    // The text and three further words are required; every other argument is a
                    // fixed value.
                    return device.HandSign(w[1], "pk1", "owner1", "desc1", w[2], w[3], w[4], "", 0, "creator", "creatorIdNo", "creatorId");
                case "screen":
                    return device.GetHandSignScreenPos();
                case "preview":
                    return device.IsSupportHandSignPreview();
                case "finish":
                    device.Finish();
                    return "finished";
                case "close":
                    device.Close();
                    return "closed";
            }
            throw new ArgumentException("未知的命令: " + w[0]);
        }
    }
}
