/*
 * Tests the handwriting-signature device loaded through HSDeviceManager with preview turned off.
 * They cover lookup by full and short class name, the captured image and time, the reported screen
 * area, the preview setting, and how device errors are turned into exception messages.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ASAppComLib;
using ValraRel.HS.HSInterface.Device;
using ValraRel.HS.HSInterface.Ex;
using ValraRel.HS.HSXSSImpl;
using Xunit;

namespace Security.Tests
{
    public class HsTests
    {
        private static HSDevice Device()
        {
            return HSDeviceManager.GetDevice("ValraRel.HS.HSXSSImpl", "ValraRel.HS.HSXSSImpl.XSSDevice", "{\"supportPreview\": false}");
        }

        [Fact]
        public void LoadsByFullAndShortNameFinishesAndCloses()
        {
            HSDevice device = Device();
            Assert.IsType<XSSDevice>(device);
            // A different assembly name and a shorter class name still return the very same
            // instance created above.
            Assert.Same(device, HSDeviceManager.GetDevice("old", "ValraRel.HSXSSImpl.XSSDevice", "{}"));
            // An empty assembly name yields null instead of a device.
            Assert.Null(HSDeviceManager.GetDevice("", "ValraRel.HSXSSImpl.XSSDevice", "{}"));
            device.Finish();
            device.Close();
        }

        [Fact]
        public void HandSignCapturesHandwritingAndTime()
        {
            HandSignResult result = Device().HandSign("同意手术", "pk", "owner", "desc", "张三", "1", "110101199001011234", "", 0, "赵护士", "id", "u1");
            // The first four decoded bytes must be the PNG file signature, which proves the image
            // is Base64-encoded PNG.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, Convert.FromBase64String(result.signatureImage).Take(4));
            Assert.Equal("", result.fingerprintImage);
            // The time is a local timestamp in this exact format, taken within the last minute.
            Assert.True((DateTime.Now - DateTime.ParseExact(result.signatureTime, "yyyy-MM-dd HH:mm:ss", null)).TotalMinutes < 1);
        }

        [Fact]
        public void ScreenPositionIsTheLastScreen()
        {
            ScreenPosition pos = Device().GetHandSignScreenPos();
            System.Drawing.Rectangle last = Screen.AllScreens.Last().Bounds;
            // The four values are compared in the order top, left, width, height against the
            // bounds of the last attached screen.
            Assert.Equal(new[] { last.Top, last.Left, last.Width, last.Height }, new[] { pos.Top, pos.Left, pos.Width, pos.Height });
        }

        [Fact]
        public void PreviewFollowsTheSettings()
        {
            // Device() passes supportPreview false. A fresh device given true reports support, so
            // the flag comes from the Init settings.
            Assert.False(Device().IsSupportHandSignPreview());
            XSSDevice device = new XSSDevice();
            device.Init("{\"supportPreview\": true}");
            Assert.True(device.IsSupportHandSignPreview());
        }

        [Fact]
        public void DeviceFailuresComeBackReadable()
        {
            HSBizException e = Assert.Throws<HSBizException>(() => Device().HandSign("同意手术", "pk", "owner", "desc", "", "1", "1101", "", 0, "赵护士", "id", "u1"));
            // The message format is the reason text, a space, then the error-code label and the
            // numeric code.
            Assert.Equal("没有输入签名人姓名 错误码：" + (int)ASErrorCode.AS_SIGNERNAME_NULL, e.Message);
            // An unknown code such as 9999 gets a generic reason in the same format.
            Assert.Equal("未知错误： 错误码：9999", new XSSDevice().GetASErrorMessage(9999));
        }
    }
}
