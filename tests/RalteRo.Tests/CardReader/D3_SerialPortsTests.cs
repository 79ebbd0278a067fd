using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using RalteRo.CardReader.Crt388;
using Xunit;

namespace RalteRo.Tests.CardReader
{
    public class D3_SerialPortsTests
    {
        [DllImport("libc", SetLastError = true)] private static extern int unshare(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int chroot(string path);

        /// <summary>
        /// No serial hardware is touched: the scanning thread alone sees a folder as "/", whose dev
        /// holds one port, ttyUSB0, that will not open (a plain file, not a terminal). Needs root.
        /// </summary>
        [Fact]
        public void D3_ScanPorts_SkipsAndLogsAPortThatWillNotOpen()
        {
            var log = new MemoryTarget { Layout = "${message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(log, typeof(SerialDriver).FullName);
            LogManager.Configuration = config;
            RuntimeHelpers.RunClassConstructor(typeof(SerialDriver).TypeHandle);
            var root = Path.Combine(Path.GetTempPath(), "D3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "dev"));
            var port = Path.Combine(root, "dev", "ttyUSB0");
            File.WriteAllText(port, "");
            // Also loads Mono's serial helper library while the thread can still see it.
            Assert.Throws<IOException>(() => new SerialPort(port).Open());
            try
            {
                var started = false;
                var yielded = false;
                var scan = new Thread(() =>
                {
                    if (!(started = unshare(0x200) == 0 && chroot(root) == 0)) return; // CLONE_FS: this thread only
                    try { yielded = SerialDriver.ScanPorts().GetEnumerator().MoveNext(); }
                    catch (IOException) { } // ends once the folder is gone
                }) { IsBackground = true };
                scan.Start();
                SpinWait.SpinUntil(() => log.Logs.Count >= 2 || !scan.IsAlive, TimeSpan.FromSeconds(10));

                Assert.True(started, "unshare/chroot need root");
                Assert.False(yielded);
                Assert.Equal("Failed to create port representation for port: /dev/ttyUSB0", log.Logs[0]);
                Assert.Equal(log.Logs[0], log.Logs[1]);
            }
            finally
            {
                Directory.Delete(root, true);
                LogManager.Configuration = null;
            }
        }
    }
}
