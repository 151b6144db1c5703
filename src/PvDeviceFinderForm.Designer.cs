namespace PvGUIDotNet
{
    partial class PvDeviceFinderForm
    {
		internal delegate void RefreshData();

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PvDeviceFinderForm));
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.interfaceListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.deviceListView = new System.Windows.Forms.ListView();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.showUnreachableCheckBox = new System.Windows.Forms.CheckBox();
            this.ipConfigurationButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.forceIpMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectFromIPAddressButton = new System.Windows.Forms.Button();
            this.contextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // treeView
            // 
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(12, 25);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.ShowRootLines = false;
            this.treeView.Size = new System.Drawing.Size(427, 476);
            this.treeView.TabIndex = 1;
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            this.treeView.DoubleClick += new System.EventHandler(this.treeView_DoubleClick);
            this.treeView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeView_MouseClick);
            // 
            // imageList
            // 
            this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "finder0.bmp");
            this.imageList.Images.SetKeyName(1, "finder1.bmp");
            this.imageList.Images.SetKeyName(2, "finder2.bmp");
            this.imageList.Images.SetKeyName(3, "finder3.bmp");
            this.imageList.Images.SetKeyName(4, "finder4.bmp");
            this.imageList.Images.SetKeyName(5, "finder5.bmp");
            this.imageList.Images.SetKeyName(6, "finder6.bmp");
            this.imageList.Images.SetKeyName(7, "finder7.bmp");
            this.imageList.Images.SetKeyName(8, "finder8.bmp");
            this.imageList.Images.SetKeyName(9, "finder9.bmp");
            this.imageList.Images.SetKeyName(10, "finder10.bmp");
            this.imageList.Images.SetKeyName(11, "finder11.bmp");
            this.imageList.Images.SetKeyName(12, "finder12.bmp");
            this.imageList.Images.SetKeyName(13, "finder13.bmp");
            this.imageList.Images.SetKeyName(14, "finder14.bmp");
            this.imageList.Images.SetKeyName(15, "finder15.bmp");
            this.imageList.Images.SetKeyName(16, "finder16.bmp");
            this.imageList.Images.SetKeyName(17, "finder17.bmp");
            this.imageList.Images.SetKeyName(18, "finder18.bmp");
            this.imageList.Images.SetKeyName(19, "finder19.bmp");
            this.imageList.Images.SetKeyName(20, "finder20.bmp");
            this.imageList.Images.SetKeyName(21, "finder21.bmp");
            this.imageList.Images.SetKeyName(22, "finder22.bmp");
            this.imageList.Images.SetKeyName(23, "finder23.bmp");
            this.imageList.Images.SetKeyName(24, "finder24.bmp");
            this.imageList.Images.SetKeyName(25, "finder25.bmp");
            this.imageList.Images.SetKeyName(26, "finder26.bmp");
            this.imageList.Images.SetKeyName(27, "finder27.bmp");
            this.imageList.Images.SetKeyName(28, "finder28.bmp");
            // 
            // interfaceListView
            // 
            this.interfaceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.interfaceListView.FullRowSelect = true;
            this.interfaceListView.GridLines = true;
            this.interfaceListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.interfaceListView.Location = new System.Drawing.Point(445, 25);
            this.interfaceListView.Name = "interfaceListView";
            this.interfaceListView.Scrollable = false;
            this.interfaceListView.Size = new System.Drawing.Size(363, 123);
            this.interfaceListView.TabIndex = 3;
            this.interfaceListView.UseCompatibleStateImageBehavior = false;
            this.interfaceListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 118;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Value";
            this.columnHeader2.Width = 377;
            // 
            // deviceListView
            // 
            this.deviceListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader3,
            this.columnHeader4});
            this.deviceListView.FullRowSelect = true;
            this.deviceListView.GridLines = true;
            this.deviceListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.deviceListView.Location = new System.Drawing.Point(445, 167);
            this.deviceListView.Name = "deviceListView";
            this.deviceListView.Scrollable = false;
            this.deviceListView.Size = new System.Drawing.Size(363, 334);
            this.deviceListView.TabIndex = 5;
            this.deviceListView.UseCompatibleStateImageBehavior = false;
            this.deviceListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Name";
            this.columnHeader3.Width = 116;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Value";
            this.columnHeader4.Width = 470;
            // 
            // showUnreachableCheckBox
            // 
            this.showUnreachableCheckBox.AutoSize = true;
            this.showUnreachableCheckBox.Location = new System.Drawing.Point(11, 507);
            this.showUnreachableCheckBox.Name = "showUnreachableCheckBox";
            this.showUnreachableCheckBox.Size = new System.Drawing.Size(200, 17);
            this.showUnreachableCheckBox.TabIndex = 6;
            this.showUnreachableCheckBox.Text = "Show unreachable Network Devices";
            this.showUnreachableCheckBox.UseVisualStyleBackColor = true;
            this.showUnreachableCheckBox.CheckedChanged += new System.EventHandler(this.showUnreachableCheckBox_CheckedChanged);
            // 
            // ipConfigurationButton
            // 
            this.ipConfigurationButton.Location = new System.Drawing.Point(11, 539);
            this.ipConfigurationButton.Name = "ipConfigurationButton";
            this.ipConfigurationButton.Size = new System.Drawing.Size(143, 26);
            this.ipConfigurationButton.TabIndex = 7;
            this.ipConfigurationButton.Text = "Set IP Address...";
            this.ipConfigurationButton.UseVisualStyleBackColor = true;
            this.ipConfigurationButton.Click += new System.EventHandler(this.ipConfigurationButton_Click);
            // 
            // okButton
            // 
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(652, 539);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 26);
            this.okButton.TabIndex = 8;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(733, 539);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 26);
            this.cancelButton.TabIndex = 9;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(9, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Available Devices";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(445, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(125, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Interface Information";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(445, 151);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(114, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Device Information";
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.forceIpMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(158, 26);
            this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
            // 
            // forceIpMenuItem
            // 
            this.forceIpMenuItem.Name = "forceIpMenuItem";
            this.forceIpMenuItem.Size = new System.Drawing.Size(157, 22);
            this.forceIpMenuItem.Text = "Set IP Address...";
            this.forceIpMenuItem.Click += new System.EventHandler(this.forceIpMenuItem_Click);
            // 
            // selectFromIPAddressButton
            // 
            this.selectFromIPAddressButton.Location = new System.Drawing.Point(160, 539);
            this.selectFromIPAddressButton.Name = "selectFromIPAddressButton";
            this.selectFromIPAddressButton.Size = new System.Drawing.Size(143, 26);
            this.selectFromIPAddressButton.TabIndex = 10;
            this.selectFromIPAddressButton.Text = "Select From IP Address...";
            this.selectFromIPAddressButton.UseVisualStyleBackColor = true;
            this.selectFromIPAddressButton.Click += new System.EventHandler(this.selectFromIPAddressButton_Click);
            // 
            // PvDeviceFinderForm
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(820, 577);
            this.Controls.Add(this.selectFromIPAddressButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.ipConfigurationButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.deviceListView);
            this.Controls.Add(this.showUnreachableCheckBox);
            this.Controls.Add(this.treeView);
            this.Controls.Add(this.interfaceListView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PvDeviceFinderForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Device Selection";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PvDeviceFinderWnd_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.PvDeviceFinderWnd_FormClosed);
            this.Load += new System.EventHandler(this.PvDeviceFinderWnd_Load);
            this.contextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.ListView interfaceListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ListView deviceListView;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.CheckBox showUnreachableCheckBox;
        private System.Windows.Forms.Button ipConfigurationButton;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem forceIpMenuItem;
		private System.Windows.Forms.Button selectFromIPAddressButton;
    }
}
