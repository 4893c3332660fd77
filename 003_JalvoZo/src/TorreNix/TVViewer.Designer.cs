namespace TorreNix
{
    partial class TVViewer
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TVViewer));
            this.processViewer = new System.Diagnostics.Process();
            this.timerCapture = new System.Windows.Forms.Timer(this.components);
            this.picNoSignal = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picNoSignal)).BeginInit();
            this.SuspendLayout();
            // 
            // processViewer
            // 
            this.processViewer.EnableRaisingEvents = true;
            this.processViewer.StartInfo.Domain = "";
            this.processViewer.StartInfo.LoadUserProfile = false;
            this.processViewer.StartInfo.Password = null;
            this.processViewer.StartInfo.StandardErrorEncoding = null;
            this.processViewer.StartInfo.StandardOutputEncoding = null;
            this.processViewer.StartInfo.UserName = "";
            this.processViewer.StartInfo.UseShellExecute = false;
            this.processViewer.SynchronizingObject = this;
            this.processViewer.Exited += new System.EventHandler(this.processViewer_Exited);
            // 
            // timerCapture
            // 
            this.timerCapture.Tick += new System.EventHandler(this.timerCapture_Tick);
            // 
            // picNoSignal
            // 
            this.picNoSignal.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picNoSignal.Image = ((System.Drawing.Image)(resources.GetObject("picNoSignal.Image")));
            this.picNoSignal.Location = new System.Drawing.Point(0, 0);
            this.picNoSignal.Name = "picNoSignal";
            this.picNoSignal.Size = new System.Drawing.Size(150, 150);
            this.picNoSignal.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picNoSignal.TabIndex = 0;
            this.picNoSignal.TabStop = false;
            this.picNoSignal.Visible = false;
            // 
            // TVViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.picNoSignal);
            this.Name = "TVViewer";
            this.Load += new System.EventHandler(this.TVViewer_Load);
            this.SizeChanged += new System.EventHandler(this.TVViewer_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.picNoSignal)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Diagnostics.Process processViewer;
        private System.Windows.Forms.Timer timerCapture;
        private System.Windows.Forms.PictureBox picNoSignal;
    }
}
