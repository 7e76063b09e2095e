namespace WebKitPDFTester.Net.Worker
{
    partial class WebKitPDFCreactiveXForm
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WebKitPDFCreactiveXForm));
            this.axPDFCreactiveX1 = new AxACPDFCREACTIVEX.AxPDFCreactiveX();
            ((System.ComponentModel.ISupportInitialize)(this.axPDFCreactiveX1)).BeginInit();
            this.SuspendLayout();
            // 
            // axPDFCreactiveX1
            // 
            this.axPDFCreactiveX1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.axPDFCreactiveX1.Enabled = true;
            this.axPDFCreactiveX1.Location = new System.Drawing.Point(-1, 0);
            this.axPDFCreactiveX1.Name = "axPDFCreactiveX1";
            this.axPDFCreactiveX1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axPDFCreactiveX1.OcxState")));
            this.axPDFCreactiveX1.Size = new System.Drawing.Size(997, 677);
            this.axPDFCreactiveX1.TabIndex = 0;
            // 
            // WebKitPDFCreactiveXForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(996, 680);
            this.Controls.Add(this.axPDFCreactiveX1);
            this.Name = "WebKitPDFCreactiveXForm";
            this.Text = "WebKitPDFCreactiveXForm";
            this.Load += new System.EventHandler(this.WebKitPDFCreactiveXForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axPDFCreactiveX1)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private AxACPDFCREACTIVEX.AxPDFCreactiveX axPDFCreactiveX1;
    }
}
