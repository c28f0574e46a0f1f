/*
 * Turns an EMR page event into JSON messages for an external CDSS library, which it loads by
 * reflection, and sends them through the library's SendData method. Init stores a JSON
 * configuration whose optional dllPath picks the library file. SwitchCDSSPage relies on that
 * configuration: it resolves the path, loads the assembly, creates a fresh CSharpDLL instance and
 * maps the pageSource and action codes onto zero, one or two payloads. Each payload shares the
 * same patient and user header and adds a page-specific block built from patientInfo or from the
 * details of every record in recordData. Payloads are sent one by one in list order, each with the
 * current process handle.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using ValraRel.CDSS.CDSSInterface.Device;
using ValraRel.CDSS.CDSSInterface.Ex;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace ValraRel.CDSS.CDSSJHImpl
{
    /// <summary>
    /// Device adapter whose only instance state is the parsed configuration; it builds a new
    /// library instance on every page switch instead of holding one.
    /// </summary>
    public class JHDevice : DefaultCDSSDevice
    {
        /// <summary>
        /// 默认dll文件路径
        /// </summary>
        private const string DEFAULT_PATH = @"D:\jhemr\CDSS_CSharp.dll";
        
        /// <summary>
        /// 参数
        /// </summary>
        private JObject config = new JObject();

        /// <summary>
        /// One logger shared by all instances; it records the resolved path and each JSON payload
        /// before it is sent.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(JHDevice));

        /// <summary>
        /// 初始化嘉禾CDSS
        /// </summary>
        /// <param name="xmlParams"></param>
        public override void Init(String xmlParams)
        {
            // Init only parses; nothing is loaded or validated here, so a wrong dllPath only shows
            // up later in SwitchCDSSPage.
            try
            {
                this.config = JObject.Parse(xmlParams);
            }
            catch (Exception e)
            {
                // A parse failure is logged and swallowed, leaving config as it was (an empty
                // object on first use), so SwitchCDSSPage then falls back to the default path.
                log.Error("初始化嘉禾CDSS设备发生异常", e);
            }
        }

        /// <summary>
        /// 拦截CDSS系统跳转
        /// </summary>
        public override void SwitchCDSSPage(string pageSource, string recordType, string action,
            JObject patientInfo, JObject userInfo, JArray recordData)
        {
            // 获得dll文件路径
            String dllPath = this.config["dllPath"] == null ? "" : (String) this.config["dllPath"];
            // Both a missing key and an empty or whitespace value select DEFAULT_PATH.
            if (String.IsNullOrWhiteSpace(dllPath)) dllPath = DEFAULT_PATH;
            if (!File.Exists(dllPath))
            {
                // Checked before Assembly.LoadFrom so the caller gets a business exception naming
                // the path rather than a load error.
                throw new CDSSBizException(dllPath + "不存在, 请先安装嘉禾CDSS系统");
            }
            // The steps below load the assembly, look up CSharpDLL with its parameterless
            // constructor, SendData and closeExtendEXE, and create a new instance every time this
            // method runs; closeExtendEXE is only invoked for pageSource "99".
            log.Info("dllPath: "+dllPath);

            // 根据配置文件里路径得到dll程序
            Assembly assembly = Assembly.LoadFrom(dllPath);
            // 获得类型
            Type type = assembly.GetType("CDSS_CSharp.CSharpDLL");
            // 获得无参构造
            ConstructorInfo c = type.GetConstructor(Type.EmptyTypes);
            // 获得SendData方法
            MethodInfo sendDataMethod = type.GetMethod("SendData");
            // 获得closeExtendEXE方法
            MethodInfo closeExtendEXEMethod = type.GetMethod("closeExtendEXE");
            // 得到CSharpDLL实例
            Object csharpDLL = c.Invoke(new object[0]);

            // 如果是dispose通知, 设置关闭http监听
            if ("99" == pageSource)
            {
                // Code "99" calls closeExtendEXE with an empty string and then carries on; since
                // no branch below matches "99", dllArgs stays empty and SendData is never called.
                log.Info("准备调用closeExtendEXE");
                closeExtendEXEMethod.Invoke(csharpDLL, new object[1] { "" });
                log.Info("调用closeExtendEXE完成");
            }

            // 年龄字符串
            String ageTxt = (String) patientInfo["age_txt"];
            // age_txt is split so that its last character is the unit and the rest is the value.
            String age_value = "";
            String age_value_unit = "";
            if (!String.IsNullOrEmpty(ageTxt)) {
                // Example: "35Y" gives age_value "35" and unit "Y"; a single character such as "5"
                // goes wholly into age_value with an empty unit; null or empty leaves both empty.
                if (ageTxt.Length > 1)
                {
                    age_value = ageTxt.Substring(0, ageTxt.Length - 1);
                    age_value_unit = ageTxt.Substring(ageTxt.Length - 1);
                }
                else
                {
                    age_value = ageTxt;
                }
            }

            // 初始化参数
            List<JObject> dllArgs = new List<JObject>();
            
            // 基础信息
            JObject dllArg = new JObject();
            // Header fields common to every payload; missing source keys are copied as null.
            // userInfo must contain an org object, otherwise the orgCode and orgName lookups
            // throw.
            dllArg["patient_id"] = patientInfo["paId"];
            dllArg["patient_name"] = patientInfo["legal_name"];
            dllArg["visit_id"] = patientInfo["enCnt"];
            dllArg["yonghuxinxi"] = new JObject();
            dllArg["yonghuxinxi"]["user_id"] = userInfo["empNo"];
            dllArg["yonghuxinxi"]["user_name"] = userInfo["userName"];
            dllArg["yonghuxinxi"]["user_dept_code"] = userInfo["org"]["orgCode"];
            dllArg["yonghuxinxi"]["user_dept"] = userInfo["org"]["orgName"];
            // A fixed value sent for every user, not read from userInfo.
            dllArg["yonghuxinxi"]["education_title"] = "N1";

            // CDSS系统page参数复写
            // 2/3: 护理文书
            // 4/5: 护理测量
            if (pageSource == "1") {
                // pageSource "1" is sent as "80-1" whatever the action, with one block of patient
                // fields; fields with no source in patientInfo are sent as empty strings.
                pageSource = "80-1";
                dllArg["pageSource"] = pageSource;
                dllArg["binganshouye"] = new JObject();
                dllArg["binganshouye"]["sex"] = patientInfo["genderTxt"];
                dllArg["binganshouye"]["rh_blood_name"] = "";
                dllArg["binganshouye"]["blood_type_name"] = "";
                dllArg["binganshouye"]["senior_doctor_name"] = "";
                dllArg["binganshouye"]["attending_doctor_name"] = "";
                dllArg["binganshouye"]["inp_doctor_name"] = "";
                dllArg["binganshouye"]["name"] = patientInfo["legal_name"];
                dllArg["binganshouye"]["age_value"] = age_value;
                dllArg["binganshouye"]["age_value_unit"] = age_value_unit;
                dllArg["binganshouye"]["date_of_birth"] = patientInfo["birthTime"];
                dllArg["binganshouye"]["inp_no"] = patientInfo["in_patient_no"];
                // The time fields fall back to an empty string when the key is absent from
                // patientInfo.
                dllArg["binganshouye"]["admission_time"] = patientInfo["effectiveB"]==null?"":patientInfo["effectiveB"];
                dllArg["binganshouye"]["discharge_time"] = patientInfo["effectiveE"]==null?"":patientInfo["effectiveE"];
                dllArg["binganshouye"]["marital_status"] = "";
                // Casting to string yields null when curr_ward is missing, and then the user's org
                // name is used instead; the same fallback repeats for the district and current
                // department names below.
                dllArg["binganshouye"]["dept_admission_to_name"] = (string)patientInfo["curr_ward"]==null?userInfo["org"]["orgName"]:patientInfo["curr_ward"];
                dllArg["binganshouye"]["dept_admission_to_code"] = patientInfo["ward_code"];
                dllArg["binganshouye"]["dept_discharge_from_name"] = "";
                dllArg["binganshouye"]["dept_discharge_from_code"] = "";
                dllArg["binganshouye"]["district_admission_to_name"] = (string)patientInfo["curr_ward"]==null?userInfo["org"]["orgName"]:patientInfo["curr_ward"];
                dllArg["binganshouye"]["drug_allergy_name"] = "";
                dllArg["binganshouye"]["mr_doctor_part_status"] = "";
                dllArg["binganshouye"]["archiving_date"] = "";
                dllArg["binganshouye"]["vte_value"] = "";
                dllArg["binganshouye"]["auto_eval_time"] = "";
                dllArg["binganshouye"]["bed_no"] = patientInfo["bed"];
                dllArg["binganshouye"]["ward_date_time"] = patientInfo["activityB"]==null?"":patientInfo["activityB"];
                dllArg["binganshouye"]["now_dept_code"] = patientInfo["ward_code"];
                dllArg["binganshouye"]["now_dept_name"] = (string)patientInfo["curr_ward"]==null?userInfo["org"]["orgName"]:patientInfo["curr_ward"];
                dllArgs.Add(dllArg);
            }
            else if ((pageSource == "2" || pageSource == "3")
                && (action == "1" || action == "2" || action == "3")) {
                // Codes "2" and "3" with action "1", "2" or "3" become one "80-2" payload; any
                // other action value sends nothing.
                pageSource = "80-2";
                dllArg["pageSource"] = pageSource;
                JArray huliwenshumingxi = new JArray();
                dllArg["huliwenshumingxi"] = huliwenshumingxi;
                // Flattens every detail of every record into its own item: two records with three
                // details each give six items in a single payload. recordData and each record's
                // details must be arrays of objects.
                foreach (JObject recordObject in recordData) {
                    foreach (JObject detail in recordObject["details"]) {
                        JObject item = new JObject();
                        // recordId fills both identifiers, and recordTemplateId fills both nr
                        // fields.
                        item["file_unqiue_id"] = recordObject["recordId"];
                        item["document_id"] = recordObject["recordId"];
                        item["visit_type_code"] = "";
                        item["visit_type_name"] = patientInfo["response_name"];
                        // Action "3" marks the item deleted with "1"; actions "1" and "2" leave
                        // the flag empty.
                        item["delete_flag"] = action=="3"?"1":"";
                        item["nr_id"] = recordObject["recordTemplateId"];
                        item["nr_code"] = recordObject["recordTemplateId"];
                        item["nr_name"] = recordObject["recordTemplateName"];
                        item["create_date_time"] = recordObject["recordTime"];
                        item["creator_name"] = recordObject["nurserName"];
                        item["last_modify_date_time"] = "";
                        item["de_code"] = detail["key"];
                        item["de_name"] = detail["keyName"];
                        item["de_value"] = detail["value"];
                        item["de_seq"] = "";
                        item["dg_code"] = detail["groupCode"];
                        item["dg_name"] = detail["groupName"];
                        item["dg_seq"] = "";
                        huliwenshumingxi.Add(item);
                    }
                }
                dllArgs.Add(dllArg);
            }
            else if ((pageSource == "4" || pageSource == "5")
                && (action == "1" || action == "2" || action == "3"))
            {
                //生命体征 护理文书 出入量记录 护理数据变化(hulishujubiandong)
                JArray hulitizhengyangli = new JArray();
                // Codes "4" and "5" sort details by groupCode into two lists; details with any
                // other group code are dropped.
                JArray hulichuruliangjilu = new JArray();
                foreach (JObject recordObject in recordData)
                {
                    foreach (JObject detail in recordObject["details"])
                    {
                         //生命体征
                        if ((string)detail["groupCode"] == "SMTZ") {
                            JObject item = new JObject();
                            item["file_unqiue_id"] = recordObject["recordId"];
                            item["visit_type_code"] = "";
                            item["visit_type_name"] = patientInfo["response_name"];
                            // In these two lists the delete flag key is written as DELETE_FLAG,
                            // with the same action "3" rule as the 80-2 items.
                            item["DELETE_FLAG"] = action == "3" ? "1" : "";
                            item["record_time"] = recordObject["recordTime"];
                            item["measurer_code"] = recordObject["nurserCode"];
                            item["measurer_name"] = recordObject["nurserName"];
                            item["record_nurse_code"] = recordObject["nurserCode"];
                            item["record_nurse_name"] = recordObject["nurserName"];
                            item["vital_type_code"] = detail["key"];
                            item["vital_type_name"] = detail["keyName"];
                            item["vital_sign_value"] = detail["value"];
                            item["vital_sign_unit"] = "";
                            item["vital_sign2_value"] = "";
                            item["vital_sign2_unit"] = "";
                            item["vital_sign3_value"] = "";
                            item["vital_sign3_unit"] = "";
                            hulitizhengyangli.Add(item);
                        }
                        //出入量记录
                        else if ((string)detail["groupCode"] == "CL"
                            || (string)detail["groupCode"] == "RL")
                        {
                            JObject item = new JObject();
                            item["file_unqiue_id"] = recordObject["recordId"];
                            item["visit_type_code"] = "";
                            item["visit_type_name"] = patientInfo["response_name"];
                            item["DELETE_FLAG"] = action == "3" ? "1" : "";
                            item["record_time"] = recordObject["recordTime"];
                            item["record_oper_code"] = recordObject["nurserCode"];
                            item["record_oper_name"] = recordObject["nurserName"];
                            item["in_out_type"] = detail["groupName"];
                            // RL details fill the in_ fields and CL details fill the out_ fields;
                            // both share the amount fields below.
                            if ((string)detail["groupCode"] == "RL")
                            {
                                item["in_names"] = detail["keyName"];
                                item["in_type"] = "";
                                item["in_mode"] = "";
                            }
                            else
                            {
                                item["out_names"] = detail["keyName"];
                                item["out_type"] = "";
                                item["out_nature"] = "";
                            }
                            item["in_out_amount_value"] = detail["value"];
                            item["in_out_amount_unit"] = "";
                            hulichuruliangjilu.Add(item);
                        }
                    }
                }
                // 有生命体征数据
                if (hulitizhengyangli.Count > 0) {
                    // dllArg is reused for the "80-3" payload and is added only when at least one
                    // vital sign was found; with neither list filled, nothing is sent for this
                    // page.
                    dllArg["pageSource"] = "80-3";
                    dllArg["hulitizhengyangli"] = hulitizhengyangli;
                    dllArgs.Add(dllArg);
                }
                // 有出入量记录数据
                if (hulichuruliangjilu.Count > 0)
                {
                    // The clone is taken after the vital-signs branch may already have written
                    // pageSource "80-3" and hulitizhengyangli into dllArg, so pageSource is
                    // overwritten and the vital signs are removed; the clone keeps the second
                    // message from sharing the first message's JObject.
                    JObject dllArg2 = (JObject)dllArg.DeepClone();
                    dllArg2.Remove("hulitizhengyangli");
                    dllArg2["pageSource"] = "80-4";
                    dllArg2["hulichuruliangjilu"] = hulichuruliangjilu;
                    // When both lists are filled, the vital-signs payload is sent first and the
                    // intake/output payload second, following list order.
                    dllArgs.Add(dllArg2);
                }
            }

            // 调用dll接口
            foreach (JObject dllArgA in dllArgs) {
                // JToken.ToString writes indented JSON, which is both logged and passed to the
                // library.
                String dllArgJson = dllArgA.ToString();
				
				log.Info("准备调用SendData, " + dllArgJson);
				// SendData receives the current process handle as a 32-bit integer and the JSON
				// text. Calls run synchronously, and an exception inside the library arrives
				// wrapped in TargetInvocationException, which stops any remaining payloads.
				sendDataMethod.Invoke(csharpDLL, new Object[] { Process.GetCurrentProcess().Handle.ToInt32(), dllArgJson });
				log.Info("调用SendData完成");
            }
        }
    }
}
