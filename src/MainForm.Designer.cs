using LorlaTec.Properties;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace LorlaTec
{
    partial class MainForm
    {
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
            this.label1 = new Label();
            this.label_Java_Status = new Label();
            this.label2 = new Label();
            this.label_Rom_Path = new Label();
            this.button_Browse_RomPath = new Button();
            this.romPathBrowserDialog = new FolderBrowserDialog();
            this.button_Start_DeOdex = new Button();
            this.backgroundDeOdexWorker = new BackgroundWorker();
            this.logListBox = new ListBox();
            this.pictureBox1 = new PictureBox();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(15, 179);
            this.label1.Name = "label1";
            this.label1.Size = new Size(88, 19);
            this.label1.TabIndex = 0;
            this.label1.Text = "Java Check: ";
            this.label_Java_Status.AutoSize = true;
            this.label_Java_Status.Font = new Font("Calibri", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label_Java_Status.ForeColor = SystemColors.WindowText;
            this.label_Java_Status.Location = new Point(109, 179);
            this.label_Java_Status.Name = "label_Java_Status";
            this.label_Java_Status.Size = new Size(52, 19);
            this.label_Java_Status.TabIndex = 1;
            this.label_Java_Status.Text = "Status";
            this.label2.AutoSize = true;
            this.label2.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label2.Location = new Point(12, 207);
            this.label2.Name = "label2";
            this.label2.Size = new Size(79, 19);
            this.label2.TabIndex = 2;
            this.label2.Text = "Rom Path: ";
            this.label_Rom_Path.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label_Rom_Path.Location = new Point(109, 207);
            this.label_Rom_Path.Name = "label_Rom_Path";
            this.label_Rom_Path.Size = new Size(521, 24);
            this.label_Rom_Path.TabIndex = 3;
            this.label_Rom_Path.Text = "Select Rom Folder";
            this.button_Browse_RomPath.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.button_Browse_RomPath.Location = new Point(636, 201);
            this.button_Browse_RomPath.Name = "button_Browse_RomPath";
            this.button_Browse_RomPath.Size = new Size(106, 30);
            this.button_Browse_RomPath.TabIndex = 4;
            this.button_Browse_RomPath.Text = "Browse";
            this.button_Browse_RomPath.UseVisualStyleBackColor = true;
            this.button_Browse_RomPath.Click += new System.EventHandler(this.button_Browse_RomPath_Click);
            this.button_Start_DeOdex.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.button_Start_DeOdex.Location = new Point(16, 241);
            this.button_Start_DeOdex.Name = "button_Start_DeOdex";
            this.button_Start_DeOdex.Size = new Size(143, 30);
            this.button_Start_DeOdex.TabIndex = 5;
            this.button_Start_DeOdex.Text = "Start Process";
            this.button_Start_DeOdex.UseVisualStyleBackColor = true;
            this.button_Start_DeOdex.Click += new System.EventHandler(this.button_Start_DeOdex_Click);
            this.backgroundDeOdexWorker.WorkerReportsProgress = true;
            this.backgroundDeOdexWorker.WorkerSupportsCancellation = true;
            this.backgroundDeOdexWorker.DoWork += new DoWorkEventHandler(this.backgroundDeOdexWorker_DoWork);
            this.backgroundDeOdexWorker.ProgressChanged += new ProgressChangedEventHandler(this.backgroundDeOdexWorker_ProgressChanged);
            this.backgroundDeOdexWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundDeOdexWorker_RunWorkerCompleted);
            this.logListBox.Font = new Font("Calibri", 12f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.logListBox.FormattingEnabled = true;
            this.logListBox.ItemHeight = 19;
            this.logListBox.Location = new Point(190, 241);
            this.logListBox.Name = "logListBox";
            this.logListBox.Size = new Size(552, 213);
            this.logListBox.TabIndex = 6;
            this.pictureBox1.BackgroundImage = Resources.LBDBannerSM;
            this.pictureBox1.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new Point(2, 1);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(750, 166);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(754, 468);
            base.Controls.Add(this.pictureBox1);
            base.Controls.Add(this.logListBox);
            base.Controls.Add(this.button_Start_DeOdex);
            base.Controls.Add(this.button_Browse_RomPath);
            base.Controls.Add(this.label_Rom_Path);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label_Java_Status);
            base.Controls.Add(this.label1);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.Name = "MainForm";
            this.Text = "CysaRio Lollipop Batch Deodexer V2.3";
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
