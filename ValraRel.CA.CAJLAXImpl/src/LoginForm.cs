/*
 * A USB key login dialog that creates its own key client. AttachEmployee records the expected
 * operator and fills the list once, so a key inserted afterwards is not listed. Each list entry is
 * passed back to SetCert as the certificate's DN. Login selects that certificate and submits the
 * PIN. It then parses the exported certificate and takes the holder's ID number from the subject's
 * SERIALNUMBER attribute. Only when that ID matches does it fill the result properties and close
 * with DialogResult.OK. Cancel or Escape leaves every result null.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using JITComVCTKExLib;

namespace ValraRel.CA.CAJLAXImpl
{
    /// <summary>
    /// USB key 登录窗口：列出 key 上的证书，校验 PIN 码，检查持有人，读取持有人照片。
    /// 取消时不设置任何结果。
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// All calls go through this one instance, and its error code is read after each step
        /// rather than from return values.
        /// </summary>
        private readonly JITVCTKExClass vctk = new JITVCTKExClass();
        private string empName;
        private string empIdNo;

        private readonly ComboBox cboCert = new ComboBox { Name = "cboCert", DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(90, 40, 320, 24) };
        private readonly TextBox txtPin = new TextBox { Name = "txtPin", PasswordChar = '*', Bounds = new Rectangle(90, 75, 320, 24) };
        private readonly Label lblEmp = new Label { Name = "lblEmp", Bounds = new Rectangle(12, 10, 400, 24) };

        public string StrCertId { get; private set; }
        public string StrUserCert { get; private set; }
        public string StrCertvalidDateStart { get; private set; }
        public string StrCertvalidDateEnd { get; private set; }
        public string StrPicBase64 { get; private set; }
        public string StrEmpIdNo { get; private set; }
        public string KeyPassword { get; private set; }
        public string CertDN { get; private set; }

        public LoginForm()
        {
            Text = "USB Key 登录";
            ClientSize = new Size(430, 150);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Button btnOK = new Button { Name = "btnOK", Text = "确定", Bounds = new Rectangle(250, 112, 75, 26) };
            Button btnCancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(335, 112, 75, 26) };
            btnOK.Click += (s, e) => Login();
            Controls.AddRange(new Control[] { lblEmp, new Label { Text = "证书", Bounds = new Rectangle(12, 43, 70, 24) }, cboCert,
                new Label { Text = "PIN码", Bounds = new Rectangle(12, 78, 70, 24) }, txtPin, btnOK, btnCancel });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        public void AttachEmployee(string empName, string empIdNo)
        {
            this.empName = empName;
            this.empIdNo = empIdNo;
            lblEmp.Text = string.IsNullOrEmpty(empName) ? "请插入USB Key" : "请插入" + empName + "的USB Key";
            // AddRange appends, so calling AttachEmployee twice lists each certificate twice.
            cboCert.Items.AddRange(vctk.GetCertList());
            if (cboCert.Items.Count > 0)
                cboCert.SelectedIndex = 0;
        }

        private void Login()
        {
            string dn = cboCert.SelectedItem as string;
            if (dn == null)
            {
                MessageBox.Show("没有找到USB Key上的证书，请插入USB Key", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The PIN is submitted only if selecting the certificate succeeded. The second check
            // then catches a failure of either step, and its code also picks the message shown.
            vctk.SetCert("SC", dn, "", "", "", "");
            if (vctk.GetErrorCode() == 0)
                vctk.SetPinCode(txtPin.Text);
            if (vctk.GetErrorCode() != 0)
            {
                MessageBox.Show("登录USB Key失败, " + vctk.GetErrorMessage(vctk.GetErrorCode()), "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                txtPin.SelectAll();
                return;
            }
            // A value from GetCert that is not base64 throws FormatException out of the click
            // handler.
            X509Certificate2 cert = new X509Certificate2(Convert.FromBase64String(vctk.GetCert()));
            // Format(true) puts each subject attribute on its own line, and Trim strips the
            // line-end and spacing characters left by the split. For example, lines "CN=A" and
            // "SERIALNUMBER=123" give idNo "123". Without such a line idNo is null, which fails
            // the check whenever empIdNo is set.
            string idNo = cert.SubjectName.Format(true).Split('\n').Select(l => l.Trim())
                .Where(l => l.StartsWith("SERIALNUMBER=")).Select(l => l.Substring("SERIALNUMBER=".Length)).FirstOrDefault();
            // The check is skipped when empIdNo is null or empty. The message shows the
            // certificate's simple name, not its DN.
            if (!string.IsNullOrEmpty(empIdNo) && idNo != empIdNo)
            {
                MessageBox.Show("USB Key的持有人" + cert.GetNameInfo(X509NameType.SimpleName, false) + "不是当前操作员" + empName + "，请插入本人的USB Key", "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // StrCertId is the certificate's serial number as a hex string, not the list entry;
            // the entry goes to CertDN. The dates are eight digits, year first, taken from
            // NotBefore and NotAfter in local time.
            StrCertId = cert.SerialNumber;
            StrUserCert = Convert.ToBase64String(cert.RawData);
            StrCertvalidDateStart = cert.NotBefore.ToString("yyyyMMdd");
            StrCertvalidDateEnd = cert.NotAfter.ToString("yyyyMMdd");
            StrPicBase64 = vctk.GetCertPhoto();
            StrEmpIdNo = idNo;
            // The PIN exactly as typed is handed to the caller.
            KeyPassword = txtPin.Text;
            CertDN = dn;
            DialogResult = DialogResult.OK;
        }
    }
}
