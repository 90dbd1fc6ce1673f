/*
 * Runs the kiosk window. On load it creates the web server handler and the scheduled tasks, sets
 * up the LLRP reader from the saved settings, creates the USB Stix reader and starts both readers.
 * Both readers deliver tags to TagScanned, which closes the form on an exit-kiosk EPC and
 * otherwise adds each unlisted tag to the top of the list. The USB Tag Tools button halts both
 * readers before opening its dialog, and closing the form disconnects both.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace PelvoRa
{
    /// <summary>
    /// The kiosk's main form: starts the web server, the scheduled tasks and both tag readers,
    /// and lists each new tag; an exit-kiosk tag closes it.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        private nginxHandler webServer;
        private scheduledTasks tasks;
        private llrpReader llrp;
        private usbReader usb;

        private System.Windows.Forms.ListBox lbx_Tags;
        private System.Windows.Forms.Label lbl_ConnResult;
        private System.Windows.Forms.Button btn_USBTagTools;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Form1()
        {
            // Required for Windows Form Designer support
            this.InitializeComponent();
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
            this.lbx_Tags = new System.Windows.Forms.ListBox();
            this.lbl_ConnResult = new System.Windows.Forms.Label();
            this.btn_USBTagTools = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lbx_Tags
            // 
            this.lbx_Tags.FormattingEnabled = true;
            this.lbx_Tags.ItemHeight = 16;
            this.lbx_Tags.Location = new System.Drawing.Point(17, 16);
            this.lbx_Tags.Name = "lbx_Tags";
            this.lbx_Tags.Size = new System.Drawing.Size(567, 340);
            this.lbx_Tags.TabIndex = 0;
            // 
            // lbl_ConnResult
            // 
            this.lbl_ConnResult.AutoSize = true;
            this.lbl_ConnResult.Location = new System.Drawing.Point(17, 374);
            this.lbl_ConnResult.Name = "lbl_ConnResult";
            this.lbl_ConnResult.Size = new System.Drawing.Size(0, 16);
            this.lbl_ConnResult.TabIndex = 1;
            // 
            // btn_USBTagTools
            // 
            this.btn_USBTagTools.Location = new System.Drawing.Point(444, 368);
            this.btn_USBTagTools.Name = "btn_USBTagTools";
            this.btn_USBTagTools.Size = new System.Drawing.Size(140, 28);
            this.btn_USBTagTools.TabIndex = 2;
            this.btn_USBTagTools.Text = "USB Tag Tools";
            this.btn_USBTagTools.UseVisualStyleBackColor = true;
            this.btn_USBTagTools.Click += new System.EventHandler(this.btn_USBTagTools_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 412);
            this.Controls.Add(this.btn_USBTagTools);
            this.Controls.Add(this.lbl_ConnResult);
            this.Controls.Add(this.lbx_Tags);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "Form1";
            this.Text = "PelvoRa";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void Form1_Load(object sender, EventArgs e)
        {
            webServer = new nginxHandler();
            tasks = new scheduledTasks();

            // The reader starts with an empty address; loadSettings fills it from the kiosk
            // settings and must run before startReaders connects.
            llrp = new llrpReader("", new llrpTagCache());
            llrp.loadSettings();
            llrp.autoReconnect = true;
            // The form listens to the cache, not to the reader, so it lists only sightings that
            // pass the prefix and time filter.
            llrp.tagCache.NewTagScanned += TagScanned;

            // The constructor already connects the Stix.
            usb = new usbReader(this);
            usb.NewTagScanned += TagScanned;

            startReaders();
        }

        public void startReaders()
        {
            llrp.startReader();
            // Connects again only when the Stix was disconnected, for example by
            // btn_USBTagTools_Click.
            if (!usb.IsConnected)
            {
                usb.connect();
            }
            usb.startScanning();
            lbl_ConnResult.Text = llrp.connResult;
        }

        public void TagScanned(object sender, stixTagScannedArgs e)
        {
            // Reader events arrive on reader threads, so BeginInvoke re-runs this on the UI thread
            // without blocking the reader. Contains also finds a repeated USB sighting, because
            // usbReader passes the same stixTag object for an EPC each time.
            if (this.InvokeRequired)
                this.BeginInvoke(new MethodInvoker(() => { TagScanned(sender, e); }));
            else if (kioskSettings.exitKioskTags().Contains(e.tag.epc))
                this.Close();
            else if (!this.lbx_Tags.Items.Contains(e.tag))
                this.lbx_Tags.Items.Insert(0, e.tag);
        }

        private void btn_USBTagTools_Click(object sender, EventArgs e)
        {
            // The tools open the Stix themselves.
            llrp.stopReader();
            usb.disconnect();
            // Nothing here restarts the readers, so they stay stopped after ShowDialog returns
            // unless startReaders is called.
            new USBTagTools(this).ShowDialog(this);
        }

        /// <summary>
        /// Releases the LLRP connection and the Stix before the application exits.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            llrp.disconnect();
            usb.disconnect();
        }
    }
}
