using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace ConfigureICVRs
{
    public partial class Form1 : Form
    {
        private System.Windows.Forms.Button xDiscoverIPs;
        private Label xFoundSoManyCameras;
        private Label xInfoMessage;
        private System.Windows.Forms.CheckBox xUseHTTPS;
        private Button xCancel;
        private System.Windows.Forms.ListView xListView;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private ProgressBar xProgressBar;
        private Label xProgressLabel;
        private System.Windows.Forms.Timer timer1;
        private IContainer components;
        private Button xAddIpAddress;
        private TextBox xIpAddress;
        private Button xOpenCamera;
        private System.Windows.Forms.GroupBox xToOpenCameraUse;
        private Label xPleaseWait;
        private TextBox xPort;
        private Label label1;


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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.xDiscoverIPs = new System.Windows.Forms.Button();
            this.xFoundSoManyCameras = new System.Windows.Forms.Label();
            this.xInfoMessage = new System.Windows.Forms.Label();
            this.xUseHTTPS = new System.Windows.Forms.CheckBox();
            this.xCancel = new System.Windows.Forms.Button();
            this.xListView = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.xProgressBar = new System.Windows.Forms.ProgressBar();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.xAddIpAddress = new System.Windows.Forms.Button();
            this.xIpAddress = new System.Windows.Forms.TextBox();
            this.xProgressLabel = new System.Windows.Forms.Label();
            this.xOpenCamera = new System.Windows.Forms.Button();
            this.xToOpenCameraUse = new System.Windows.Forms.GroupBox();
            this.xPort = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.xPleaseWait = new System.Windows.Forms.Label();
            this.xToOpenCameraUse.SuspendLayout();
            this.SuspendLayout();
            // 
            // xDiscoverIPs
            // 
            this.xDiscoverIPs.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xDiscoverIPs.ForeColor = System.Drawing.Color.White;
            this.xDiscoverIPs.Location = new System.Drawing.Point(282, 33);
            this.xDiscoverIPs.Name = "xDiscoverIPs";
            this.xDiscoverIPs.Size = new System.Drawing.Size(141, 30);
            this.xDiscoverIPs.TabIndex = 0;
            this.xDiscoverIPs.Text = "Discover Devices";
            this.xDiscoverIPs.UseVisualStyleBackColor = true;
            this.xDiscoverIPs.Click += new System.EventHandler(this.xDiscoverIPs_Click);
            this.xDiscoverIPs.EnabledChanged += new System.EventHandler(this.on_ButtonEnabledChanged);
            // 
            // xFoundSoManyCameras
            // 
            this.xFoundSoManyCameras.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.xFoundSoManyCameras.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xFoundSoManyCameras.ForeColor = System.Drawing.Color.White;
            this.xFoundSoManyCameras.Location = new System.Drawing.Point(282, 80);
            this.xFoundSoManyCameras.Name = "xFoundSoManyCameras";
            this.xFoundSoManyCameras.Size = new System.Drawing.Size(143, 30);
            this.xFoundSoManyCameras.TabIndex = 2;
            this.xFoundSoManyCameras.Text = "Found ... devices";
            this.xFoundSoManyCameras.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.xFoundSoManyCameras.Visible = false;
            // 
            // xInfoMessage
            // 
            this.xInfoMessage.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xInfoMessage.ForeColor = System.Drawing.Color.White;
            this.xInfoMessage.Location = new System.Drawing.Point(11, 9);
            this.xInfoMessage.Name = "xInfoMessage";
            this.xInfoMessage.Size = new System.Drawing.Size(412, 20);
            this.xInfoMessage.TabIndex = 6;
            this.xInfoMessage.Text = "Double-click a device in the list below to open it";
            // 
            // xUseHTTPS
            // 
            this.xUseHTTPS.CheckAlign = System.Drawing.ContentAlignment.TopLeft;
            this.xUseHTTPS.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xUseHTTPS.ForeColor = System.Drawing.Color.White;
            this.xUseHTTPS.Location = new System.Drawing.Point(20, 22);
            this.xUseHTTPS.Name = "xUseHTTPS";
            this.xUseHTTPS.Size = new System.Drawing.Size(96, 20);
            this.xUseHTTPS.TabIndex = 7;
            this.xUseHTTPS.Text = "HTTPS";
            this.xUseHTTPS.UseVisualStyleBackColor = true;
            // 
            // xCancel
            // 
            this.xCancel.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xCancel.ForeColor = System.Drawing.Color.White;
            this.xCancel.Location = new System.Drawing.Point(282, 511);
            this.xCancel.Name = "xCancel";
            this.xCancel.Size = new System.Drawing.Size(141, 30);
            this.xCancel.TabIndex = 8;
            this.xCancel.Text = "Exit";
            this.xCancel.UseVisualStyleBackColor = false;
            this.xCancel.Click += new System.EventHandler(this.xCancel_Click);
            // 
            // xListView
            // 
            this.xListView.Activation = System.Windows.Forms.ItemActivation.OneClick;
            this.xListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.xListView.FullRowSelect = true;
            this.xListView.GridLines = true;
            this.xListView.Location = new System.Drawing.Point(12, 33);
            this.xListView.MultiSelect = false;
            this.xListView.Name = "xListView";
            this.xListView.Size = new System.Drawing.Size(256, 508);
            this.xListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.xListView.TabIndex = 9;
            this.xListView.UseCompatibleStateImageBehavior = false;
            this.xListView.View = System.Windows.Forms.View.Details;
            this.xListView.SelectedIndexChanged += new System.EventHandler(this.xListView_SelectedIndexChanged);
            this.xListView.DoubleClick += new System.EventHandler(this.xListView_DoubleClick);
            this.xListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.xListView_ColumnClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "IP Address";
            this.columnHeader1.Width = 126;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "MAC Address";
            this.columnHeader2.Width = 126;
            // 
            // xProgressBar
            // 
            this.xProgressBar.BackColor = System.Drawing.Color.White;
            this.xProgressBar.ForeColor = System.Drawing.Color.DarkBlue;
            this.xProgressBar.Location = new System.Drawing.Point(282, 93);
            this.xProgressBar.Name = "xProgressBar";
            this.xProgressBar.Size = new System.Drawing.Size(141, 17);
            this.xProgressBar.TabIndex = 10;
            this.xProgressBar.Visible = false;
            // 
            // timer1
            // 
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // xAddIpAddress
            // 
            this.xAddIpAddress.Enabled = false;
            this.xAddIpAddress.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xAddIpAddress.ForeColor = System.Drawing.Color.White;
            this.xAddIpAddress.Location = new System.Drawing.Point(282, 194);
            this.xAddIpAddress.Name = "xAddIpAddress";
            this.xAddIpAddress.Size = new System.Drawing.Size(141, 46);
            this.xAddIpAddress.TabIndex = 11;
            this.xAddIpAddress.Text = "Add Temporary IP Address";
            this.xAddIpAddress.UseVisualStyleBackColor = false;
            this.xAddIpAddress.MouseLeave += new System.EventHandler(this.xAddIpAddress_MouseLeave);
            this.xAddIpAddress.Click += new System.EventHandler(this.xAddIpAddress_Click);
            this.xAddIpAddress.EnabledChanged += new System.EventHandler(this.on_ButtonEnabledChanged);
            this.xAddIpAddress.MouseEnter += new System.EventHandler(this.xAddIpAddress_MouseEnter);
            // 
            // xIpAddress
            // 
            this.xIpAddress.Enabled = false;
            this.xIpAddress.Location = new System.Drawing.Point(282, 246);
            this.xIpAddress.Name = "xIpAddress";
            this.xIpAddress.Size = new System.Drawing.Size(141, 20);
            this.xIpAddress.TabIndex = 12;
            // 
            // xProgressLabel
            // 
            this.xProgressLabel.AutoSize = true;
            this.xProgressLabel.ForeColor = System.Drawing.Color.White;
            this.xProgressLabel.Location = new System.Drawing.Point(282, 77);
            this.xProgressLabel.Name = "xProgressLabel";
            this.xProgressLabel.Size = new System.Drawing.Size(109, 13);
            this.xProgressLabel.TabIndex = 13;
            this.xProgressLabel.Text = "Discovery in Progress";
            this.xProgressLabel.Visible = false;
            // 
            // xOpenCamera
            // 
            this.xOpenCamera.Enabled = false;
            this.xOpenCamera.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xOpenCamera.ForeColor = System.Drawing.Color.White;
            this.xOpenCamera.Location = new System.Drawing.Point(282, 388);
            this.xOpenCamera.Name = "xOpenCamera";
            this.xOpenCamera.Size = new System.Drawing.Size(141, 34);
            this.xOpenCamera.TabIndex = 14;
            this.xOpenCamera.Text = "Open Device";
            this.xOpenCamera.UseVisualStyleBackColor = false;
            this.xOpenCamera.Click += new System.EventHandler(this.xOpenCamera_Click);
            this.xOpenCamera.EnabledChanged += new System.EventHandler(this.on_ButtonEnabledChanged);
            // 
            // xToOpenCameraUse
            // 
            this.xToOpenCameraUse.Controls.Add(this.xPort);
            this.xToOpenCameraUse.Controls.Add(this.label1);
            this.xToOpenCameraUse.Controls.Add(this.xUseHTTPS);
            this.xToOpenCameraUse.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xToOpenCameraUse.ForeColor = System.Drawing.Color.White;
            this.xToOpenCameraUse.Location = new System.Drawing.Point(285, 306);
            this.xToOpenCameraUse.Name = "xToOpenCameraUse";
            this.xToOpenCameraUse.Size = new System.Drawing.Size(138, 76);
            this.xToOpenCameraUse.TabIndex = 15;
            this.xToOpenCameraUse.TabStop = false;
            this.xToOpenCameraUse.Text = "To Open Device Use:";
            this.xToOpenCameraUse.Visible = false;
            // 
            // xPort
            // 
            this.xPort.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.xPort.Location = new System.Drawing.Point(51, 45);
            this.xPort.Name = "xPort";
            this.xPort.Size = new System.Drawing.Size(70, 20);
            this.xPort.TabIndex = 9;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(17, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Port:  ";
            // 
            // xPleaseWait
            // 
            this.xPleaseWait.BackColor = System.Drawing.Color.Beige;
            this.xPleaseWait.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.xPleaseWait.Location = new System.Drawing.Point(124, 276);
            this.xPleaseWait.Name = "xPleaseWait";
            this.xPleaseWait.Size = new System.Drawing.Size(252, 79);
            this.xPleaseWait.TabIndex = 16;
            this.xPleaseWait.Text = "Please wait while your request is being processed";
            this.xPleaseWait.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.xPleaseWait.Visible = false;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(441, 555);
            this.Controls.Add(this.xPleaseWait);
            this.Controls.Add(this.xToOpenCameraUse);
            this.Controls.Add(this.xOpenCamera);
            this.Controls.Add(this.xProgressLabel);
            this.Controls.Add(this.xIpAddress);
            this.Controls.Add(this.xAddIpAddress);
            this.Controls.Add(this.xProgressBar);
            this.Controls.Add(this.xListView);
            this.Controls.Add(this.xCancel);
            this.Controls.Add(this.xInfoMessage);
            this.Controls.Add(this.xFoundSoManyCameras);
            this.Controls.Add(this.xDiscoverIPs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Text = "Discovery Tool";
            this.xToOpenCameraUse.ResumeLayout(false);
            this.xToOpenCameraUse.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
