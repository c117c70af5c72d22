/*
 * Runs serial commands against a device process started with python3 from the test output folder.
 * Each test waits for that process to create a file named am01, which the tests then pass as the
 * port name. The assertions expect the device to answer with the same bytes it was sent.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace okulZili.Tests
{
    public class SerialTests : ProgramTest
    {
        readonly Process device;

        public SerialTests()
        {
            device = Process.Start("python3", new[] { Path.Combine(AppContext.BaseDirectory, "am01-device"), "am01" });
            // SpinUntil polls for up to 5000 ms and returns false on timeout, failing the
            // constructor.
            Assert.True(SpinWait.SpinUntil(() => File.Exists("am01"), 5000), "the device stand-in did not start");
        }

        public override void Dispose()
        {
            // The process is killed and waited for before the base deletes the temporary folder.
            device.Kill();
            device.WaitForExit();
            base.Dispose();
        }

        [Fact]
        public void SendPrintsTheReply()
        {
            Assert.Equal((0, "0102A0\n"), run("send", "am01", "0102A0"));
            // A one-millisecond timeout and an unknown port both end in "no reply" with exit 1.
            Assert.Equal((1, "no reply\n"), run("send", "am01", "0102A0", "1"));
            Assert.Equal((1, "no reply\n"), run("send", "missing", "0102A0"));
        }

        [Fact]
        public void SendWaitPrintsTheReply()
        {
            Assert.Equal((0, "0A0B\n"), run("sendwait", "am01", "200", "0A0B"));
        }

        [Fact]
        public void WriteThenReadGivesTheDeviceAnswer()
        {
            Assert.Equal((0, ""), run("write", "am01", "0C0D"));
            // The pause gives the device time to answer before read collects the bytes.
            Thread.Sleep(200);
            Assert.Equal((0, "0C0D\n"), run("read", "am01"));
        }
    }
}
