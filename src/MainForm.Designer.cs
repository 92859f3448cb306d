using System.Windows.Forms;

namespace StreamRecorders2
{
    partial class MainForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private Button btnAdd;
        private Button btnSettings;
        private Button btnAbout;
        private FlowLayoutPanel pnlChannels;
        private Panel panel1;

        private void InitializeComponent()
        {
            btnAdd = new Button();
            btnSettings = new Button();
            btnAbout = new Button();
            pnlChannels = new FlowLayoutPanel();
            panel1 = new Panel();
            panel1.SuspendLayout();
            SuspendLayout();
            // 
            // btnAdd
            // 
            btnAdd.Location = new System.Drawing.Point(3, 9);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(101, 23);
            btnAdd.TabIndex = 0;
            btnAdd.Text = "Add channel";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += btnAdd_Click;
            // 
            // btnSettings
            // 
            btnSettings.Location = new System.Drawing.Point(110, 9);
            btnSettings.Name = "btnSettings";
            btnSettings.Size = new System.Drawing.Size(104, 23);
            btnSettings.TabIndex = 1;
            btnSettings.Text = "Settings";
            btnSettings.UseVisualStyleBackColor = true;
            btnSettings.Click += btnSettings_Click;
            // 
            // btnAbout
            // 
            btnAbout.Location = new System.Drawing.Point(220, 9);
            btnAbout.Name = "btnAbout";
            btnAbout.Size = new System.Drawing.Size(75, 23);
            btnAbout.TabIndex = 2;
            btnAbout.Text = "About";
            btnAbout.UseVisualStyleBackColor = true;
            btnAbout.Click += btnAbout_Click;
            // 
            // pnlChannels
            // 
            pnlChannels.AutoScroll = true;
            pnlChannels.Dock = DockStyle.Fill;
            pnlChannels.Location = new System.Drawing.Point(0, 41);
            pnlChannels.Name = "pnlChannels";
            pnlChannels.Size = new System.Drawing.Size(1040, 536);
            pnlChannels.TabIndex = 3;
            // 
            // panel1
            // 
            panel1.Controls.Add(btnAbout);
            panel1.Controls.Add(btnSettings);
            panel1.Controls.Add(btnAdd);
            panel1.Dock = DockStyle.Top;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(1040, 41);
            panel1.TabIndex = 4;
            // 
            // MainForm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new System.Drawing.Size(1040, 577);
            Controls.Add(pnlChannels);
            Controls.Add(panel1);
            Name = "MainForm";
            Text = "StreamRecorder2";
            panel1.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion
    }
}
