/*
 * A TCP port latency checker. The user enters host:port or [IPv6]:port. A click either makes one
 * connection attempt or, with continuous mode ticked, repeats attempts one second apart until the
 * button is clicked again or the form closes. btnPing_Click picks the mode, PerformSinglePing
 * formats each attempt, PingPortAsync parses the target, resolves it through DNS and times a TCP
 * connect with a two-second limit, and AppendPingResult sends each line to the label or the
 * scrolling results box. The click handler, PerformSinglePing and form closing share cts and
 * isContinuousPingRunning to stop the loop and keep the button state consistent.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PortPingTool
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// A new source is made for each continuous run; cancelling it ends the loop, whether from
        /// the stop click or from form closing.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// True only while a continuous loop runs; it makes the next click stop the loop and keeps
        /// PerformSinglePing from disabling the button.
        /// </summary>
        private bool isContinuousPingRunning = false;
        /// <summary>
        /// Holds every line of the current continuous run and is cleared when a new run starts.
        /// </summary>
        private StringBuilder pingResults = new StringBuilder();
        /// <summary>
        /// Window height with continuous mode off, which hides the results box; 371 is used when
        /// the mode is on.
        /// </summary>
        private const int DEFAULT_HEIGHT = 131;

        public Form1()
        {
            InitializeComponent();
            lblResult.ForeColor = SystemColors.ControlText;
            TopMost = chkTopMost.Checked;
        }

        private async void btnPing_Click(object sender, EventArgs e)
        {
            // A click during a run only cancels it and resets the button at once; the loop exits
            // at its next delay or loop check.
            if (isContinuousPingRunning)
            {
                cts?.Cancel();
                isContinuousPingRunning = false;
                btnPing.Text = "PING";
                return;
            }

            if (chkContinuousPing.Checked)
            {
                isContinuousPingRunning = true;
                btnPing.Text = "停止";
                txtPingResults.Clear();
                pingResults.Clear();
                // A fresh source is needed per run, because a cancelled one stays cancelled.
                cts = new CancellationTokenSource();
                var token = cts.Token;
                
                try
                {
                    while (!token.IsCancellationRequested)
                    {
                        await PerformSinglePing();
                        // Cancelling the token makes this delay throw TaskCanceledException, which
                        // is the normal way out of the loop.
                        await Task.Delay(1000, token); // Wait 1 second between pings
                    }
                }
                catch (TaskCanceledException)
                {
                    // Expected when cancelling
                }
                catch (Exception ex)
                {
                    AppendPingResult($"[{DateTime.Now:HH:mm:ss}] 持续Ping出错: {ex.Message}", Color.Red);
                }
                finally
                {
                    // The button is restored only when the flag was already cleared, as the stop
                    // click does.
                    if (!isContinuousPingRunning)
                    {
                        btnPing.Text = "PING";
                        btnPing.Enabled = true;
                    }
                }
            }
            else
            {
                await PerformSinglePing();
            }
        }

        private async Task PerformSinglePing()
        {
            string target = txtTarget.Text.Trim();
            if (string.IsNullOrEmpty(target))
            {
                AppendPingResult("错误：请输入目标地址或域名", Color.Red);
                return;
            }

            // Disabling the button during a single attempt blocks overlapping clicks; during a run
            // it must stay enabled to act as stop.
            if (!isContinuousPingRunning)
            {
                btnPing.Enabled = false;
            }

            // A fixed blue line is written before every attempt, so in continuous mode each result
            // line is preceded by it.
            AppendPingResult("广告：www.sample-cloud.example示例云提供支持", Color.Blue);

            try
            {
                // PingPortAsync reports connection and DNS failures through its tuple, so the
                // catch below handles anything else.
                var (success, latency, message, protocol) = await PingPortAsync(target);
                
                if (success)
                {
                    string result = $"[{DateTime.Now:HH:mm:ss}] [{protocol}] 连接成功！延迟: {latency}ms";
                    AppendPingResult(result, Color.Green);
                }
                else
                {
                    string result = $"[{DateTime.Now:HH:mm:ss}] [{protocol}] 检测失败: {message}";
                    AppendPingResult(result, Color.Red);
                }
            }
            catch (Exception ex)
            {
                AppendPingResult($"[{DateTime.Now:HH:mm:ss}] 发生错误: {ex.Message}", Color.Red);
            }
            finally
            {
                // During a continuous run the button is never disabled, so it stays clickable and
                // acts as the stop button, even if 持续Ping is unticked meanwhile.
                if (!isContinuousPingRunning)
                {
                    btnPing.Enabled = true;
                    btnPing.Text = "PING";
                }
            }
        }

        private void AppendPingResult(string text, Color color)
        {
            // Calls from a non-UI thread are re-run on the UI thread; awaits in this form resume
            // on the UI thread, so the usual path skips this.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(() => AppendPingResult(text, color)));
                return;
            }

            // The destination depends on the checkbox at call time, not on whether a loop runs, so
            // unticking it mid-run sends lines to the label.
            if (chkContinuousPing.Checked)
            {
                // 在持续Ping模式下，将结果追加到TextBox中
                pingResults.AppendLine(text);
                // The box is rewritten from the whole buffer each time, then the caret moves to
                // the end so the view scrolls to the newest line.
                txtPingResults.Text = pingResults.ToString();
                txtPingResults.SelectionStart = txtPingResults.Text.Length;
                txtPingResults.ScrollToCaret();
            }
            else
            {
                // 在单次Ping模式下，使用原有的显示方式
                lblResult.Text = text;
                lblResult.ForeColor = color;
            }
        }

        private void chkTopMost_CheckedChanged(object sender, EventArgs e)
        {
            TopMost = chkTopMost.Checked;
        }

        private async Task<(bool success, long latency, string message, string protocol)> PingPortAsync(string target)
        {
            // Default port used when the text carries no port that parses.
            int port = 80;
            bool isIPv6 = false;
            
            // Parse address and port
            if (target.StartsWith("[") && target.Contains("]:"))
            {
                // IPv6 with port format: [2001:db8::1]:8080
                isIPv6 = true;
                // Example: "[::1]:8080" gives ipv6End 4, port text "8080" and host "::1"; if the
                // port does not parse, target keeps its brackets and port stays 80.
                int ipv6End = target.IndexOf("]:");
                string portStr = target.Substring(ipv6End + 2);
                if (int.TryParse(portStr, out int ipv6Port))
                {
                    target = target.Substring(1, ipv6End - 1);
                    port = ipv6Port;
                }
            }
            else if (target.Contains(":"))
            {
                // Only exactly one colon counts as host:port; a bare address like 2001:db8::1
                // splits into more parts, so it goes to DNS whole with port 80.
                string[] parts = target.Split(':');
                if (parts.Length == 2 && int.TryParse(parts[1], out int customPort))
                {
                    target = parts[0];
                    port = customPort;
                }
            }
            
            try 
            {
                // Resolve IP address (support both IPv4 and IPv6)
                var addresses = await Dns.GetHostAddressesAsync(target);
                
                if (addresses.Length == 0)
                    return (false, 0, "无法解析目标地址", isIPv6 ? "IPv6" : "IPv4");
                
                // For IPv6 specific requests, ensure we get IPv6 address
                if (isIPv6 && !addresses.Any(ip => ip.AddressFamily == AddressFamily.InterNetworkV6))
                    return (false, 0, "DNS未返回IPv6地址", "IPv6");
                
                // Choose appropriate address based on target format and port
                var targetAddress = isIPv6 
                    ? addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetworkV6) ?? addresses[0]
                    : addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? addresses[0];

                // Timing starts after DNS resolution, so the latency covers only client creation
                // and the connect.
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                using (var tcpClient = new TcpClient(targetAddress.AddressFamily))
                {
                    var connectTask = tcpClient.ConnectAsync(targetAddress, port);
                    var timeoutTask = Task.Delay(2000); // 2 second timeout

                    // Whichever task finishes first decides; on timeout the using block disposes
                    // the client while the connect is still pending.
                    var completedTask = await Task.WhenAny(connectTask, timeoutTask);
                    stopwatch.Stop();

                    if (completedTask == timeoutTask)
                        return (false, 0, "连接超时(2秒)", targetAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4");

                    // A faulted connect wraps the socket error in an AggregateException, so the
                    // inner message is shown.
                    if (connectTask.IsFaulted)
                        return (false, 0, $"连接失败: {connectTask.Exception?.InnerException?.Message ?? "未知错误"}", 
                            targetAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4");

                    return (true, stopwatch.ElapsedMilliseconds, "连接成功", 
                        targetAddress.AddressFamily == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4");
                }
            }
            catch (SocketException sex) when (sex.SocketErrorCode == SocketError.AddressFamilyNotSupported)
            {
                // This error comes from creating a socket for an address family the system lacks,
                // so it is reported as IPv6.
                return (false, 0, "系统不支持IPv6协议", "IPv6");
            }
            catch (Exception ex)
            {
                return (false, 0, $"检测失败: {ex.Message}", isIPv6 ? "IPv6" : "IPv4");
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Cancels a running loop so it stops scheduling attempts once the form closes.
            cts?.Cancel();
            base.OnFormClosing(e);
        }

        private void chkContinuousPing_CheckedChanged(object sender, EventArgs e)
        {
            // Re-applies the top-most setting, then resizes the window to show or hide the results
            // box.
            TopMost = chkTopMost.Checked;
            if (chkContinuousPing.Checked)
            {
                // 当勾选持续Ping时，将窗口高度增加到371
                this.Height = 371;
            }
            else
            {
                // 当取消勾选时，恢复默认高度
                this.Height = DEFAULT_HEIGHT;
            }
        }
    }
}
