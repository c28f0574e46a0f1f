using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Net;
using ValraRel.CDSS.CDSSInterface.Device;
using ValraRel.CDSS.CDSSInterface.Ex;

namespace ValraRel.CDSS.CDSSHMImpl
{
    public class HMDevice: DefaultCDSSDevice
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HMDevice));

        /// <summary>
        /// The parameter is parsed as JSON, whatever its name says. If parsing fails, the error is
        /// only logged and config keeps its earlier value, which is an empty object until a parse
        /// succeeds.
        /// </summary>
        public override void Init(string xmlParams)
        {
            try
            {
                config = JObject.Parse(xmlParams);
            }
            catch (Exception ex)
            {
                log.Error("初始化慧每CDSS设备发生异常", ex);
            }
        }

        /// <summary>
        /// Errors while closing are logged and not rethrown. Nulling the field makes the next
        /// GetConnection build a fresh socket.
        /// </summary>
        public override void Close()
        {
            try
            {
                if (connectedSocket != null)
                {
                    connectedSocket.Close();
                    this.connectedSocket = null;
                }
                // maysonProc is only set by StartMayson, so a MaysonPro process that was already
                // running before this device launched one is left alone.
                if (maysonProc != null && !maysonProc.HasExited)
                {
                    maysonProc.Kill();
                }
            }
            catch (Exception ex)
            {
                log.Error("释放连接时发生异常", ex);
            }
        }

        /// <summary>
        /// Double-checked locking: the unlocked test skips the lock when a live socket exists, and
        /// the second test inside the lock stops two threads from both reconnecting.
        /// </summary>
        private Socket GetConnection()
        {
            if (connectedSocket == null || !connectedSocket.Connected)
            {
                lock (connectionLock)
                {
                    if (connectedSocket == null || !connectedSocket.Connected)
                    {
                        // A socket that lost its connection is closed before a new one replaces it.
                        if (connectedSocket != null)
                        {
                            connectedSocket.Close();
                        }
                        // The executable is checked and launched once, before the attempts, not on
                        // each retry.
                        this.CheckMaysonStatus();
                        Exception lastEx = null;
                        // Up to 20 attempts with a 0.5 second pause after each failure, so about
                        // 10 seconds of waiting before giving up.
                        for (int i = 0; i < 20; i++)
                        {
                            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            try
                            {
                                log.Info("准备连接慧每CDSS程序，127.0.0.1：8889");
                                IPEndPoint p = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 8889);
                                s.Connect(p);
                                log.Info("连接慧每CDSS程序成功");
                                connectedSocket = s;
                                lastEx = null;
                                break;
                            }
                            catch (Exception e)
                            {
                                s.Close();
                                lastEx = e;
                                log.Error("连接慧每CDSS出错", e);
                                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                            }
                        }
                        // lastEx is null only after a successful connect, so after 20 failures the
                        // last connect error reaches the caller.
                        if (lastEx != null)
                        {
                            throw lastEx;
                        }
                    }
                }
            }
            return connectedSocket;
        }

        /// <summary>
        /// Launches MaysonPro only when no running process with that name is found, or when the
        /// first match's main module is not an .exe.
        /// </summary>
        private void CheckMaysonStatus()
        {
            Process[] pros = Process.GetProcessesByName("MaysonPro");
            if (pros.Length == 0 || Path.GetExtension(pros[0].MainModule.FileName) != ".exe")
            {
                log.Error("慧每CDSS主程序没有启动");
                string mainExeFile = "";
                // A configured MaysonProPath is tried first. The host-directory search below runs
                // only when that path is blank or the file is missing.
                if (config["MaysonProPath"] != null)
                {
                    mainExeFile = (string)config["MaysonProPath"];
                }
                if (string.IsNullOrWhiteSpace(mainExeFile) || !File.Exists(mainExeFile))
                {
                    // The search starts from the directory of the first xap.cli.desktop process.
                    // The candidate subfolders are checked in order and the first existing file
                    // wins, so net35 takes precedence over net40 and the Mayson folders.
                    Process[] hostPros = Process.GetProcessesByName("xap.cli.desktop");
                    if (hostPros.Length != 0)
                    {
                        string scfRootPath = Path.GetDirectoryName(hostPros[0].MainModule.FileName);
                        if (File.Exists(scfRootPath + "\\net35\\MaysonPro.exe"))
                        {
                            mainExeFile = scfRootPath + "\\net35\\MaysonPro.exe";
                        }
                        else if (File.Exists(scfRootPath + "\\net40\\MaysonPro.exe"))
                        {
                            mainExeFile = scfRootPath + "\\net40\\MaysonPro.exe";
                        }
                        else if (File.Exists(scfRootPath + "\\MaysonPro\\MaysonPro.exe"))
                        {
                            mainExeFile = scfRootPath + "\\MaysonPro\\MaysonPro.exe";
                        }
                        else if (File.Exists(scfRootPath + "\\Mayson\\MaysonPro.exe"))
                        {
                            mainExeFile = scfRootPath + "\\Mayson\\MaysonPro.exe";
                        }
                        else if (File.Exists(scfRootPath + "\\mayson\\MaysonPro.exe"))
                        {
                            mainExeFile = scfRootPath + "\\mayson\\MaysonPro.exe";
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(mainExeFile) && File.Exists(mainExeFile))
                {
                    this.StartMayson(mainExeFile);
                }
                else
                {
                    log.Error("没有找到慧每CDSS主程序");
                }
            }
        }

        /// <summary>
        /// Starts the executable with its own folder as working directory, then polls up to 10
        /// times at 0.5 second intervals, about 5 seconds, until a MaysonPro .exe process shows up.
        /// If it never appears, the method returns quietly and the connect retries in GetConnection
        /// do the waiting.
        /// </summary>
        private void StartMayson(string exeFile)
        {
            log.Info("准备启动慧每CDSS程序，" + exeFile);
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.UseShellExecute = true;
            psi.CreateNoWindow = true;
            psi.FileName = exeFile;
            psi.WorkingDirectory = Path.GetDirectoryName(exeFile);
            this.maysonProc = Process.Start(psi);
            for (int i = 0; i < 10; i++)
            {
                Process[] pros = Process.GetProcessesByName("MaysonPro");
                if (pros.Length != 0 && Path.GetExtension(pros[0].MainModule.FileName) == ".exe")
                {
                    break;
                }
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
            }
        }

        /// <summary>
        /// GetConnection may itself throw the last socket error. The check on the field below adds
        /// a CDSSBizException for a socket that is null or not connected.
        /// </summary>
        private void SendData(string data)
        {
            Socket conn = GetConnection();
            if (this.connectedSocket == null || !this.connectedSocket.Connected)
            {
                throw new CDSSBizException("Socket没有连上慧每，请检查慧每程序是否开启");
            }
            if (log.IsDebugEnabled)
            {
                log.Debug("将要给慧每程序发送数据，长度" + (data == null ? 0 : data.Length));
            }
            try
            {
                // The whole message is sent as UTF-8 bytes in one Send call, with no length prefix
                // or terminator added here.
                conn.Send(Encoding.UTF8.GetBytes(data));
                if (log.IsDebugEnabled)
                {
                    log.Debug("给慧每程序发送数据成功");
                }
            }
            catch (Exception ex)
            {
                log.Error("给慧每程序发送数据异常", ex);
                throw new CDSSBizException("给慧每程序发送数据异常", ex);
            }
        }

        /// <summary>
        /// Only page sources "1", "3" and "4" send anything, with "2" treated as "3". Any other
        /// value returns without a message.
        /// </summary>
        public override void SwitchCDSSPage(string pageSource, string recordType, string action, JObject patientInfo, JObject userInfo, JArray recordData)
        {
            // The department filter applies only when activeDepts is a JSON array. If it is absent
            // or of another type, every department passes. A patient whose org_id is not listed is
            // skipped with an info log, not an error.
            if (config.ContainsKey("activeDepts") && config["activeDepts"] is JArray)
            {
                JArray deptArray = (JArray)config["activeDepts"];
                if (!deptArray.Values<string>().Contains((string)patientInfo["org_id"]))
                {
                    log.Info("配置activeDepts: " + deptArray.ToString() + ", 不包含科室: " + patientInfo["org_id"]);
                    return;
                }
            }
            // Remapping "2" to "3" routes it through the record branch below, so it also gets node
            // and record type "2002".
            if (pageSource == "2")
            {
                pageSource = "3";
            }
            // iih_patient_id is preferred. paId is used when that is missing or empty.
            string paId = Convert.ToString(patientInfo["iih_patient_id"]);
            if (string.IsNullOrEmpty(paId))
            {
                paId = Convert.ToString(patientInfo["paId"]);
            }
            if (pageSource == "1")
            {
                JObject data = new JObject();
                data["userGuid"] = paId;
                data["serialNumber"] = Convert.ToString(patientInfo["enPk"]);
                data["doctorGuid"] = userInfo["empNo"];
                data["doctorName"] = userInfo["nm"];
                data["department"] = userInfo["org"]["orgName"];
                data["hospitalGuid"] = config["hospitalGuid"];
                data["hospitalName"] = config["hospitalName"];
                data["autherKey"] = config["autherKey"];
                data["customEnv"] = "1";
                data["flag"] = "m";
                this.SendData("HMInitMaysonData," + data.ToString(Formatting.None));
            }
            else if (pageSource == "3" || pageSource == "4")
            {
                JObject data = new JObject();
                data["userGuid"] = paId;
                data["serialNumber"] = Convert.ToString(patientInfo["enPk"]);
                data["patientName"] = patientInfo["legal_name"];
                data["doctorGuid"] = userInfo["empNo"];
                data["doctorName"] = userInfo["nm"];
                data["caseNo"] = Convert.ToString(patientInfo["paNo"]);
                data["admissionTime"] = patientInfo["activityB"];
                data["inpatientDepartmentId"] = patientInfo["org_id"];
                data["inpatientDepartment"] = patientInfo["org_name"];
                data["inpatientAreaId"] = patientInfo["ward_code"];
                // When curr_ward is missing or null, the user's own organisation name fills the
                // ward.
                data["inpatientArea"] = (string)patientInfo["curr_ward"] == null ? userInfo["org"]["orgName"] : patientInfo["curr_ward"];
                data["currentBedCode"] = patientInfo["bed"];
                data["pageSource"] = 6;
                data["triggerSource"] = 2;
                data["patientInfo"] = new JObject();
                // Gender code 2 maps to 0 and code 1 to 1. Any other number maps to 2, including a
                // missing value, which Convert turns into 0.
                int gender = Convert.ToInt32(patientInfo["gender"]);
                data["patientInfo"]["gender"] = (gender == 2 ? 0 : (gender == 1 ? 1 : 2));
                data["patientInfo"]["birthDate"] = patientInfo["birthTime"];

                // Action "3" sends only deletion nodes built from each record's recordId. Every
                // other action sends full nursing records.
                if (action == "3") // 删除
                {
                    JArray arr = new JArray();
                    data["deleteNodes"] = arr;
                    foreach (JObject eachField in recordData)
                    {
                        JObject delete = new JObject();
                        delete["recordType"] = "1";
                        delete["nodeId"] = eachField["recordId"];
                        delete["nodeType"] = (pageSource == "3" ? "2002" : "2004");
                        arr.Add(delete);
                    }
                }
                else
                {
                    JArray arr = new JArray();
                    data["nursingRecordList"] = arr;
                    foreach (JObject record in recordData)
                    {
                        JObject newRecord = new JObject();
                        newRecord["recordGuid"] = record["recordId"];
                        newRecord["recordType"] = (pageSource == "3" ? "2002" : "2004");
                        newRecord["recordTemplateName"] = record["recordTemplateName"];
                        newRecord["msgType"] = "0";
                        newRecord["recordMessage"] = "";
                        foreach (JObject eachField in record["details"])
                        {
                            // keyName falls back to key when it is missing or blank.
                            string keyName = eachField["keyName"] == null || string.IsNullOrWhiteSpace((string)eachField["keyName"]) ? (string)eachField["key"] : (string)eachField["keyName"];
                            string v = (string)eachField["value"];
                            // Each detail is appended as a line pair. For example, details key "T"
                            // value "36.5" and keyName "Pulse" value "80" give "T: 36.5\n\nPulse:
                            // 80\n\n".
                            newRecord["recordMessage"] += keyName + ": " + v + "\n\n";
                        }
                        newRecord["doctorGuid"] = record["nurserCode"];
                        newRecord["recordTime"] = record["recordTime"];
                        arr.Add(newRecord);
                    }
                }
                this.SendData("HMNaToMaysonDataAi," + data.ToString(Formatting.None));
            }
        }

        /// <summary>
        /// Starts as an empty object so lookups made before Init find nothing instead of failing on
        /// null.
        /// </summary>
        private JObject config = new JObject();
        private object connectionLock = new object();

        /// <summary>
        /// Shared by GetConnection, SendData and Close. Replacing it happens only under
        /// connectionLock.
        /// </summary>
        private Socket connectedSocket = null;
        private Process maysonProc;
    }
}
