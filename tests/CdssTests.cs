using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ValraRel.CDSS.CDSSHMImpl;
using ValraRel.CDSS.CDSSInterface.Device;
using ValraRel.CDSS.CDSSInterface.Ex;
using Xunit;

namespace Security.Tests
{
    public class CdssTests
    {
        /// <summary>
        /// The gender value is the only part that varies; the tests expect 2 to be sent as 0 and 9
        /// as 2.
        /// </summary>
        private static JObject Patient(object gender)
        {
            return new JObject { ["iih_patient_id"] = "IIH1", ["paId"] = "PA1", ["enPk"] = "EN1", ["legal_name"] = "王五", ["org_id"] = "D01", ["gender"] = JToken.FromObject(gender), ["age_txt"] = "45岁" };
        }

        private static readonly JObject User = JObject.Parse("{\"empNo\":\"N001\",\"nm\":\"赵护士\",\"org\":{\"orgCode\":\"W01\",\"orgName\":\"一病区\"}}");

        /// <summary>
        /// One record, R1, with four items: T and P in group SMTZ, intake YS in RL and output NL in
        /// CL. P has a blank keyName, so the record text falls back to its key.
        /// </summary>
        private static readonly JArray Records = JArray.Parse("[{\"recordId\":\"R1\",\"recordTemplateName\":\"护理记录\",\"details\":["
            + "{\"key\":\"T\",\"keyName\":\"体温\",\"value\":\"37.2\",\"groupCode\":\"SMTZ\"},{\"key\":\"P\",\"keyName\":\" \",\"value\":\"80\",\"groupCode\":\"SMTZ\"},"
            + "{\"key\":\"YS\",\"keyName\":\"饮水\",\"value\":\"200\",\"groupCode\":\"RL\"},{\"key\":\"NL\",\"keyName\":\"尿量\",\"value\":\"300\",\"groupCode\":\"CL\"}]}]");

        /// <summary>
        /// Reads at most 64 KiB in a single Receive with a 5 s timeout, so one message must arrive
        /// in one read. It checks the "name," prefix and parses the JSON after it.
        /// </summary>
        private static JObject Received(Socket socket, string name)
        {
            byte[] buffer = new byte[65536];
            socket.ReceiveTimeout = 5000;
            string text = Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer));
            Assert.StartsWith(name + ",", text);
            return JObject.Parse(text.Substring(name.Length + 1));
        }

        /// <summary>
        /// A successful connect means some program listens on 8889; the client is closed right
        /// away.
        /// </summary>
        private static bool ProgramListens()
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 8889))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        [Fact]
        public void HmSendsPatientAndRecordsAndCloseEndsTheConnection()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8889);
            listener.Start();
            try
            {
                // activeDepts contains D01, the patient's org_id, so this patient's pages are
                // sent.
                CDSSDevice device = CDSSDeviceManager.GetDevice("ValraRel.CDSS.CDSSHMImpl", "ValraRel.CDSS.CDSSHMImpl.HMDevice", "{\"activeDepts\":[\"D01\"],\"hospitalGuid\":\"H1\"}");
                device.SwitchCDSSPage("1", "0", "1", Patient(1), User, Records);
                // Pending right after the call shows the device connected during SwitchCDSSPage
                // itself.
                Assert.True(listener.Pending());
                using (Socket socket = listener.AcceptSocket())
                {
                    JObject init = Received(socket, "HMInitMaysonData");
                    // userGuid comes from the patient's iih_patient_id, hospitalGuid from the
                    // settings, and department from the nurse's orgName.
                    Assert.Equal("IIH1", (string)init["userGuid"]);
                    Assert.Equal("H1", (string)init["hospitalGuid"]);
                    Assert.Equal("一病区", (string)init["department"]);

                    device.SwitchCDSSPage("2", "0", "1", Patient(1), User, Records);
                    JObject record = (JObject)Received(socket, "HMNaToMaysonDataAi")["nursingRecordList"][0];
                    Assert.Equal("2002", (string)record["recordType"]);
                    // Items become "keyName: value" joined by blank lines, with the key used where
                    // keyName is blank, e.g. "P: 80".
                    Assert.Equal("体温: 37.2\n\nP: 80\n\n饮水: 200\n\n尿量: 300\n\n", (string)record["recordMessage"]);

                    device.Close();
                    // Receive returning 0 means the device closed its end of the connection.
                    Assert.Equal(0, socket.Receive(new byte[1]));
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void HmCloseEndsTheProgramItStarted()
        {
            HMDevice device = new HMDevice();
            device.Init(new JObject { ["MaysonProPath"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MaysonPro.exe") }.ToString());
            device.SwitchCDSSPage("1", "0", "1", Patient(1), User, Records);
            Assert.True(ProgramListens());
            device.Close();
            // Waits up to 5 s for the program to stop listening after Close.
            for (int i = 0; i < 50 && ProgramListens(); i++)
                Thread.Sleep(100);
            Assert.False(ProgramListens());
        }

        [Fact]
        public void HmFiltersDepartmentsAndMapsDeletesAndGender()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8889);
            listener.Start();
            try
            {
                HMDevice filtered = new HMDevice();
                // The patient's department D01 is not in activeDepts, so nothing may connect.
                filtered.Init("{\"activeDepts\":[\"D99\"]}");
                filtered.SwitchCDSSPage("1", "0", "1", Patient(1), User, Records);
                Assert.False(listener.Pending());

                HMDevice device = new HMDevice();
                // Settings with no activeDepts let every department through.
                device.Init("{}");
                // Page 4 with action 3 sends only deleteNodes for R1, with no nursingRecordList,
                // and gender 2 becomes 0.
                device.SwitchCDSSPage("4", "0", "3", Patient(2), User, Records);
                Assert.True(listener.Pending());
                using (Socket socket = listener.AcceptSocket())
                {
                    JObject deleted = Received(socket, "HMNaToMaysonDataAi");
                    Assert.Null(deleted["nursingRecordList"]);
                    Assert.Equal("[{\"recordType\":\"1\",\"nodeId\":\"R1\",\"nodeType\":\"2004\"}]", deleted["deleteNodes"].ToString(Newtonsoft.Json.Formatting.None));
                    Assert.Equal(0, (int)deleted["patientInfo"]["gender"]);

                    device.SwitchCDSSPage("3", "0", "1", Patient(9), User, Records);
                    JObject sent = Received(socket, "HMNaToMaysonDataAi");
                    Assert.Equal(2, (int)sent["patientInfo"]["gender"]);
                    Assert.Equal("2002", (string)sent["nursingRecordList"][0]["recordType"]);
                }
                device.Close();
            }
            finally
            {
                listener.Stop();
            }
        }

        private static JObject[] SentToLibrary(CDSSDevice device, string page, string action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                device.SwitchCDSSPage(page, "0", action, Patient(1), User, Records);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(new[] { "CDSS_CSharp." }, StringSplitOptions.RemoveEmptyEntries)
                .Select(call => call.StartsWith("SendData") ? JObject.Parse(call.Substring(call.IndexOf(':') + 1)) : new JObject { ["call"] = call.Trim() }).ToArray();
        }

        private static CDSSDevice Jh()
        {
            string settings = new JObject { ["dllPath"] = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CDSS_CSharp.dll") }.ToString();
            return CDSSDeviceManager.GetDevice("ValraRel.CDSS.CDSSJHImpl", "ValraRel.CDSS.CDSSJHImpl.JHDevice", settings);
        }

        [Fact]
        public void JhHandsPagesToTheLibrary()
        {
            CDSSDevice device = Jh();
            JObject patient = SentToLibrary(device, "1", "1").Single();
            Assert.Equal("80-1", (string)patient["pageSource"]);
            // age_value takes the number from "45岁", and user_dept_code comes from the nurse's
            // orgCode.
            Assert.Equal("45", (string)patient["binganshouye"]["age_value"]);
            Assert.Equal("W01", (string)patient["yonghuxinxi"]["user_dept_code"]);

            JObject records = SentToLibrary(device, "2", "3").Single();
            Assert.Equal("80-2", (string)records["pageSource"]);
            // Action 3 sends all four items, each marked delete_flag "1" (checked on the first).
            Assert.Equal(4, records["huliwenshumingxi"].Count());
            Assert.Equal("1", (string)records["huliwenshumingxi"][0]["delete_flag"]);

            // Page 99 sends no data; it calls closeExtendEXE with an empty string.
            Assert.Equal("closeExtendEXE(\"\")", (string)SentToLibrary(device, "99", "0").Single()["call"]);
        }

        [Fact]
        public void JhSplitsVitalSignsFromIntakeAndOutput()
        {
            // Page 4 produces two SendData calls. 80-3 holds only the vital signs T and P. 80-4
            // holds intake and output, with in_names null for the output item and out_names set
            // instead.
            JObject[] sent = SentToLibrary(Jh(), "4", "1");
            Assert.Equal(2, sent.Length);
            Assert.Equal("80-3", (string)sent[0]["pageSource"]);
            Assert.Equal(new[] { "T", "P" }, sent[0]["hulitizhengyangli"].Select(i => (string)i["vital_type_code"]));
            Assert.Equal("80-4", (string)sent[1]["pageSource"]);
            Assert.Equal(new[] { "饮水", null }, sent[1]["hulichuruliangjilu"].Select(i => (string)i["in_names"]));
            Assert.Equal("尿量", (string)sent[1]["hulichuruliangjilu"][1]["out_names"]);
        }

        [Fact]
        public void JhRefusesAMissingLibrary()
        {
            CDSSDevice device = new ValraRel.CDSS.CDSSJHImpl.JHDevice();
            device.Init("{\"dllPath\":\"/nowhere/CDSS_CSharp.dll\"}");
            // Init accepts the missing path; the error appears only when a page is sent, and its
            // message starts with the path.
            CDSSBizException e = Assert.Throws<CDSSBizException>(() => device.SwitchCDSSPage("1", "0", "1", Patient(1), User, Records));
            Assert.StartsWith("/nowhere/CDSS_CSharp.dll不存在", e.Message);
        }

        [Fact]
        public void ManagerGivesNullForNoAssemblyAndWrapsFailuresWithoutCaching()
        {
            // Same rules as the CA manager: an empty assembly gives null, and a type that is not a
            // device is wrapped in CDSSBizException on every attempt, not cached.
            Assert.Null(CDSSDeviceManager.GetDevice("", "ValraRel.CDSS.CDSSHMImpl.HMDevice", "{}"));
            for (int i = 0; i < 2; i++)
                Assert.Throws<CDSSBizException>(() => CDSSDeviceManager.GetDevice("ValraRel.CDSS.CDSSInterface", "ValraRel.CDSS.CDSSInterface.Ex.CDSSBizException", "{}"));
        }
    }
}
