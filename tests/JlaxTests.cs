/*
 * Tests the CA signing device loaded through CADeviceManager against sign and timestamp servers on
 * localhost ports 8000 and 8001. The tests cover attached signatures, timestamps, certificate and
 * photo lookup, the login dialog flow, and bad settings. The identity helpers come from BjcaTests
 * through the static import. FormDriver answers the dialogs the device opens.
 */
using System;
using System.Linq;
using System.Text;
using log4net.Appender;
using ValraRel.CA.CAInterface.Device;
using ValraRel.CA.CAJLAXImpl;
using Xunit;
using static Security.Tests.BjcaTests;

namespace Security.Tests
{
    public class JlaxTests
    {
        private const string Settings = "{\"signSrvIP\":\"127.0.0.1\",\"signSrvPort\":8000,\"tsSrvIP\":\"127.0.0.1\",\"tsSrvPort\":8001}";

        private static CADevice Device()
        {
            return CADeviceManager.GetDevice("ValraRel.CA.CAJLAXImpl", "ValraRel.CA.CAJLAXImpl.JLAXDevice", Settings);
        }

        [Fact]
        public void LoadsAndHasNoInteractiveLogin()
        {
            CADevice device = Device();
            Assert.IsType<JLAXDevice>(device);
            // StartLogin returns null, so this device has no separate interactive login step.
            Assert.Null(device.StartLogin());
            device.Close();
        }

        [Fact]
        public void SignsAndVerifiesAttachedSignatures()
        {
            CADevice device = Device();
            SignResult one = AsZhangSan(() => device.Signature("护理记录", "pk", "owner", "desc", "张三", ZhangSan, "u1"));
            Assert.True(device.VerifySignature("护理记录", one.signature, "张三", ZhangSan, "u1"));
            // A single changed character in the text makes verification fail.
            Assert.False(device.VerifySignature("护理记求", one.signature, "张三", ZhangSan, "u1"));
            // Decodes the signature, writes it as dashed hex, swaps the hex of the original text's
            // UTF-8 bytes for the altered text's bytes, and rebuilds the array. This works because
            // the signature embeds the plain text. Both strings are two three-byte characters, so
            // the length and layout stay the same.
            string changed = Convert.ToBase64String(BitConverter.ToString(Convert.FromBase64String(one.signature))
                .Replace(BitConverter.ToString(Encoding.UTF8.GetBytes("护理记录")), BitConverter.ToString(Encoding.UTF8.GetBytes("护理记求")))
                .Split('-').Select(b => Convert.ToByte(b, 16)).ToArray());
            // Even with the embedded content rewritten to match, verification fails, so the
            // signature covers the content.
            Assert.False(device.VerifySignature("护理记求", changed, "张三", ZhangSan, "u1"));

            SignResult[] batch = device.Signature(new[] { "a", "b" }, new[] { "pk1" }, new[] { "o" }, new[] { "d" }, "张三", ZhangSan, "u1");
            // Only one pk is given for two texts, yet the second result also carries pk1.
            Assert.Equal("pk1", batch[1].dataPk);
            SignResult bytes = device.Signature(Encoding.UTF8.GetBytes("字节"), "pk", "owner", "desc", "张三", ZhangSan, "u1");
            // The byte overload expects the signature as the UTF-8 bytes of the returned string.
            Assert.True(device.VerifySignature(Encoding.UTF8.GetBytes("字节"), Encoding.UTF8.GetBytes(bytes.signature), "张三", ZhangSan, "u1"));
        }

        [Fact]
        public void TimestampsAndVerifiesTimestamps()
        {
            CADevice device = Device();
            SignResult ts = device.Timestamp("体温37.2", "张三", ZhangSan, "u1");
            // A valid timestamp verifies to text containing today's date.
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), device.VerifyTimestamp("体温37.2", ts.timestamp, "张三", ZhangSan, "u1"));
            // Dropping the first character makes verification return null instead of throwing.
            Assert.Null(device.VerifyTimestamp("体温37.2", ts.timestamp.Substring(1), "张三", ZhangSan, "u1"));
            Assert.Equal(2, device.Timestamp(new[] { "a", "b" }, "张三", ZhangSan, "u1").Length);

            SignResult both = AsZhangSan(() => device.SignatureAndTimestamp("a", "pk", "owner", "desc", "张三", ZhangSan, "u1"));
            Assert.NotNull(device.VerifyTimestamp("a", both.timestamp, "张三", ZhangSan, "u1"));
            Assert.NotNull(device.SignatureAndTimestamp(new[] { "a", "b" }, new[] { "pk1" }, new[] { "o" }, new[] { "d" }, "张三", ZhangSan, "u1")[1].timestamp);
        }

        [Fact]
        public void GetsCertificateAndPhoto()
        {
            CADevice device = Device();
            var cert = AsZhangSan(() => device.GetSignCert("张三", ZhangSan, "u1"));
            Assert.Contains("CN=张三", cert.Subject);
            Assert.Equal(Picture(ZhangSan), device.GetUserPic("张三", ZhangSan, "u1"));
        }

        [Fact]
        public void LoginIsAskedAgainForAnotherIdNumberAndWrongHolderIsRefused()
        {
            JLAXDevice device = new JLAXDevice();
            device.Init(Settings);
            // The steps are traced as follows. A login with the wrong PIN 000000 is followed by
            // Close, which dismisses the PIN error, and then the correct PIN completes the first
            // signature. The second signature for the same ID number opens no dialog, so the count
            // stays at 3. The other ID number asks again: a login with the first holder's
            // certificate, Close on the refusal, then the right holder, giving 6.
            using (FormDriver driver = new FormDriver(FormDriver.Login(ZhangSan, "000000"), FormDriver.Close, FormDriver.Login(ZhangSan, "111111"),
                FormDriver.Login(ZhangSan, "111111"), FormDriver.Close, FormDriver.Login(LiSi, "222222")))
            {
                Assert.NotNull(device.Signature("a", "pk", "o", "d", "张三", ZhangSan, "u1"));
                Assert.Contains("PIN码错误", driver.LastMessage);
                Assert.NotNull(device.Signature("b", "pk", "o", "d", "张三", ZhangSan, "u1"));
                Assert.Equal(3, driver.Handled);
                Assert.NotNull(device.Signature("c", "pk", "o", "d", "李四", LiSi, "u2"));
                Assert.Contains("不是当前操作员", driver.LastMessage);
                Assert.Equal(6, driver.Handled);
            }
        }

        [Fact]
        public void BadInitJsonIsLoggedAndTheDefaultsStay()
        {
            // The in-memory appender collects log events so the test can find the parse-failure
            // entry.
            MemoryAppender log = new MemoryAppender();
            log4net.Config.BasicConfigurator.Configure(log);
            JLAXDevice device = new JLAXDevice();
            device.Init("not json");
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage == "解析初始化参数失败");
            // With the settings unparsed, the timestamp call shows an error dialog, which Close
            // dismisses, and then it returns null.
            using (FormDriver driver = new FormDriver(FormDriver.Close))
            {
                Assert.Null(device.Timestamp("a", "张三", ZhangSan, "u1"));
                Assert.Contains("没有连接服务器", driver.LastMessage);
            }
        }
    }
}
