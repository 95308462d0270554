/*
 * Tests Form1 by reading its private control fields through reflection, clicking buttons with
 * PerformClick and pumping messages until a check ends. Each test opens loopback listeners on free
 * ports as targets, then checks the result label's text and colour or the log box's lines.
 * Stopping a listener closes its port, so the next check against that port is refused. Open must
 * run before any control is touched, and Pump must run after a click so the form can process its
 * queued messages while the test waits.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PortPingTool.Tests
{
    // Drives Form1 through its Designer-wired controls, against listeners opened here on loopback.
    // Each test builds its form on the thread it runs on, with the Windows Forms context that Application.Run installs.
    public class Form1Tests
    {
        private static Form1 Open()
        {
            // Set before the form is built, so anything the form posts to the current context
            // lands in this thread's message queue, which Pump drains.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var form = new Form1();
            form.Show();
            return form;
        }

        /// <summary>
        /// An unknown field name makes GetField return null and GetValue throw, and a field of
        /// another type throws InvalidCastException.
        /// </summary>
        private static T Get<T>(Form1 form, string name) =>
            (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>
        /// Runs DoEvents every 10 ms until done returns true or the time is up; running out of time
        /// does not fail, so the caller's asserts decide.
        /// </summary>
        private static void Pump(int milliseconds, Func<bool> done = null)
        {
            var watch = Stopwatch.StartNew();
            // With no done, the null from done?.Invoke() becomes false, so only the clock ends the
            // loop.
            while (!(done?.Invoke() ?? false) && watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private static TcpListener Listen(IPAddress address)
        {
            // Port 0 lets the system pick a free port, which Port reads back after Start.
            var listener = new TcpListener(address, 0);
            listener.Start();
            return listener;
        }

        private static int Port(TcpListener listener) => ((IPEndPoint)listener.LocalEndpoint).Port;

        // Clicks PING in single mode and waits for the check to finish.
        private static Label Ping(Form1 form, string target)
        {
            Get<TextBox>(form, "txtTarget").Text = target;
            var button = Get<Button>(form, "btnPing");
            button.PerformClick();
            // Treats the button becoming enabled again as the end of the check, returning within
            // 10 s at most.
            Pump(10000, () => button.Enabled);
            return Get<Label>(form, "lblResult");
        }

        [Fact]
        public void SinglePing_ShowsLatencyOfListeningPort_AndFailureOfClosedOne()
        {
            using (var form = Open())
            {
                var listener = Listen(IPAddress.Loopback);
                int port = Port(listener);
                var result = Ping(form, $"127.0.0.1:{port}");
                Assert.Contains("[IPv4] 连接成功！延迟:", result.Text);
                Assert.Equal(Color.Green, result.ForeColor);
                // The successful ping left one connection queued; after accepting it, an empty
                // backlog shows that no second connection was made.
                listener.AcceptTcpClient().Dispose();
                Assert.False(listener.Pending());
                listener.Stop();

                // Same port after Stop: nothing listens there now, so the connection is refused.
                result = Ping(form, $"127.0.0.1:{port}");
                Assert.Contains("[IPv4] 检测失败:", result.Text);
                Assert.Equal(Color.Red, result.ForeColor);
            }
        }

        [Fact]
        public void AddressForms_IPv6ReachesListener_BadPortOrHostFails_EmptyTargetAsks()
        {
            using (var form = Open())
            {
                var listener = Listen(IPAddress.IPv6Loopback);
                Assert.Contains("[IPv6] 连接成功", Ping(form, $"[::1]:{Port(listener)}").Text);
                listener.Stop();

                // The first two have a non-numeric port, and .invalid is a reserved top-level
                // domain that never resolves.
                foreach (var target in new[] { "[::1]:x", "127.0.0.1:x", "nosuch.invalid:80" })
                {
                    var result = Ping(form, target);
                    Assert.Contains("检测失败", result.Text);
                    Assert.Equal(Color.Red, result.ForeColor);
                }

                // Whitespace alone gets the empty-input message rather than a failed check.
                var empty = Ping(form, " ");
                Assert.Equal("错误：请输入目标地址或域名", empty.Text);
                Assert.Equal(Color.Red, empty.ForeColor);
            }
        }

        [Fact]
        public void ContinuousPing_GrowsWindow_LogsEverySecond_UntilStopped()
        {
            using (var form = Open())
            {
                var continuous = Get<CheckBox>(form, "chkContinuousPing");
                continuous.Checked = true;
                // Ticking shows the log area at 371 pixels high; unticking goes back to 131.
                Assert.Equal(371, form.Height);
                continuous.Checked = false;
                Assert.Equal(131, form.Height);
                // Left ticked so PING starts the repeating loop instead of a single check.
                continuous.Checked = true;

                var listener = Listen(IPAddress.Loopback);
                Get<TextBox>(form, "txtTarget").Text = $"127.0.0.1:{Port(listener)}";
                var button = Get<Button>(form, "btnPing");
                var log = Get<TextBox>(form, "txtPingResults");
                // After a stop: lets a check in flight connect, takes its connections, then expects no more.
                void AssertNoMoreChecks()
                {
                    Pump(1500);
                    while (listener.Pending())
                        listener.AcceptTcpClient().Dispose();
                    Pump(1500);
                    Assert.False(listener.Pending());
                }
                button.PerformClick();
                Assert.Equal("停止", button.Text);
                // At about one check per second, 2.5 s should log at least two successes.
                Pump(2500);
                Assert.True(log.Lines.Count(line => line.Contains("连接成功")) >= 2);

                button.PerformClick();
                Assert.Equal("PING", button.Text);
                AssertNoMoreChecks();

                // Stop and start again while a check is in flight: only one loop may go on.
                button.PerformClick();
                // Start, stop, start: the button ends in the stop state, with one loop running.
                button.PerformClick();
                button.PerformClick();
                Pump(2500);
                // A second loop running alongside would push the count past 4.
                Assert.InRange(log.Lines.Count(line => line.Contains("连接成功")), 2, 4);

                // Unticking 持续Ping during a run leaves the button as the stop button.
                continuous.Checked = false;
                // For 1.5 s after unticking, the button still reads 停止.
                Pump(1500);
                Assert.Equal("停止", button.Text);
                button.PerformClick();
                Assert.Equal("PING", button.Text);
                AssertNoMoreChecks();
                // Closed only after AssertNoMoreChecks has taken every queued connection.
                listener.Stop();
            }
        }

        [Fact]
        public void KeepOnTop_FollowsCheckBox()
        {
            using (var form = Open())
            {
                var topMost = Get<CheckBox>(form, "chkTopMost");
                // Starts from the designer's initial state, then checks both directions.
                Assert.Equal(topMost.Checked, form.TopMost);
                topMost.Checked = false;
                Assert.False(form.TopMost);
                topMost.Checked = true;
                Assert.True(form.TopMost);
            }
        }
    }
}
