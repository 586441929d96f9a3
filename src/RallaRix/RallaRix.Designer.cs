namespace RallaRix
{
    partial class RallaRix
    {
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.deviceComboBox = new System.Windows.Forms.ComboBox();
            this.StartButton = new System.Windows.Forms.Button();
            this.ReadButton = new System.Windows.Forms.Button();
            this.WriteButton = new System.Windows.Forms.Button();
            this.statusLabel = new System.Windows.Forms.Label();
            this.hintLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.itemInfoLabel = new System.Windows.Forms.Label();
            this.footerLabel = new System.Windows.Forms.Label();
            this.alwaysOnTopCheckBox = new System.Windows.Forms.CheckBox();
            this.serviceLink = new System.Windows.Forms.LinkLabel();
            this.siteLink = new System.Windows.Forms.LinkLabel();
            this.helpBrowser = new System.Windows.Forms.WebBrowser();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            this.pollTimer = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // deviceComboBox
            // 
            this.deviceComboBox.BackColor = System.Drawing.SystemColors.Window;
            this.deviceComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.deviceComboBox.ForeColor = System.Drawing.SystemColors.WindowText;
            this.deviceComboBox.FormattingEnabled = true;
            this.deviceComboBox.ItemHeight = 15;
            this.deviceComboBox.Location = new System.Drawing.Point(4, 4);
            this.deviceComboBox.Name = "deviceComboBox";
            this.deviceComboBox.Size = new System.Drawing.Size(276, 21);
            this.deviceComboBox.TabIndex = 0;
            this.deviceComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawItem);
            this.deviceComboBox.SelectedIndexChanged += new System.EventHandler(this.UpdateButtonStates);
            this.deviceComboBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.OnKeyPress);
            this.deviceComboBox.DropDownClosed += new System.EventHandler(this.InvokeOnUiThread);
            // 
            // StartButton
            // 
            this.StartButton.Location = new System.Drawing.Point(4, 29);
            this.StartButton.Name = "StartButton";
            this.StartButton.Size = new System.Drawing.Size(88, 23);
            this.StartButton.TabIndex = 1;
            this.StartButton.Text = StringResources.StringLookup.GetString(14702);
            this.StartButton.UseVisualStyleBackColor = true;
            this.StartButton.Click += new System.EventHandler(this.OnConnectClicked);
            // 
            // ReadButton
            // 
            this.ReadButton.Location = new System.Drawing.Point(98, 29);
            this.ReadButton.Name = "ReadButton";
            this.ReadButton.Size = new System.Drawing.Size(88, 23);
            this.ReadButton.TabIndex = 2;
            this.ReadButton.Text = "Read";
            this.ReadButton.UseVisualStyleBackColor = true;
            this.ReadButton.Click += new System.EventHandler(this.OnReadClick);
            // 
            // WriteButton
            // 
            this.WriteButton.Location = new System.Drawing.Point(192, 29);
            this.WriteButton.Name = "WriteButton";
            this.WriteButton.Size = new System.Drawing.Size(88, 23);
            this.WriteButton.TabIndex = 3;
            this.WriteButton.Text = "Write";
            this.WriteButton.UseVisualStyleBackColor = true;
            this.WriteButton.Click += new System.EventHandler(this.OnWriteClick);
            // 
            // statusLabel
            // 
            this.statusLabel.Location = new System.Drawing.Point(4, 55);
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(180, 15);
            this.statusLabel.TabIndex = 4;
            this.statusLabel.Text = "n/a";
            // 
            // hintLabel
            // 
            this.hintLabel.Location = new System.Drawing.Point(190, 55);
            this.hintLabel.Name = "hintLabel";
            this.hintLabel.Size = new System.Drawing.Size(90, 15);
            this.hintLabel.TabIndex = 5;
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(4, 70);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(276, 8);
            this.progressBar.TabIndex = 6;
            // 
            // itemInfoLabel
            // 
            this.itemInfoLabel.Location = new System.Drawing.Point(4, 79);
            this.itemInfoLabel.Name = "itemInfoLabel";
            this.itemInfoLabel.Size = new System.Drawing.Size(276, 15);
            this.itemInfoLabel.TabIndex = 7;
            // 
            // footerLabel
            // 
            this.footerLabel.Location = new System.Drawing.Point(4, 94);
            this.footerLabel.Name = "footerLabel";
            this.footerLabel.Size = new System.Drawing.Size(276, 15);
            this.footerLabel.TabIndex = 8;
            // 
            // alwaysOnTopCheckBox
            // 
            this.alwaysOnTopCheckBox.AutoSize = true;
            this.alwaysOnTopCheckBox.Location = new System.Drawing.Point(4, 109);
            this.alwaysOnTopCheckBox.Name = "alwaysOnTopCheckBox";
            this.alwaysOnTopCheckBox.Size = new System.Drawing.Size(96, 17);
            this.alwaysOnTopCheckBox.TabIndex = 9;
            this.alwaysOnTopCheckBox.Text = "Always on top";
            this.alwaysOnTopCheckBox.UseVisualStyleBackColor = true;
            this.alwaysOnTopCheckBox.CheckedChanged += new System.EventHandler(this.OnCheckBoxChanged);
            // 
            // serviceLink
            // 
            this.serviceLink.AutoSize = true;
            this.serviceLink.Location = new System.Drawing.Point(110, 111);
            this.serviceLink.Name = "serviceLink";
            this.serviceLink.Size = new System.Drawing.Size(43, 13);
            this.serviceLink.TabIndex = 10;
            this.serviceLink.TabStop = true;
            this.serviceLink.Text = "Service";
            this.serviceLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnLinkClicked);
            // 
            // siteLink
            // 
            this.siteLink.AutoSize = true;
            this.siteLink.Location = new System.Drawing.Point(172, 111);
            this.siteLink.Name = "siteLink";
            this.siteLink.Size = new System.Drawing.Size(101, 13);
            this.siteLink.TabIndex = 11;
            this.siteLink.TabStop = true;
            this.siteLink.Text = "Show online manual";
            this.siteLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnManualLinkClicked);
            // 
            // helpBrowser
            // 
            this.helpBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.helpBrowser.Location = new System.Drawing.Point(4, 130);
            this.helpBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.helpBrowser.Name = "helpBrowser";
            this.helpBrowser.Size = new System.Drawing.Size(276, 20);
            this.helpBrowser.TabIndex = 12;
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "bin";
            this.openFileDialog.Filter = "Binary file (*.bin)|*.bin|All files (*.*)|*.*";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "bin";
            this.saveFileDialog.Filter = "Binary file (*.bin)|*.bin|All files (*.*)|*.*";
            // 
            // pollTimer
            // 
            this.pollTimer.Interval = 1000;
            this.pollTimer.Tick += new System.EventHandler(this.OnTimerTick);
            // 
            // RallaRix
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(284, 126);
            this.Controls.Add(this.deviceComboBox);
            this.Controls.Add(this.StartButton);
            this.Controls.Add(this.ReadButton);
            this.Controls.Add(this.WriteButton);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.hintLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.itemInfoLabel);
            this.Controls.Add(this.footerLabel);
            this.Controls.Add(this.alwaysOnTopCheckBox);
            this.Controls.Add(this.serviceLink);
            this.Controls.Add(this.siteLink);
            this.Controls.Add(this.helpBrowser);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RallaRix";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
