/*
 * A modal USB key login dialog. AttachXTXApp supplies the key client, the validation engine, the
 * picture reader and the expected operator; it fills the certificate list and refills it whenever
 * the key client raises its change event. OK or Enter runs Login. Login logs in with the selected
 * certificate and PIN, has the engine validate the exported certificate, and compares the holder's
 * ID number with the operator. Only after all of that does it fill the Str* results and close with
 * DialogResult.OK. Cancel or Escape closes and leaves every result null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BJCA_SVS_CLIENTCOMLib;
using GETKEYPICLib;
using XTXAppCOMLib;

namespace ValraRel.CA.CABJCAImpl
{
    /// <summary>
    /// USB key 登录窗口：列出 key 上的证书，输入 PIN 码登录，检查证书和持有人，读取签名图片。
    /// 取消时不设置任何结果。
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// These stay null until AttachXTXApp runs, and LoadCerts and Login use them without null
        /// checks.
        /// </summary>
        private XTXApp xtxapp;
        private BJCASVSEngine svs;
        private GetPic pic;
        /// <summary>
        /// An empty or null empIdNo turns off the holder check in Login, and empName only appears
        /// in the label and messages.
        /// </summary>
        private string empName;
        private string empIdNo;

        private readonly ComboBox cboCert = new ComboBox { Name = "cboCert", DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(90, 40, 220, 24) };
        private readonly TextBox txtPin = new TextBox { Name = "txtPin", PasswordChar = '*', Bounds = new Rectangle(90, 75, 220, 24) };
        private readonly Label lblEmp = new Label { Name = "lblEmp", Bounds = new Rectangle(12, 10, 300, 24) };

        public string StrCertId { get; private set; }
        public string StrUserCert { get; private set; }
        public string StrCertvalidDateStart { get; private set; }
        public string StrCertvalidDateEnd { get; private set; }
        public string StrPicBase64 { get; private set; }
        public string StrEmpName { get; private set; }
        public string StrEmpIdNo { get; private set; }

        public LoginForm()
        {
            Text = "USB Key 登录";
            ClientSize = new Size(330, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // btnOK has no DialogResult of its own, so a failed check leaves the dialog open; only
            // Login's final step closes it. btnCancel's DialogResult closes the dialog without
            // running any code.
            Button btnOK = new Button { Name = "btnOK", Text = "确定", Bounds = new Rectangle(150, 112, 75, 26) };
            Button btnCancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(235, 112, 75, 26) };
            btnOK.Click += (s, e) => Login();
            Controls.AddRange(new Control[] { lblEmp, new Label { Text = "证书", Bounds = new Rectangle(12, 43, 70, 24) }, cboCert,
                new Label { Text = "PIN码", Bounds = new Rectangle(12, 78, 70, 24) }, txtPin, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        public void AttachXTXApp(XTXApp xtxapp, BJCASVSEngine svs, GetPic pic, string empName, string empIdNo)
        {
            this.xtxapp = xtxapp;
            this.svs = svs;
            this.pic = pic;
            this.empName = empName;
            this.empIdNo = empIdNo;
            // With a null or empty empName the label asks for any key; otherwise it names the
            // operator.
            lblEmp.Text = string.IsNullOrEmpty(empName) ? "请插入USB Key" : "请插入" + empName + "的USB Key";
            // The handler holds a reference to this form, which is why OnFormClosed removes it.
            // Calling AttachXTXApp twice adds it twice, but it is removed only once.
            xtxapp.OnUsbkeyChange += UsbkeyChanged;
            LoadCerts();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // The form can close without AttachXTXApp ever being called, leaving xtxapp null.
            if (xtxapp != null)
                xtxapp.OnUsbkeyChange -= UsbkeyChanged;
            base.OnFormClosed(e);
        }

        private void UsbkeyChanged()
        {
            // The event only queues LoadCerts onto the UI thread. BeginInvoke throws when there is
            // no window handle, so changes that arrive before the handle exists or after it is
            // gone are dropped. The initial list comes from AttachXTXApp's own LoadCerts.
            if (IsHandleCreated)
                BeginInvoke(new MethodInvoker(LoadCerts));
        }

        private void LoadCerts()
        {
            // After a reload the first certificate is selected again. With no certificates
            // SelectedItem is null, which Login reports as a missing key.
            cboCert.Items.Clear();
            foreach (string certId in xtxapp.SOF_GetUserList())
            {
                cboCert.Items.Add(certId);
            }
            if (cboCert.Items.Count > 0)
                cboCert.SelectedIndex = 0;
        }

        private void Login()
        {
            // The as cast gives null both for an empty list and for a non-string item.
            string certId = cboCert.SelectedItem as string;
            if (certId == null)
            {
                MessageBox.Show("没有找到USB Key上的证书，请插入USB Key", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (!xtxapp.SOF_Login(certId, txtPin.Text))
            {
                MessageBox.Show("PIN码错误, " + xtxapp.SOF_GetLastErrMsg(), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Selecting the PIN text lets retyping replace it while the dialog stays open.
                txtPin.SelectAll();
                return;
            }
            string cert = xtxapp.SOF_ExportUserCert(certId);
            // Any nonzero result counts as failure. The login made just above is undone so a
            // rejected key is not left logged in.
            if (svs.ValidateCertificate(cert) != 0)
            {
                xtxapp.SOF_Logout(certId);
                MessageBox.Show("证书验证失败，请更换USB Key", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            string name = xtxapp.SOF_GetCertInfo(cert, XTXApp.CertInfoHolderName);
            string idNo = xtxapp.SOF_GetCertInfo(cert, XTXApp.CertInfoHolderIdNo);
            // The comparison is ordinal and exact, so an ID that differs only in letter case
            // counts as another person.
            if (!string.IsNullOrEmpty(empIdNo) && idNo != empIdNo)
            {
                xtxapp.SOF_Logout(certId);
                MessageBox.Show("USB Key的持有人" + name + "不是当前操作员" + empName + "，请插入本人的USB Key", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The results are written only here, after every check. Setting DialogResult last
            // closes the dialog, and the session for certId stays logged in.
            StrCertId = certId;
            StrUserCert = cert;
            StrCertvalidDateStart = xtxapp.SOF_GetCertInfo(cert, XTXApp.CertInfoValidFrom);
            StrCertvalidDateEnd = xtxapp.SOF_GetCertInfo(cert, XTXApp.CertInfoValidTo);
            // The picture is looked up by certificate ID through the IGetPic interface rather than
            // from the exported certificate.
            StrPicBase64 = ((IGetPic)pic).GetPic(certId);
            StrEmpName = name;
            StrEmpIdNo = idNo;
            DialogResult = DialogResult.OK;
        }
    }
}
