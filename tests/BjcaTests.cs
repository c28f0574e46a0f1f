using System;
using System.IO;
using System.Windows.Forms;
using ValraRel.CA.CABJCAImpl;
using ValraRel.CA.CAInterface.Device;
using ValraRel.CA.CAInterface.Ex;
using Xunit;

namespace Security.Tests
{
    public class BjcaTests
    {
        /// <summary>
        /// ID numbers of the two key holders; they are also the file names of their .pfx and .png
        /// in the usbkey folder, and their PINs in these tests are 111111 and 222222.
        /// </summary>
        internal const string ZhangSan = "110101199001011234", LiSi = "110101198502024321";
        /// <summary>
        /// One-element arrays, reused for batches of two texts; SignsTextBatchAndBytesThenVerifies
        /// expects the second result to carry "pk1" all the same.
        /// </summary>
        private static readonly string[] Pk = { "pk1" }, Owner = { "owner1" }, Desc = { "desc1" };

        /// <summary>
        /// The manager caches the device, so repeated calls return the same instance (see
        /// LoadsByNameAndOldNames).
        /// </summary>
        internal static CADevice Device()
        {
            return CADeviceManager.GetDevice("ValraRel.CA.CABJCAImpl", "ValraRel.CA.CABJCAImpl.BJCADevice", "");
        }

        internal static string Picture(string holder)
        {
            return Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usbkey", holder + ".png")));
        }

        /// <summary>
        /// Logs in as ZhangSan only for this one call; later calls on the same device use the login
        /// the device keeps for that ID number.
        /// </summary>
        internal static T AsZhangSan<T>(Func<T> call)
        {
            using (new FormDriver(FormDriver.Login(ZhangSan, "111111")))
                return call();
        }

        [Fact]
        public void LoadsByNameAndOldNames()
        {
            CADevice device = Device();
            Assert.IsType<BJCADevice>(device);
            // Older type names, even with an unrelated assembly name, resolve to the same cached
            // BJCADevice.
            Assert.Same(device, CADeviceManager.GetDevice("old", "ValraRel.CABJCAImpl.BJCADevice", ""));
            Assert.Same(device, CADeviceManager.GetDevice("old", "ValraRel.CABJCANoXSSImpl.BJCANoXSSDevice", ""));
            // An empty assembly name gives null rather than an exception.
            Assert.Null(CADeviceManager.GetDevice("", "ValraRel.CA.CABJCAImpl.BJCADevice", ""));
            device.Close();
        }

        [Fact]
        public void FailingLoadIsWrappedAndNotCached()
        {
            // Run twice: a failed load must not be cached, so the second call has to fail with the
            // same wrapped exception.
            for (int i = 0; i < 2; i++)
            {
                // SignResult is not a device type, so the manager's load fails, and the
                // NullReferenceException behind it is expected as the inner exception.
                CABizException e = Assert.Throws<CABizException>(() => CADeviceManager.GetDevice("ValraRel.CA.CAInterface", "ValraRel.CA.CAInterface.Device.SignResult", ""));
                Assert.IsType<NullReferenceException>(e.InnerException);
            }
        }

        [Fact]
        public void StartLoginReturnsTheHolder()
        {
            UserInfo user;
            using (new FormDriver(FormDriver.Login(LiSi, "222222")))
                user = Device().StartLogin();
            // Name comes from the certificate's CN and IdNo from its SERIALNUMBER, as the usbkey
            // folder defines them.
            Assert.Equal("李四", user.Name);
            Assert.Equal(LiSi, user.IdNo);
            Assert.Equal(Picture(LiSi), user.SignPic);
        }

        [Fact]
        public void SignsTextBatchAndBytesThenVerifies()
        {
            CADevice device = Device();
            // Only this first call is wrapped in a login; the batch and byte calls below rely on
            // the kept ZhangSan login.
            SignResult one = AsZhangSan(() => device.Signature("护理记录", "pk", "owner", "desc", "张三", ZhangSan, "u1"));
            Assert.Equal("pk", one.dataPk);
            Assert.True(device.VerifySignature("护理记录", one.signature, "张三", ZhangSan, "u1"));
            // One changed character in the text must make verification fail.
            Assert.False(device.VerifySignature("护理记录!", one.signature, "张三", ZhangSan, "u1"));

            SignResult[] batch = device.Signature(new[] { "a", "b" }, Pk, Owner, Desc, "张三", ZhangSan, "u1");
            Assert.Equal("pk1", batch[1].dataPk);
            Assert.True(device.VerifySignature("b", batch[1].signature, "张三", ZhangSan, "u1"));

            SignResult bytes = device.Signature(System.Text.Encoding.UTF8.GetBytes("字节"), "pk", "owner", "desc", "张三", ZhangSan, "u1");
            // The byte overload takes the signature as the UTF-8 bytes of the string the signing
            // call returned.
            Assert.True(device.VerifySignature(System.Text.Encoding.UTF8.GetBytes("字节"), System.Text.Encoding.UTF8.GetBytes(bytes.signature), "张三", ZhangSan, "u1"));
        }

        [Fact]
        public void TimestampsAndVerifiesTheTime()
        {
            CADevice device = Device();
            SignResult ts = AsZhangSan(() => device.Timestamp("体温37.2", "张三", ZhangSan, "u1"));
            string time = device.VerifyTimestamp("体温37.2", ts.timestamp, "张三", ZhangSan, "u1");
            // VerifyTimestamp returns the signing time as yyyy-MM-dd HH:mm:ss; it must lie within
            // a minute of now.
            Assert.True((DateTime.Now - DateTime.ParseExact(time, "yyyy-MM-dd HH:mm:ss", null)).TotalMinutes < 1);
            // A changed text (37.2 to 37.3) or a token with an extra leading character both give
            // null, not an exception.
            Assert.Null(device.VerifyTimestamp("体温37.3", ts.timestamp, "张三", ZhangSan, "u1"));
            Assert.Null(device.VerifyTimestamp("体温37.2", "x" + ts.timestamp, "张三", ZhangSan, "u1"));

            SignResult[] batch = device.Timestamp(new[] { "a", "b" }, "张三", ZhangSan, "u1");
            Assert.NotNull(device.VerifyTimestamp("b", batch[1].timestamp, "张三", ZhangSan, "u1"));
        }

        [Fact]
        public void SignsAndTimestamps()
        {
            CADevice device = Device();
            // One call yields both a signature and a timestamp, each checked with its own verify
            // method.
            SignResult one = AsZhangSan(() => device.SignatureAndTimestamp("a", "pk", "owner", "desc", "张三", ZhangSan, "u1"));
            Assert.True(device.VerifySignature("a", one.signature, "张三", ZhangSan, "u1"));
            Assert.NotNull(device.VerifyTimestamp("a", one.timestamp, "张三", ZhangSan, "u1"));
            SignResult[] batch = device.SignatureAndTimestamp(new[] { "a", "b" }, Pk, Owner, Desc, "张三", ZhangSan, "u1");
            Assert.NotNull(device.VerifyTimestamp("b", batch[1].timestamp, "张三", ZhangSan, "u1"));
        }

        [Fact]
        public void GetsCertificateAndPicture()
        {
            CADevice device = Device();
            // Only the certificate call logs in; GetUserPic below runs on the kept login.
            var cert = AsZhangSan(() => device.GetSignCert("张三", ZhangSan, "u1"));
            Assert.Contains("CN=张三", cert.Subject);
            Assert.Equal(Picture(ZhangSan), device.GetUserPic("张三", ZhangSan, "u1"));
        }

        [Fact]
        public void LoginFormReloadsWhenTheKeyChanges()
        {
            string key = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "usbkey");
            int before = 0, after = 0;
            // The handler runs while the login form is open. It copies ZhangSan's key file as
            // inserted.pfx, then waits up to 50 × 100 ms = 5 s. DoEvents lets the form's own
            // messages run so that it can notice the change and refill the certificate list.
            using (new FormDriver(form =>
            {
                ComboBox cbo = (ComboBox)form.Controls.Find("cboCert", true)[0];
                before = cbo.Items.Count;
                File.Copy(Path.Combine(key, ZhangSan + ".pfx"), Path.Combine(key, "inserted.pfx"), true);
                for (int i = 0; i < 50 && cbo.Items.Count == before; i++)
                {
                    System.Threading.Thread.Sleep(100);
                    Application.DoEvents();
                }
                after = cbo.Items.Count;
                // Remove the extra file before closing so that the usbkey folder is unchanged for
                // other tests.
                File.Delete(Path.Combine(key, "inserted.pfx"));
                form.Close();
            }))
                Assert.Null(new BJCADevice().StartLogin());
            // Checked after the using block, so the form has finished; exactly one more entry is
            // expected for the one added file.
            Assert.Equal(before + 1, after);
        }

        [Fact]
        public void EmptyTextIsRefusedBeforeAnyLogin()
        {
            // Two Close handlers are supplied, yet Handled must be 1: only the error message
            // appears, and no login form is shown for empty text.
            using (FormDriver driver = new FormDriver(FormDriver.Close, FormDriver.Close))
            {
                Assert.Null(new BJCADevice().Signature("", "pk", "owner", "desc", "张三", ZhangSan, "u1"));
                Assert.Equal(1, driver.Handled);
                Assert.Contains("签名原文不能为空", driver.LastMessage);
            }
        }

        [Fact]
        public void LoginIsKeptForTheSameIdNumberAndAskedForAnother()
        {
            BJCADevice device = new BJCADevice();
            using (FormDriver driver = new FormDriver(FormDriver.Login(ZhangSan, "111111"), FormDriver.Login(LiSi, "222222")))
            {
                // The second call for the same ID number uses no window. A different ID number
                // opens a second login form, bringing Handled to 2.
                Assert.NotNull(device.Signature("a", "pk", "o", "d", "张三", ZhangSan, "u1"));
                Assert.NotNull(device.Signature("b", "pk", "o", "d", "张三", ZhangSan, "u1"));
                Assert.Equal(1, driver.Handled);
                Assert.NotNull(device.Signature("c", "pk", "o", "d", "李四", LiSi, "u2"));
                Assert.Equal(2, driver.Handled);
            }
        }

        [Fact]
        public void WrongPinKeepsTheFormOpen()
        {
            // Handlers in order: PIN 000000 is rejected, Close dismisses the error message, then
            // the correct PIN 111111 logs in. All three are needed, so the form stays open after a
            // wrong PIN.
            using (FormDriver driver = new FormDriver(FormDriver.Login(ZhangSan, "000000"), FormDriver.Close, FormDriver.Login(ZhangSan, "111111")))
            {
                Assert.NotNull(new BJCADevice().Timestamp("a", "张三", ZhangSan, "u1"));
                Assert.Equal(3, driver.Handled);
            }
        }

        [Fact]
        public void WrongHolderIsRefusedAndCancelGivesNothing()
        {
            BJCADevice device = new BJCADevice();
            // LiSi logs in while ZhangSan is requested. The refusal message and a cancelled form
            // follow, so three windows are handled and the call gives null.
            using (FormDriver driver = new FormDriver(FormDriver.Login(LiSi, "222222"), FormDriver.Close, FormDriver.Close))
            {
                Assert.Null(device.GetUserPic("张三", ZhangSan, "u1"));
                Assert.Contains("不是当前操作员", driver.LastMessage);
                Assert.Equal(3, driver.Handled);
            }
            // The failed login was not kept, so verifying asks for a login again, and cancelling
            // it gives false.
            using (new FormDriver(FormDriver.Close))
                Assert.False(device.VerifySignature("a", "b", "张三", ZhangSan, "u1"));
        }
    }
}
