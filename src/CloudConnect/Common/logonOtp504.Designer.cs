namespace CloudConnect.Common
{
    partial class logonOtp504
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
            this.button1 = new System.Windows.Forms.Button();
            this.TextBoxAuxpassword = new System.Windows.Forms.TextBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.labelOTP = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button1.Location = new System.Drawing.Point(239, 122);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(73, 31);
            this.button1.TabIndex = 4;
            this.button1.Text = "ok";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // TextBoxAuxpassword
            // 
            this.TextBoxAuxpassword.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.TextBoxAuxpassword.Location = new System.Drawing.Point(165, 87);
            this.TextBoxAuxpassword.Name = "TextBoxAuxpassword";
            this.TextBoxAuxpassword.Size = new System.Drawing.Size(147, 22);
            this.TextBoxAuxpassword.TabIndex = 5;
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImage = global::CloudConnect.Common.Properties.Resources.otp;
            this.pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.pictureBox2.Location = new System.Drawing.Point(12, 12);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(138, 141);
            this.pictureBox2.TabIndex = 7;
            this.pictureBox2.TabStop = false;
            // 
            // labelOTP
            // 
            this.labelOTP.Font = new System.Drawing.Font("PMingLiU", 12F);
            this.labelOTP.Location = new System.Drawing.Point(163, 22);
            this.labelOTP.Name = "labelOTP";
            this.labelOTP.Size = new System.Drawing.Size(149, 53);
            this.labelOTP.TabIndex = 8;
            this.labelOTP.Text = "Please input the One Time Password";
            // 
            // logonOtp504
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(328, 165);
            this.Controls.Add(this.labelOTP);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.TextBoxAuxpassword);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "logonOtp504";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "logonForm";
            this.Load += new System.EventHandler(this.logonOtp504_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox TextBoxAuxpassword;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.Label labelOTP;
    }
}
