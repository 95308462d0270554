using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PortPingTool
{
    partial class Form1
    {
        private IContainer components = null;
        private Label label1;
        private TextBox txtTarget;
        private Button btnPing;
        private Label lblResult;
        private CheckBox chkTopMost;
        private CheckBox chkContinuousPing;
        private TextBox txtPingResults;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            label1 = new Label();
            txtTarget = new TextBox();
            btnPing = new Button();
            lblResult = new Label();
            chkTopMost = new CheckBox();
            chkContinuousPing = new CheckBox();
            txtPingResults = new TextBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 16);
            label1.Name = "label1";
            label1.Size = new Size(53, 12);
            label1.TabIndex = 0;
            label1.Text = "IP/域名:";
            // 
            // txtTarget
            // 
            txtTarget.Location = new Point(71, 13);
            txtTarget.Name = "txtTarget";
            txtTarget.Size = new Size(180, 21);
            txtTarget.TabIndex = 1;
            txtTarget.Text = "www.baidu.com:80";
            // 
            // btnPing
            // 
            btnPing.Location = new Point(257, 11);
            btnPing.Name = "btnPing";
            btnPing.Size = new Size(54, 23);
            btnPing.TabIndex = 2;
            btnPing.Text = "PING";
            btnPing.UseVisualStyleBackColor = true;
            btnPing.Click += btnPing_Click;
            // 
            // lblResult
            // 
            lblResult.AutoSize = true;
            lblResult.Location = new Point(13, 43);
            lblResult.Name = "lblResult";
            lblResult.Size = new Size(287, 24);
            lblResult.TabIndex = 3;
            lblResult.Text = "编辑框内容必须为\"ip:端口\"格式 如\"192.168.1.1:80\r\n\"或\"[IPv6地址]:端口";
            // 
            // chkTopMost
            // 
            chkTopMost.AutoSize = true;
            chkTopMost.Checked = true;
            chkTopMost.CheckState = CheckState.Checked;
            chkTopMost.Location = new Point(228, 70);
            chkTopMost.Name = "chkTopMost";
            chkTopMost.Size = new Size(72, 16);
            chkTopMost.TabIndex = 4;
            chkTopMost.Text = "前端显示";
            chkTopMost.UseVisualStyleBackColor = true;
            chkTopMost.CheckedChanged += chkTopMost_CheckedChanged;
            // 
            // chkContinuousPing
            // 
            chkContinuousPing.AutoSize = true;
            chkContinuousPing.Location = new Point(15, 70);
            chkContinuousPing.Name = "chkContinuousPing";
            chkContinuousPing.Size = new Size(72, 16);
            chkContinuousPing.TabIndex = 5;
            chkContinuousPing.Text = "持续Ping";
            chkContinuousPing.UseVisualStyleBackColor = true;
            chkContinuousPing.CheckedChanged += chkContinuousPing_CheckedChanged;
            // 
            // txtPingResults
            // 
            txtPingResults.Location = new Point(15, 92);
            txtPingResults.Multiline = true;
            txtPingResults.Name = "txtPingResults";
            txtPingResults.ReadOnly = true;
            txtPingResults.ScrollBars = ScrollBars.Vertical;
            txtPingResults.Size = new Size(296, 228);
            txtPingResults.TabIndex = 6;
            // 
            // Form1
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(323, 92);
            Controls.Add(txtPingResults);
            Controls.Add(chkContinuousPing);
            Controls.Add(chkTopMost);
            Controls.Add(lblResult);
            Controls.Add(btnPing);
            Controls.Add(txtTarget);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "端口延迟检测工具";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
