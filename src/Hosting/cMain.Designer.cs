namespace Hosting
{
    partial class cMain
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(cMain));
            this.btnMinimiseWindow = new System.Windows.Forms.Button();
            this.btnCloseWindow = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.picUpdating = new System.Windows.Forms.PictureBox();
            this.pbCurrent = new System.Windows.Forms.ProgressBar();
            this.pbOverall = new System.Windows.Forms.ProgressBar();
            this.browser = new System.Windows.Forms.WebBrowser();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblETA = new System.Windows.Forms.Label();
            this.ETATimer = new System.Windows.Forms.Timer(this.components);
            this.btnTestbutton1 = new System.Windows.Forms.Button();
            this.lblTest = new System.Windows.Forms.Label();
            this.btnRepair = new System.Windows.Forms.Button();
            this.btnLanguage = new System.Windows.Forms.Button();
            this.btnOptions = new System.Windows.Forms.Button();
            this.pbSkinCurrent = new cProgressBar();
            this.pbSkinOverall = new cProgressBar();
            this.btnRegion = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picUpdating)).BeginInit();
            this.SuspendLayout();
            // 
            // btnMinimiseWindow
            // 
            this.btnMinimiseWindow.FlatAppearance.BorderSize = 0;
            this.btnMinimiseWindow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMinimiseWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnMinimiseWindow.Location = new System.Drawing.Point(478, 0);
            this.btnMinimiseWindow.Name = "btnMinimiseWindow";
            this.btnMinimiseWindow.Size = new System.Drawing.Size(31, 25);
            this.btnMinimiseWindow.TabIndex = 11;
            this.btnMinimiseWindow.TabStop = false;
            this.btnMinimiseWindow.Text = "M";
            this.btnMinimiseWindow.UseVisualStyleBackColor = true;
            this.btnMinimiseWindow.Click += new System.EventHandler(this.btnMinimize_Click);
            this.btnMinimiseWindow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnMinimizeWindow_MouseDown);
            this.btnMinimiseWindow.MouseEnter += new System.EventHandler(this.btnMinimizeWindow_MouseEnter);
            this.btnMinimiseWindow.MouseLeave += new System.EventHandler(this.btnMinimizeWindow_MouseLeave);
            this.btnMinimiseWindow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnMinimizeWindow_MouseUp);
            // 
            // btnCloseWindow
            // 
            this.btnCloseWindow.FlatAppearance.BorderSize = 0;
            this.btnCloseWindow.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCloseWindow.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnCloseWindow.Location = new System.Drawing.Point(509, 0);
            this.btnCloseWindow.Name = "btnCloseWindow";
            this.btnCloseWindow.Size = new System.Drawing.Size(31, 25);
            this.btnCloseWindow.TabIndex = 12;
            this.btnCloseWindow.TabStop = false;
            this.btnCloseWindow.Text = "X";
            this.btnCloseWindow.UseVisualStyleBackColor = true;
            this.btnCloseWindow.Click += new System.EventHandler(this.btnClose_Click);
            this.btnCloseWindow.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnCloseWindow_MouseDown);
            this.btnCloseWindow.MouseEnter += new System.EventHandler(this.btnCloseWindow_MouseEnter);
            this.btnCloseWindow.MouseLeave += new System.EventHandler(this.btnCloseWindow_MouseLeave);
            this.btnCloseWindow.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnCloseWindow_MouseUp);
            // 
            // btnStart
            // 
            this.btnStart.FlatAppearance.BorderSize = 0;
            this.btnStart.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnStart.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnStart.Location = new System.Drawing.Point(407, 54);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(114, 33);
            this.btnStart.TabIndex = 0;
            this.btnStart.Text = "S";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            this.btnStart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnStart_MouseDown);
            this.btnStart.MouseEnter += new System.EventHandler(this.btnStart_MouseEnter);
            this.btnStart.MouseLeave += new System.EventHandler(this.btnStart_MouseLeave);
            this.btnStart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnStart_MouseUp);
            // 
            // picUpdating
            // 
            this.picUpdating.BackColor = System.Drawing.Color.Transparent;
            this.picUpdating.Location = new System.Drawing.Point(405, 66);
            this.picUpdating.Name = "picUpdating";
            this.picUpdating.Size = new System.Drawing.Size(0, 0);
            this.picUpdating.TabIndex = 28;
            this.picUpdating.TabStop = false;
            // 
            // pbCurrent
            // 
            this.pbCurrent.BackColor = System.Drawing.Color.Black;
            this.pbCurrent.ForeColor = System.Drawing.Color.Black;
            this.pbCurrent.Location = new System.Drawing.Point(12, 54);
            this.pbCurrent.Name = "pbCurrent";
            this.pbCurrent.Size = new System.Drawing.Size(378, 13);
            this.pbCurrent.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbCurrent.TabIndex = 10;
            // 
            // pbOverall
            // 
            this.pbOverall.BackColor = System.Drawing.Color.Black;
            this.pbOverall.ForeColor = System.Drawing.Color.Transparent;
            this.pbOverall.Location = new System.Drawing.Point(12, 70);
            this.pbOverall.Name = "pbOverall";
            this.pbOverall.Size = new System.Drawing.Size(378, 17);
            this.pbOverall.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pbOverall.TabIndex = 11;
            // 
            // browser
            // 
            this.browser.Location = new System.Drawing.Point(-1, 162);
            this.browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(541, 288);
            this.browser.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.AutoEllipsis = true;
            this.lblStatus.BackColor = System.Drawing.Color.Transparent;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.lblStatus.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblStatus.Location = new System.Drawing.Point(22, 120);
            this.lblStatus.Margin = new System.Windows.Forms.Padding(0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(398, 12);
            this.lblStatus.TabIndex = 10;
            this.lblStatus.Text = "Status";
            // 
            // lblETA
            // 
            this.lblETA.AutoEllipsis = true;
            this.lblETA.AutoSize = true;
            this.lblETA.BackColor = System.Drawing.Color.Transparent;
            this.lblETA.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.lblETA.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblETA.Location = new System.Drawing.Point(22, 104);
            this.lblETA.Margin = new System.Windows.Forms.Padding(0);
            this.lblETA.Name = "lblETA";
            this.lblETA.Size = new System.Drawing.Size(19, 12);
            this.lblETA.TabIndex = 8;
            this.lblETA.Text = "Eta";
            // 
            // ETATimer
            // 
            this.ETATimer.Tick += new System.EventHandler(this.ETATimer_Tick);
            // 
            // btnTestbutton1
            // 
            this.btnTestbutton1.BackColor = System.Drawing.Color.Gray;
            this.btnTestbutton1.FlatAppearance.BorderSize = 0;
            this.btnTestbutton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnTestbutton1.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnTestbutton1.Location = new System.Drawing.Point(25, 25);
            this.btnTestbutton1.Name = "btnTestbutton1";
            this.btnTestbutton1.Size = new System.Drawing.Size(17, 20);
            this.btnTestbutton1.TabIndex = 29;
            this.btnTestbutton1.Text = "TestButton1_Debug";
            this.btnTestbutton1.UseVisualStyleBackColor = false;
            this.btnTestbutton1.Visible = false;
            // 
            // lblTest
            // 
            this.lblTest.AutoSize = true;
            this.lblTest.BackColor = System.Drawing.Color.Transparent;
            this.lblTest.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.lblTest.ForeColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblTest.Location = new System.Drawing.Point(48, 29);
            this.lblTest.Name = "lblTest";
            this.lblTest.Size = new System.Drawing.Size(61, 14);
            this.lblTest.TabIndex = 30;
            this.lblTest.Text = "lblTest_Debug";
            this.lblTest.UseCompatibleTextRendering = true;
            this.lblTest.Visible = false;
            // 
            // btnRepair
            // 
            this.btnRepair.AutoSize = true;
            this.btnRepair.BackColor = System.Drawing.Color.Gray;
            this.btnRepair.FlatAppearance.BorderSize = 0;
            this.btnRepair.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRepair.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnRepair.ForeColor = System.Drawing.Color.Transparent;
            this.btnRepair.Location = new System.Drawing.Point(369, 456);
            this.btnRepair.Name = "btnRepair";
            this.btnRepair.Size = new System.Drawing.Size(98, 26);
            this.btnRepair.TabIndex = 6;
            this.btnRepair.Text = "Repair";
            this.btnRepair.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnRepair.UseVisualStyleBackColor = false;
            this.btnRepair.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnRepair_MouseDown);
            this.btnRepair.MouseEnter += new System.EventHandler(this.btnRepair_MouseEnter);
            this.btnRepair.MouseLeave += new System.EventHandler(this.btnRepair_MouseLeave);
            this.btnRepair.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnRepair_MouseUp);
            // 
            // btnLanguage
            // 
            this.btnLanguage.AutoSize = true;
            this.btnLanguage.BackColor = System.Drawing.Color.Gray;
            this.btnLanguage.FlatAppearance.BorderSize = 0;
            this.btnLanguage.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnLanguage.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnLanguage.ForeColor = System.Drawing.Color.Transparent;
            this.btnLanguage.Location = new System.Drawing.Point(131, 456);
            this.btnLanguage.Name = "btnLanguage";
            this.btnLanguage.Size = new System.Drawing.Size(98, 26);
            this.btnLanguage.TabIndex = 7;
            this.btnLanguage.Text = "Language";
            this.btnLanguage.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnLanguage.UseVisualStyleBackColor = false;
            this.btnLanguage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnLanguage_MouseDown);
            this.btnLanguage.MouseEnter += new System.EventHandler(this.btnLanguage_MouseEnter);
            this.btnLanguage.MouseLeave += new System.EventHandler(this.btnLanguage_MouseLeave);
            this.btnLanguage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnLanguage_MouseUp);
            // 
            // btnOptions
            // 
            this.btnOptions.AutoSize = true;
            this.btnOptions.BackColor = System.Drawing.Color.Gray;
            this.btnOptions.FlatAppearance.BorderSize = 0;
            this.btnOptions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOptions.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnOptions.ForeColor = System.Drawing.Color.Transparent;
            this.btnOptions.Location = new System.Drawing.Point(12, 456);
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(98, 26);
            this.btnOptions.TabIndex = 7;
            this.btnOptions.Text = "Option";
            this.btnOptions.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnOptions.UseVisualStyleBackColor = false;
            this.btnOptions.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnOptions_MouseDown);
            this.btnOptions.MouseEnter += new System.EventHandler(this.btnOptions_MouseEnter);
            this.btnOptions.MouseLeave += new System.EventHandler(this.btnOptions_MouseLeave);
            this.btnOptions.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnOptions_MouseUp);
            // 
            // pbSkinCurrent
            // 
            this.pbSkinCurrent.BackColor = System.Drawing.Color.Black;
            this.pbSkinCurrent.ForeColor = System.Drawing.Color.Transparent;
            this.pbSkinCurrent.Location = new System.Drawing.Point(12, 54);
            this.pbSkinCurrent.Maximum = ((long)(0));
            this.pbSkinCurrent.Name = "pbSkinCurrent";
            this.pbSkinCurrent.Size = new System.Drawing.Size(378, 13);
            this.pbSkinCurrent.TabIndex = 4;
            this.pbSkinCurrent.TabStop = false;
            this.pbSkinCurrent.Value = ((long)(0));
            // 
            // pbSkinOverall
            // 
            this.pbSkinOverall.BackColor = System.Drawing.Color.Black;
            this.pbSkinOverall.ForeColor = System.Drawing.Color.Transparent;
            this.pbSkinOverall.Location = new System.Drawing.Point(12, 70);
            this.pbSkinOverall.Maximum = ((long)(0));
            this.pbSkinOverall.Name = "pbSkinOverall";
            this.pbSkinOverall.Size = new System.Drawing.Size(378, 17);
            this.pbSkinOverall.TabIndex = 5;
            this.pbSkinOverall.TabStop = false;
            this.pbSkinOverall.Value = ((long)(0));
            // 
            // btnRegion
            // 
            this.btnRegion.AutoSize = true;
            this.btnRegion.BackColor = System.Drawing.Color.Gray;
            this.btnRegion.FlatAppearance.BorderSize = 0;
            this.btnRegion.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRegion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F);
            this.btnRegion.ForeColor = System.Drawing.Color.Transparent;
            this.btnRegion.Location = new System.Drawing.Point(250, 456);
            this.btnRegion.Name = "btnRegion";
            this.btnRegion.Size = new System.Drawing.Size(98, 26);
            this.btnRegion.TabIndex = 7;
            this.btnRegion.Text = "Region";
            this.btnRegion.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnRegion.UseVisualStyleBackColor = false;
            this.btnRegion.Visible = false;
            this.btnRegion.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btnRegion_MouseDown);
            this.btnRegion.MouseEnter += new System.EventHandler(this.btnRegion_MouseEnter);
            this.btnRegion.MouseLeave += new System.EventHandler(this.btnRegion_MouseLeave);
            this.btnRegion.MouseUp += new System.Windows.Forms.MouseEventHandler(this.btnRegion_MouseUp);
            // 
            // cMain
            // 
            this.AcceptButton = this.btnStart;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.Silver;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(539, 476);
            this.Controls.Add(this.btnRepair);
            this.Controls.Add(this.btnRegion);
            this.Controls.Add(this.btnLanguage);
            this.Controls.Add(this.btnOptions);
            this.Controls.Add(this.lblTest);
            this.Controls.Add(this.btnTestbutton1);
            this.Controls.Add(this.btnMinimiseWindow);
            this.Controls.Add(this.btnCloseWindow);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.picUpdating);
            this.Controls.Add(this.pbCurrent);
            this.Controls.Add(this.pbSkinCurrent);
            this.Controls.Add(this.pbOverall);
            this.Controls.Add(this.pbSkinOverall);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblETA);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "cMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "SHG_Launcher";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormClose);
            this.Load += new System.EventHandler(this.FormLoad);
            this.Shown += new System.EventHandler(this.cMain_Shown);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.frmMain_MouseUp);
            this.Move += new System.EventHandler(this.frmMain_Move);
            ((System.ComponentModel.ISupportInitialize)(this.picUpdating)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnMinimiseWindow;
        private System.Windows.Forms.Button btnCloseWindow;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.PictureBox picUpdating;
        private System.Windows.Forms.ProgressBar pbCurrent;
        private cProgressBar pbSkinCurrent;
        private System.Windows.Forms.ProgressBar pbOverall;
        private cProgressBar pbSkinOverall;
        private System.Windows.Forms.WebBrowser browser;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblETA;
        private System.Windows.Forms.Timer ETATimer;
        private System.Windows.Forms.Button btnTestbutton1;
        private System.Windows.Forms.Label lblTest;
        private System.Windows.Forms.Button btnRepair;
        private System.Windows.Forms.Button btnLanguage;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.Button btnRegion;
    }
}
