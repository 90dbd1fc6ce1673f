/*
 * Windows Forms tool window for a USB tag reader. On Load it creates a usbReader bound to this
 * form and subscribes to its NewTagScanned event, which adds scanned tags to the top of a list.
 * Buttons start and stop continuous scanning, read one tag into a text box, or write a new tag
 * number over the one shown. Closing the window disconnects the reader and calls startReaders on
 * the main form that was passed to the constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PelvoRa
{
    public class stixTag
    {
        public stixTag(string epc = "")
        {
            this.epc = epc;
        }

        public string epc { get; set; }

        /// <summary>
        /// Set when the object is constructed; ToString shows it as a long time before the epc,
        /// separated by two spaces.
        /// </summary>
        public DateTime Cached = DateTime.Now;

        public override string ToString()
        {
            return Cached.ToLongTimeString() + "  " + epc;
        }
    }


    /// <summary>
    /// Summary description for USBTagTools.
    /// </summary>
    public class USBTagTools : System.Windows.Forms.Form
    {
        private usbReader stix;
        private Form1 mainForm;

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btn_ClearList;
        private System.Windows.Forms.Button btn_StopReading;
        private System.Windows.Forms.Button btn_StartReading;
        private System.Windows.Forms.ListBox lbx_ScannedTags;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button btn_WriteTag;
        private System.Windows.Forms.Button btn_ReadTag;
        private System.Windows.Forms.TextBox tbx_NewTag;
        private System.Windows.Forms.TextBox tbx_CurrentTag;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private Label lbl_WriteResult;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public USBTagTools(Form1 mainForm)
        {
            // Required for Windows Form Designer support
            this.InitializeComponent();
            this.mainForm = mainForm;

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(USBTagTools));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbx_ScannedTags = new System.Windows.Forms.ListBox();
            this.btn_ClearList = new System.Windows.Forms.Button();
            this.btn_StopReading = new System.Windows.Forms.Button();
            this.btn_StartReading = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lbl_WriteResult = new System.Windows.Forms.Label();
            this.btn_WriteTag = new System.Windows.Forms.Button();
            this.btn_ReadTag = new System.Windows.Forms.Button();
            this.tbx_NewTag = new System.Windows.Forms.TextBox();
            this.tbx_CurrentTag = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lbx_ScannedTags);
            this.groupBox1.Controls.Add(this.btn_ClearList);
            this.groupBox1.Controls.Add(this.btn_StopReading);
            this.groupBox1.Controls.Add(this.btn_StartReading);
            this.groupBox1.Location = new System.Drawing.Point(17, 16);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox1.Size = new System.Drawing.Size(567, 201);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Read Some Tags";
            // 
            // lbx_ScannedTags
            // 
            this.lbx_ScannedTags.FormattingEnabled = true;
            this.lbx_ScannedTags.ItemHeight = 16;
            this.lbx_ScannedTags.Location = new System.Drawing.Point(155, 38);
            this.lbx_ScannedTags.Margin = new System.Windows.Forms.Padding(4);
            this.lbx_ScannedTags.Name = "lbx_ScannedTags";
            this.lbx_ScannedTags.Size = new System.Drawing.Size(376, 132);
            this.lbx_ScannedTags.TabIndex = 3;
            // 
            // btn_ClearList
            // 
            this.btn_ClearList.Location = new System.Drawing.Point(9, 143);
            this.btn_ClearList.Margin = new System.Windows.Forms.Padding(4);
            this.btn_ClearList.Name = "btn_ClearList";
            this.btn_ClearList.Size = new System.Drawing.Size(100, 28);
            this.btn_ClearList.TabIndex = 2;
            this.btn_ClearList.Text = "Clear";
            this.btn_ClearList.UseVisualStyleBackColor = true;
            this.btn_ClearList.Click += new System.EventHandler(this.btn_ClearList_Click);
            // 
            // btn_StopReading
            // 
            this.btn_StopReading.Enabled = false;
            this.btn_StopReading.Location = new System.Drawing.Point(9, 90);
            this.btn_StopReading.Margin = new System.Windows.Forms.Padding(4);
            this.btn_StopReading.Name = "btn_StopReading";
            this.btn_StopReading.Size = new System.Drawing.Size(100, 28);
            this.btn_StopReading.TabIndex = 1;
            this.btn_StopReading.Text = "Stop";
            this.btn_StopReading.UseVisualStyleBackColor = true;
            this.btn_StopReading.Click += new System.EventHandler(this.btn_StopReading_Click);
            // 
            // btn_StartReading
            // 
            this.btn_StartReading.Location = new System.Drawing.Point(9, 38);
            this.btn_StartReading.Margin = new System.Windows.Forms.Padding(4);
            this.btn_StartReading.Name = "btn_StartReading";
            this.btn_StartReading.Size = new System.Drawing.Size(100, 28);
            this.btn_StartReading.TabIndex = 0;
            this.btn_StartReading.Text = "Start";
            this.btn_StartReading.UseVisualStyleBackColor = true;
            this.btn_StartReading.Click += new System.EventHandler(this.btn_StartReading_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lbl_WriteResult);
            this.groupBox2.Controls.Add(this.btn_WriteTag);
            this.groupBox2.Controls.Add(this.btn_ReadTag);
            this.groupBox2.Controls.Add(this.tbx_NewTag);
            this.groupBox2.Controls.Add(this.tbx_CurrentTag);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(17, 240);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4);
            this.groupBox2.Size = new System.Drawing.Size(567, 144);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Re-Write A Tag Number";
            // 
            // lbl_WriteResult
            // 
            this.lbl_WriteResult.AutoSize = true;
            this.lbl_WriteResult.Location = new System.Drawing.Point(103, 106);
            this.lbl_WriteResult.Name = "lbl_WriteResult";
            this.lbl_WriteResult.Size = new System.Drawing.Size(0, 16);
            this.lbl_WriteResult.TabIndex = 6;
            // 
            // btn_WriteTag
            // 
            this.btn_WriteTag.Location = new System.Drawing.Point(475, 76);
            this.btn_WriteTag.Margin = new System.Windows.Forms.Padding(4);
            this.btn_WriteTag.Name = "btn_WriteTag";
            this.btn_WriteTag.Size = new System.Drawing.Size(84, 25);
            this.btn_WriteTag.TabIndex = 5;
            this.btn_WriteTag.Text = "Write";
            this.btn_WriteTag.UseVisualStyleBackColor = true;
            this.btn_WriteTag.Click += new System.EventHandler(this.btn_WriteTag_Click);
            // 
            // btn_ReadTag
            // 
            this.btn_ReadTag.Location = new System.Drawing.Point(475, 39);
            this.btn_ReadTag.Margin = new System.Windows.Forms.Padding(4);
            this.btn_ReadTag.Name = "btn_ReadTag";
            this.btn_ReadTag.Size = new System.Drawing.Size(84, 25);
            this.btn_ReadTag.TabIndex = 4;
            this.btn_ReadTag.Text = "Read";
            this.btn_ReadTag.UseVisualStyleBackColor = true;
            this.btn_ReadTag.Click += new System.EventHandler(this.btn_ReadTag_Click);
            // 
            // tbx_NewTag
            // 
            this.tbx_NewTag.Location = new System.Drawing.Point(103, 76);
            this.tbx_NewTag.Margin = new System.Windows.Forms.Padding(4);
            this.tbx_NewTag.Name = "tbx_NewTag";
            this.tbx_NewTag.Size = new System.Drawing.Size(361, 22);
            this.tbx_NewTag.TabIndex = 3;
            // 
            // tbx_CurrentTag
            // 
            this.tbx_CurrentTag.Location = new System.Drawing.Point(103, 39);
            this.tbx_CurrentTag.Margin = new System.Windows.Forms.Padding(4);
            this.tbx_CurrentTag.Name = "tbx_CurrentTag";
            this.tbx_CurrentTag.Size = new System.Drawing.Size(361, 22);
            this.tbx_CurrentTag.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(25, 76);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(63, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "New Tag";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 39);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Current Tag";
            // 
            // USBTagTools
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 428);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "USBTagTools";
            this.Text = "Nordic Stix Tag Tools";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.USBTagTools_FormClosing);
            this.Load += new System.EventHandler(this.USBTagTools_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private void USBTagTools_Load(object sender, EventArgs e)
        {
            // The reader is created here rather than in the constructor, and every button handler
            // and FormClosing dereference stix, so they rely on Load having run first.
            stix = new usbReader(this);
            stix.NewTagScanned += TagScanned;
        }

        public void TagScanned(object sender, stixTagScannedArgs e)
        {
            // NewTagScanned may be raised off the UI thread. In that case the call re-enters
            // itself through Invoke, so the ListBox is only touched on the form's own thread.
            if (this.InvokeRequired)
                this.Invoke(new MethodInvoker(() => { TagScanned(sender, e); }));
            else
            {
                // The Contains check means a tag the list already holds is not added a second
                // time.
                if (!this.lbx_ScannedTags.Items.Contains(e.tag))
                {
                    // Inserting at index 0 keeps the newest tag at the top.
                    this.lbx_ScannedTags.Items.Insert(0, e.tag);
                }
            }
        }

        private void USBTagTools_FormClosing(object sender, FormClosingEventArgs e)
        {
            stix.disconnect();
            this.mainForm.startReaders();
        }

        private void btn_ReadTag_Click(object sender, EventArgs e)
        {
            // Read and Write connect on demand. Start does not, and does nothing unless the reader
            // is already connected.
            if (!stix.IsConnected)
            {
                stix.connect();
            }

            try
            {
                // Any exception from the single scan clears the box instead of propagating to the
                // UI.
                tbx_CurrentTag.Text = stix.scanOneTag();
            }
            catch (Exception)
            {
                tbx_CurrentTag.Text = "";
            }
        }
        private void btn_WriteTag_Click(object sender, EventArgs e)
        {
            if (!stix.IsConnected)
            {
                stix.connect();
            }
            // The old number is taken from the Current Tag box, so it normally has to be filled by
            // Read first. The string writeTag returns is shown as the outcome.
            lbl_WriteResult.Text = stix.writeTag(tbx_CurrentTag.Text, tbx_NewTag.Text);
        }

        private void btn_StartReading_Click(object sender, EventArgs e)
        {
            if (stix.IsConnected)
            {
                stix.startScanning();
                // The buttons swap only if the stream reports running, so a start that fails
                // leaves Start enabled.
                if (stix.stix.IsInventoryStreamRunning())
                {
                    this.btn_StopReading.Enabled = true;
                    this.btn_StartReading.Enabled = false;
                }
            }
        }

        private void btn_StopReading_Click(object sender, EventArgs e)
        {
            this.stix.stopScanning();
            this.btn_StopReading.Enabled = false;
            this.btn_StartReading.Enabled = true;
        }

        private void btn_ClearList_Click(object sender, EventArgs e)
        {
            this.lbx_ScannedTags.Items.Clear();
        }
    }
}
