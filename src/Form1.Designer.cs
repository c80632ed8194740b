namespace TorneLio
{
    partial class Form1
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
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuItemCall = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemMakeCall = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTransfer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemConference = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSingleStepTransfer = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPark = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemParkCall = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemCompletePark = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRetrievePark = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorPark = new System.Windows.Forms.ToolStripSeparator();
            this.menuItemClearParkReminders = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgent = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentLogin = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentLogout = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentBusy = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentNotReady = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentAfterCall = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemAgentWork = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemView = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTrace = new System.Windows.Forms.ToolStripMenuItem();
            this.display1 = new TorneLio.RenrodorLabelControl();
            this.display2 = new TorneLio.RenrodorLabelControl();
            this.display3 = new TorneLio.RenrodorLabelControl();
            this.groupBoxLines = new System.Windows.Forms.GroupBox();
            this.flowLayoutPanelLines = new System.Windows.Forms.FlowLayoutPanel();
            this.groupBoxDialpad = new System.Windows.Forms.GroupBox();
            this.dialpadButton1 = new TorneLio.RenrodorButton();
            this.dialpadButton2 = new TorneLio.RenrodorButton();
            this.dialpadButton3 = new TorneLio.RenrodorButton();
            this.dialpadButton4 = new TorneLio.RenrodorButton();
            this.dialpadButton5 = new TorneLio.RenrodorButton();
            this.dialpadButton6 = new TorneLio.RenrodorButton();
            this.dialpadButton7 = new TorneLio.RenrodorButton();
            this.dialpadButton8 = new TorneLio.RenrodorButton();
            this.dialpadButton9 = new TorneLio.RenrodorButton();
            this.dialpadButtonStar = new TorneLio.RenrodorButton();
            this.dialpadButton0 = new TorneLio.RenrodorButton();
            this.dialpadButtonPound = new TorneLio.RenrodorButton();
            this.groupBoxPhoneACD = new System.Windows.Forms.GroupBox();
            this.phoneACDLoginButton = new TorneLio.RenrodorButton();
            this.phoneACDLogoutButton = new TorneLio.RenrodorButton();
            this.phoneACDAfterCallButton = new TorneLio.RenrodorButton();
            this.phoneACDBusyButton = new TorneLio.RenrodorButton();
            this.phoneACDNotReadyButton = new TorneLio.RenrodorButton();
            this.phoneACDReadyButton = new TorneLio.RenrodorButton();
            this.phoneACDWorkButton = new TorneLio.RenrodorButton();
            this.groupBoxFunctions = new System.Windows.Forms.GroupBox();
            this.buttonJoinPark = new System.Windows.Forms.Button();
            this.buttonClearPark = new System.Windows.Forms.Button();
            this.buttonStartPark = new System.Windows.Forms.Button();
            this.buttonCompletePark = new System.Windows.Forms.Button();
            this.buttonBlindTransfer = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonSwap = new System.Windows.Forms.Button();
            this.buttonExecute = new System.Windows.Forms.Button();
            this.buttonPark = new System.Windows.Forms.Button();
            this.buttonRetrievePark = new System.Windows.Forms.Button();
            this.buttonDrop = new System.Windows.Forms.Button();
            this.buttonConference = new System.Windows.Forms.Button();
            this.buttonTransfer = new System.Windows.Forms.Button();
            this.buttonHold = new System.Windows.Forms.Button();
            this.buttonRelease = new System.Windows.Forms.Button();
            this.groupBoxPark = new System.Windows.Forms.GroupBox();
            this.labelParkedExtension = new System.Windows.Forms.Label();
            this.parkedExtensionLabel = new TorneLio.RenrodorLabelControl();
            this.callsListView = new TorneLio.CallListItemListView();
            this.columnHeaderCallId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderDeviceId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCallType = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCallState = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderAddressId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCallReason = new System.Windows.Forms.ColumnHeader();
            this.callDetailListView = new TorneLio.RenrodorDetailListView();
            this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
            this.groupBoxAgent = new System.Windows.Forms.GroupBox();
            this.labelAgentId = new System.Windows.Forms.Label();
            this.agentIdLabel = new TorneLio.RenrodorLabelControl();
            this.labelAgentStatus = new System.Windows.Forms.Label();
            this.agentStatusLabel = new TorneLio.RenrodorLabelControl();
            this.functionACDLoginButton = new TorneLio.RenrodorButton();
            this.functionACDLogoutButton = new TorneLio.RenrodorButton();
            this.functionACDAfterCallButton = new TorneLio.RenrodorButton();
            this.functionACDBusyButton = new TorneLio.RenrodorButton();
            this.functionACDNotReadyButton = new TorneLio.RenrodorButton();
            this.functionACDReadyButton = new TorneLio.RenrodorButton();
            this.functionACDWorkButton = new TorneLio.RenrodorButton();
            this.groupBoxQueues = new System.Windows.Forms.GroupBox();
            this.callsInQueueListView = new TorneLio.CallsInQueueListView();
            this.columnHeaderQueue = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderCalls = new System.Windows.Forms.ColumnHeader();
            this.labelTotalCallsInQueue = new System.Windows.Forms.Label();
            this.totalCallsInQueueLabel = new TorneLio.RenrodorLabelControl();
            this.groupBoxParkSlots = new System.Windows.Forms.GroupBox();
            this.parkExtensionsListView = new TorneLio.ParkExtensionsListView();
            this.columnHeaderParkExtension = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPickExtension = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderParkState = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderParkTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderRingbackExtension = new System.Windows.Forms.ColumnHeader();
            this.groupBoxParkReminders = new System.Windows.Forms.GroupBox();
            this.parkRemindersListView = new TorneLio.ParkRemindersListView();
            this.columnHeaderReminderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderReminderType = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderReminderMessage = new System.Windows.Forms.ColumnHeader();
            this.statusStrip = new TorneLio.RenrodorStatusStrip();
            this.systemMessage = new TorneLio.RenrodorToolStripStatusLabel();
            this.connectionStatus = new TorneLio.RenrodorToolStripStatusLabel();
            this.sessionStatus = new TorneLio.RenrodorToolStripStatusLabel();
            this.activeServerInfo = new TorneLio.RenrodorToolStripStatusLabel();
            this.menuStrip.SuspendLayout();
            this.groupBoxLines.SuspendLayout();
            this.groupBoxDialpad.SuspendLayout();
            this.groupBoxPhoneACD.SuspendLayout();
            this.groupBoxFunctions.SuspendLayout();
            this.groupBoxPark.SuspendLayout();
            this.groupBoxAgent.SuspendLayout();
            this.groupBoxQueues.SuspendLayout();
            this.groupBoxParkSlots.SuspendLayout();
            this.groupBoxParkReminders.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemCall,
            this.menuItemPark,
            this.menuItemAgent,
            this.menuItemView});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(1060, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip";
            // 
            // menuItemCall
            // 
            this.menuItemCall.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemMakeCall,
            this.menuItemTransfer,
            this.menuItemConference,
            this.menuItemSingleStepTransfer});
            this.menuItemCall.Name = "menuItemCall";
            this.menuItemCall.Size = new System.Drawing.Size(43, 20);
            this.menuItemCall.Text = "&Call";
            // 
            // menuItemMakeCall
            // 
            this.menuItemMakeCall.Name = "menuItemMakeCall";
            this.menuItemMakeCall.Size = new System.Drawing.Size(200, 22);
            this.menuItemMakeCall.Text = "&Make Call...";
            this.menuItemMakeCall.Click += new System.EventHandler(this.menuItemMakeCall_Click);
            // 
            // menuItemTransfer
            // 
            this.menuItemTransfer.Name = "menuItemTransfer";
            this.menuItemTransfer.Size = new System.Drawing.Size(200, 22);
            this.menuItemTransfer.Text = "&Transfer...";
            this.menuItemTransfer.Click += new System.EventHandler(this.menuItemTransfer_Click);
            // 
            // menuItemConference
            // 
            this.menuItemConference.Name = "menuItemConference";
            this.menuItemConference.Size = new System.Drawing.Size(200, 22);
            this.menuItemConference.Text = "&Conference...";
            this.menuItemConference.Click += new System.EventHandler(this.menuItemConference_Click);
            // 
            // menuItemSingleStepTransfer
            // 
            this.menuItemSingleStepTransfer.Name = "menuItemSingleStepTransfer";
            this.menuItemSingleStepTransfer.Size = new System.Drawing.Size(200, 22);
            this.menuItemSingleStepTransfer.Text = "&Single-Step Transfer...";
            this.menuItemSingleStepTransfer.Click += new System.EventHandler(this.menuItemSingleStepTransfer_Click);
            // 
            // menuItemPark
            // 
            this.menuItemPark.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemParkCall,
            this.menuItemCompletePark,
            this.menuItemRetrievePark,
            this.toolStripSeparatorPark,
            this.menuItemClearParkReminders});
            this.menuItemPark.Name = "menuItemPark";
            this.menuItemPark.Size = new System.Drawing.Size(43, 20);
            this.menuItemPark.Text = "&Park";
            // 
            // menuItemParkCall
            // 
            this.menuItemParkCall.Name = "menuItemParkCall";
            this.menuItemParkCall.Size = new System.Drawing.Size(200, 22);
            this.menuItemParkCall.Text = "&Park...";
            this.menuItemParkCall.Click += new System.EventHandler(this.menuItemParkCall_Click);
            // 
            // menuItemCompletePark
            // 
            this.menuItemCompletePark.Name = "menuItemCompletePark";
            this.menuItemCompletePark.Size = new System.Drawing.Size(200, 22);
            this.menuItemCompletePark.Text = "&Complete Park...";
            this.menuItemCompletePark.Click += new System.EventHandler(this.menuItemCompletePark_Click);
            // 
            // menuItemRetrievePark
            // 
            this.menuItemRetrievePark.Name = "menuItemRetrievePark";
            this.menuItemRetrievePark.Size = new System.Drawing.Size(200, 22);
            this.menuItemRetrievePark.Text = "&Retrieve Park...";
            this.menuItemRetrievePark.Click += new System.EventHandler(this.menuItemRetrievePark_Click);
            // 
            // toolStripSeparatorPark
            // 
            this.toolStripSeparatorPark.Name = "toolStripSeparatorPark";
            this.toolStripSeparatorPark.Size = new System.Drawing.Size(200, 6);
            // 
            // menuItemClearParkReminders
            // 
            this.menuItemClearParkReminders.Name = "menuItemClearParkReminders";
            this.menuItemClearParkReminders.Size = new System.Drawing.Size(200, 22);
            this.menuItemClearParkReminders.Text = "C&lear Park Reminders";
            this.menuItemClearParkReminders.Click += new System.EventHandler(this.menuItemClearParkReminders_Click);
            // 
            // menuItemAgent
            // 
            this.menuItemAgent.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAgentLogin,
            this.menuItemAgentLogout,
            this.menuItemAgentBusy,
            this.menuItemAgentNotReady,
            this.menuItemAgentAfterCall,
            this.menuItemAgentWork});
            this.menuItemAgent.Name = "menuItemAgent";
            this.menuItemAgent.Size = new System.Drawing.Size(50, 20);
            this.menuItemAgent.Text = "&Agent";
            // 
            // menuItemAgentLogin
            // 
            this.menuItemAgentLogin.Name = "menuItemAgentLogin";
            this.menuItemAgentLogin.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentLogin.Text = "&Login...";
            this.menuItemAgentLogin.Click += new System.EventHandler(this.menuItemAgentLogin_Click);
            // 
            // menuItemAgentLogout
            // 
            this.menuItemAgentLogout.Name = "menuItemAgentLogout";
            this.menuItemAgentLogout.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentLogout.Text = "Log&out...";
            this.menuItemAgentLogout.Click += new System.EventHandler(this.menuItemAgentLogout_Click);
            // 
            // menuItemAgentBusy
            // 
            this.menuItemAgentBusy.Name = "menuItemAgentBusy";
            this.menuItemAgentBusy.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentBusy.Text = "&Busy...";
            this.menuItemAgentBusy.Click += new System.EventHandler(this.menuItemAgentBusy_Click);
            // 
            // menuItemAgentNotReady
            // 
            this.menuItemAgentNotReady.Name = "menuItemAgentNotReady";
            this.menuItemAgentNotReady.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentNotReady.Text = "&Not Ready...";
            this.menuItemAgentNotReady.Click += new System.EventHandler(this.menuItemAgentNotReady_Click);
            // 
            // menuItemAgentAfterCall
            // 
            this.menuItemAgentAfterCall.Name = "menuItemAgentAfterCall";
            this.menuItemAgentAfterCall.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentAfterCall.Text = "&After Call...";
            this.menuItemAgentAfterCall.Click += new System.EventHandler(this.menuItemAgentAfterCall_Click);
            // 
            // menuItemAgentWork
            // 
            this.menuItemAgentWork.Name = "menuItemAgentWork";
            this.menuItemAgentWork.Size = new System.Drawing.Size(200, 22);
            this.menuItemAgentWork.Text = "&Work...";
            this.menuItemAgentWork.Click += new System.EventHandler(this.menuItemAgentWork_Click);
            // 
            // menuItemView
            // 
            this.menuItemView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemTrace});
            this.menuItemView.Name = "menuItemView";
            this.menuItemView.Size = new System.Drawing.Size(43, 20);
            this.menuItemView.Text = "&View";
            // 
            // menuItemTrace
            // 
            this.menuItemTrace.Name = "menuItemTrace";
            this.menuItemTrace.Size = new System.Drawing.Size(200, 22);
            this.menuItemTrace.Text = "&Trace...";
            this.menuItemTrace.Click += new System.EventHandler(this.menuItemTrace_Click);
            // 
            // display1
            // 
            this.display1.BackColor = System.Drawing.SystemColors.Window;
            this.display1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.display1.Location = new System.Drawing.Point(12, 32);
            this.display1.Name = "display1";
            this.display1.Size = new System.Drawing.Size(300, 24);
            this.display1.TabIndex = 1;
            this.display1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // display2
            // 
            this.display2.BackColor = System.Drawing.SystemColors.Window;
            this.display2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.display2.Location = new System.Drawing.Point(12, 60);
            this.display2.Name = "display2";
            this.display2.Size = new System.Drawing.Size(300, 24);
            this.display2.TabIndex = 2;
            this.display2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // display3
            // 
            this.display3.BackColor = System.Drawing.SystemColors.Window;
            this.display3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.display3.Location = new System.Drawing.Point(12, 88);
            this.display3.Name = "display3";
            this.display3.Size = new System.Drawing.Size(300, 24);
            this.display3.TabIndex = 3;
            this.display3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBoxLines
            // 
            this.groupBoxLines.Controls.Add(this.flowLayoutPanelLines);
            this.groupBoxLines.Location = new System.Drawing.Point(12, 118);
            this.groupBoxLines.Name = "groupBoxLines";
            this.groupBoxLines.Size = new System.Drawing.Size(300, 150);
            this.groupBoxLines.TabIndex = 4;
            this.groupBoxLines.TabStop = false;
            this.groupBoxLines.Text = "Lines";
            // 
            // flowLayoutPanelLines
            // 
            this.flowLayoutPanelLines.AutoScroll = true;
            this.flowLayoutPanelLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelLines.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelLines.Location = new System.Drawing.Point(3, 16);
            this.flowLayoutPanelLines.Name = "flowLayoutPanelLines";
            this.flowLayoutPanelLines.Size = new System.Drawing.Size(294, 131);
            this.flowLayoutPanelLines.TabIndex = 5;
            this.flowLayoutPanelLines.WrapContents = false;
            // 
            // groupBoxDialpad
            // 
            this.groupBoxDialpad.Controls.Add(this.dialpadButton1);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton2);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton3);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton4);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton5);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton6);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton7);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton8);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton9);
            this.groupBoxDialpad.Controls.Add(this.dialpadButtonStar);
            this.groupBoxDialpad.Controls.Add(this.dialpadButton0);
            this.groupBoxDialpad.Controls.Add(this.dialpadButtonPound);
            this.groupBoxDialpad.Location = new System.Drawing.Point(12, 274);
            this.groupBoxDialpad.Name = "groupBoxDialpad";
            this.groupBoxDialpad.Size = new System.Drawing.Size(176, 208);
            this.groupBoxDialpad.TabIndex = 6;
            this.groupBoxDialpad.TabStop = false;
            this.groupBoxDialpad.Text = "Dial Pad";
            // 
            // dialpadButton1
            // 
            this.dialpadButton1.Location = new System.Drawing.Point(10, 20);
            this.dialpadButton1.Name = "dialpadButton1";
            this.dialpadButton1.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton1.TabIndex = 7;
            this.dialpadButton1.Tag = "1";
            this.dialpadButton1.Text = "1";
            this.dialpadButton1.UseVisualStyleBackColor = true;
            this.dialpadButton1.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton2
            // 
            this.dialpadButton2.Location = new System.Drawing.Point(64, 20);
            this.dialpadButton2.Name = "dialpadButton2";
            this.dialpadButton2.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton2.TabIndex = 8;
            this.dialpadButton2.Tag = "2";
            this.dialpadButton2.Text = "2";
            this.dialpadButton2.UseVisualStyleBackColor = true;
            this.dialpadButton2.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton3
            // 
            this.dialpadButton3.Location = new System.Drawing.Point(118, 20);
            this.dialpadButton3.Name = "dialpadButton3";
            this.dialpadButton3.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton3.TabIndex = 9;
            this.dialpadButton3.Tag = "3";
            this.dialpadButton3.Text = "3";
            this.dialpadButton3.UseVisualStyleBackColor = true;
            this.dialpadButton3.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton4
            // 
            this.dialpadButton4.Location = new System.Drawing.Point(10, 66);
            this.dialpadButton4.Name = "dialpadButton4";
            this.dialpadButton4.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton4.TabIndex = 10;
            this.dialpadButton4.Tag = "4";
            this.dialpadButton4.Text = "4";
            this.dialpadButton4.UseVisualStyleBackColor = true;
            this.dialpadButton4.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton5
            // 
            this.dialpadButton5.Location = new System.Drawing.Point(64, 66);
            this.dialpadButton5.Name = "dialpadButton5";
            this.dialpadButton5.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton5.TabIndex = 11;
            this.dialpadButton5.Tag = "5";
            this.dialpadButton5.Text = "5";
            this.dialpadButton5.UseVisualStyleBackColor = true;
            this.dialpadButton5.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton6
            // 
            this.dialpadButton6.Location = new System.Drawing.Point(118, 66);
            this.dialpadButton6.Name = "dialpadButton6";
            this.dialpadButton6.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton6.TabIndex = 12;
            this.dialpadButton6.Tag = "6";
            this.dialpadButton6.Text = "6";
            this.dialpadButton6.UseVisualStyleBackColor = true;
            this.dialpadButton6.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton7
            // 
            this.dialpadButton7.Location = new System.Drawing.Point(10, 112);
            this.dialpadButton7.Name = "dialpadButton7";
            this.dialpadButton7.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton7.TabIndex = 13;
            this.dialpadButton7.Tag = "7";
            this.dialpadButton7.Text = "7";
            this.dialpadButton7.UseVisualStyleBackColor = true;
            this.dialpadButton7.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton8
            // 
            this.dialpadButton8.Location = new System.Drawing.Point(64, 112);
            this.dialpadButton8.Name = "dialpadButton8";
            this.dialpadButton8.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton8.TabIndex = 14;
            this.dialpadButton8.Tag = "8";
            this.dialpadButton8.Text = "8";
            this.dialpadButton8.UseVisualStyleBackColor = true;
            this.dialpadButton8.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton9
            // 
            this.dialpadButton9.Location = new System.Drawing.Point(118, 112);
            this.dialpadButton9.Name = "dialpadButton9";
            this.dialpadButton9.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton9.TabIndex = 15;
            this.dialpadButton9.Tag = "9";
            this.dialpadButton9.Text = "9";
            this.dialpadButton9.UseVisualStyleBackColor = true;
            this.dialpadButton9.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButtonStar
            // 
            this.dialpadButtonStar.Location = new System.Drawing.Point(10, 158);
            this.dialpadButtonStar.Name = "dialpadButtonStar";
            this.dialpadButtonStar.Size = new System.Drawing.Size(50, 40);
            this.dialpadButtonStar.TabIndex = 16;
            this.dialpadButtonStar.Tag = "10";
            this.dialpadButtonStar.Text = "*";
            this.dialpadButtonStar.UseVisualStyleBackColor = true;
            this.dialpadButtonStar.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButton0
            // 
            this.dialpadButton0.Location = new System.Drawing.Point(64, 158);
            this.dialpadButton0.Name = "dialpadButton0";
            this.dialpadButton0.Size = new System.Drawing.Size(50, 40);
            this.dialpadButton0.TabIndex = 17;
            this.dialpadButton0.Tag = "0";
            this.dialpadButton0.Text = "0";
            this.dialpadButton0.UseVisualStyleBackColor = true;
            this.dialpadButton0.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // dialpadButtonPound
            // 
            this.dialpadButtonPound.Location = new System.Drawing.Point(118, 158);
            this.dialpadButtonPound.Name = "dialpadButtonPound";
            this.dialpadButtonPound.Size = new System.Drawing.Size(50, 40);
            this.dialpadButtonPound.TabIndex = 18;
            this.dialpadButtonPound.Tag = "11";
            this.dialpadButtonPound.Text = "#";
            this.dialpadButtonPound.UseVisualStyleBackColor = true;
            this.dialpadButtonPound.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // groupBoxPhoneACD
            // 
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDLoginButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDLogoutButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDAfterCallButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDBusyButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDNotReadyButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDReadyButton);
            this.groupBoxPhoneACD.Controls.Add(this.phoneACDWorkButton);
            this.groupBoxPhoneACD.Location = new System.Drawing.Point(194, 274);
            this.groupBoxPhoneACD.Name = "groupBoxPhoneACD";
            this.groupBoxPhoneACD.Size = new System.Drawing.Size(118, 264);
            this.groupBoxPhoneACD.TabIndex = 19;
            this.groupBoxPhoneACD.TabStop = false;
            this.groupBoxPhoneACD.Text = "ACD";
            // 
            // phoneACDLoginButton
            // 
            this.phoneACDLoginButton.Location = new System.Drawing.Point(10, 20);
            this.phoneACDLoginButton.Name = "phoneACDLoginButton";
            this.phoneACDLoginButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDLoginButton.TabIndex = 20;
            this.phoneACDLoginButton.Tag = "150";
            this.phoneACDLoginButton.Text = "Login";
            this.phoneACDLoginButton.UseVisualStyleBackColor = true;
            this.phoneACDLoginButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDLogoutButton
            // 
            this.phoneACDLogoutButton.Enabled = false;
            this.phoneACDLogoutButton.Location = new System.Drawing.Point(10, 54);
            this.phoneACDLogoutButton.Name = "phoneACDLogoutButton";
            this.phoneACDLogoutButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDLogoutButton.TabIndex = 21;
            this.phoneACDLogoutButton.Tag = "151";
            this.phoneACDLogoutButton.Text = "Logout";
            this.phoneACDLogoutButton.UseVisualStyleBackColor = true;
            this.phoneACDLogoutButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDAfterCallButton
            // 
            this.phoneACDAfterCallButton.Enabled = false;
            this.phoneACDAfterCallButton.Location = new System.Drawing.Point(10, 88);
            this.phoneACDAfterCallButton.Name = "phoneACDAfterCallButton";
            this.phoneACDAfterCallButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDAfterCallButton.TabIndex = 22;
            this.phoneACDAfterCallButton.Tag = "154";
            this.phoneACDAfterCallButton.Text = "After-Call";
            this.phoneACDAfterCallButton.UseVisualStyleBackColor = true;
            this.phoneACDAfterCallButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDBusyButton
            // 
            this.phoneACDBusyButton.Enabled = false;
            this.phoneACDBusyButton.Location = new System.Drawing.Point(10, 122);
            this.phoneACDBusyButton.Name = "phoneACDBusyButton";
            this.phoneACDBusyButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDBusyButton.TabIndex = 23;
            this.phoneACDBusyButton.Tag = "152";
            this.phoneACDBusyButton.Text = "Busy";
            this.phoneACDBusyButton.UseVisualStyleBackColor = true;
            this.phoneACDBusyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDNotReadyButton
            // 
            this.phoneACDNotReadyButton.Enabled = false;
            this.phoneACDNotReadyButton.Location = new System.Drawing.Point(10, 156);
            this.phoneACDNotReadyButton.Name = "phoneACDNotReadyButton";
            this.phoneACDNotReadyButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDNotReadyButton.TabIndex = 24;
            this.phoneACDNotReadyButton.Tag = "153";
            this.phoneACDNotReadyButton.Text = "Not-Ready";
            this.phoneACDNotReadyButton.UseVisualStyleBackColor = true;
            this.phoneACDNotReadyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDReadyButton
            // 
            this.phoneACDReadyButton.Enabled = false;
            this.phoneACDReadyButton.Location = new System.Drawing.Point(10, 190);
            this.phoneACDReadyButton.Name = "phoneACDReadyButton";
            this.phoneACDReadyButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDReadyButton.TabIndex = 25;
            this.phoneACDReadyButton.Tag = "156";
            this.phoneACDReadyButton.Text = "Ready";
            this.phoneACDReadyButton.UseVisualStyleBackColor = true;
            this.phoneACDReadyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // phoneACDWorkButton
            // 
            this.phoneACDWorkButton.Enabled = false;
            this.phoneACDWorkButton.Location = new System.Drawing.Point(10, 224);
            this.phoneACDWorkButton.Name = "phoneACDWorkButton";
            this.phoneACDWorkButton.Size = new System.Drawing.Size(98, 30);
            this.phoneACDWorkButton.TabIndex = 26;
            this.phoneACDWorkButton.Tag = "155";
            this.phoneACDWorkButton.Text = "Work";
            this.phoneACDWorkButton.UseVisualStyleBackColor = true;
            this.phoneACDWorkButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // groupBoxFunctions
            // 
            this.groupBoxFunctions.Controls.Add(this.buttonJoinPark);
            this.groupBoxFunctions.Controls.Add(this.buttonClearPark);
            this.groupBoxFunctions.Controls.Add(this.buttonStartPark);
            this.groupBoxFunctions.Controls.Add(this.buttonCompletePark);
            this.groupBoxFunctions.Controls.Add(this.buttonBlindTransfer);
            this.groupBoxFunctions.Controls.Add(this.buttonCancel);
            this.groupBoxFunctions.Controls.Add(this.buttonSwap);
            this.groupBoxFunctions.Controls.Add(this.buttonExecute);
            this.groupBoxFunctions.Controls.Add(this.buttonPark);
            this.groupBoxFunctions.Controls.Add(this.buttonRetrievePark);
            this.groupBoxFunctions.Controls.Add(this.buttonDrop);
            this.groupBoxFunctions.Controls.Add(this.buttonConference);
            this.groupBoxFunctions.Controls.Add(this.buttonTransfer);
            this.groupBoxFunctions.Controls.Add(this.buttonHold);
            this.groupBoxFunctions.Controls.Add(this.buttonRelease);
            this.groupBoxFunctions.Location = new System.Drawing.Point(320, 32);
            this.groupBoxFunctions.Name = "groupBoxFunctions";
            this.groupBoxFunctions.Size = new System.Drawing.Size(216, 312);
            this.groupBoxFunctions.TabIndex = 27;
            this.groupBoxFunctions.TabStop = false;
            this.groupBoxFunctions.Text = "Functions";
            // 
            // buttonJoinPark
            // 
            this.buttonJoinPark.Location = new System.Drawing.Point(10, 20);
            this.buttonJoinPark.Name = "buttonJoinPark";
            this.buttonJoinPark.Size = new System.Drawing.Size(96, 30);
            this.buttonJoinPark.TabIndex = 28;
            this.buttonJoinPark.Tag = "248";
            this.buttonJoinPark.Text = "Join Park";
            this.buttonJoinPark.UseVisualStyleBackColor = true;
            this.buttonJoinPark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonClearPark
            // 
            this.buttonClearPark.Location = new System.Drawing.Point(110, 20);
            this.buttonClearPark.Name = "buttonClearPark";
            this.buttonClearPark.Size = new System.Drawing.Size(96, 30);
            this.buttonClearPark.TabIndex = 29;
            this.buttonClearPark.Tag = "249";
            this.buttonClearPark.Text = "Clear Park";
            this.buttonClearPark.UseVisualStyleBackColor = true;
            this.buttonClearPark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonStartPark
            // 
            this.buttonStartPark.Location = new System.Drawing.Point(10, 56);
            this.buttonStartPark.Name = "buttonStartPark";
            this.buttonStartPark.Size = new System.Drawing.Size(96, 30);
            this.buttonStartPark.TabIndex = 30;
            this.buttonStartPark.Tag = "250";
            this.buttonStartPark.Text = "Start Park";
            this.buttonStartPark.UseVisualStyleBackColor = true;
            this.buttonStartPark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonCompletePark
            // 
            this.buttonCompletePark.Location = new System.Drawing.Point(110, 56);
            this.buttonCompletePark.Name = "buttonCompletePark";
            this.buttonCompletePark.Size = new System.Drawing.Size(96, 30);
            this.buttonCompletePark.TabIndex = 31;
            this.buttonCompletePark.Tag = "251";
            this.buttonCompletePark.Text = "Complete Park";
            this.buttonCompletePark.UseVisualStyleBackColor = true;
            this.buttonCompletePark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonBlindTransfer
            // 
            this.buttonBlindTransfer.Location = new System.Drawing.Point(10, 92);
            this.buttonBlindTransfer.Name = "buttonBlindTransfer";
            this.buttonBlindTransfer.Size = new System.Drawing.Size(96, 30);
            this.buttonBlindTransfer.TabIndex = 32;
            this.buttonBlindTransfer.Tag = "252";
            this.buttonBlindTransfer.Text = "Blind Transfer";
            this.buttonBlindTransfer.UseVisualStyleBackColor = true;
            this.buttonBlindTransfer.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(110, 92);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(96, 30);
            this.buttonCancel.TabIndex = 33;
            this.buttonCancel.Tag = "253";
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonSwap
            // 
            this.buttonSwap.Location = new System.Drawing.Point(10, 128);
            this.buttonSwap.Name = "buttonSwap";
            this.buttonSwap.Size = new System.Drawing.Size(96, 30);
            this.buttonSwap.TabIndex = 34;
            this.buttonSwap.Tag = "254";
            this.buttonSwap.Text = "Swap";
            this.buttonSwap.UseVisualStyleBackColor = true;
            this.buttonSwap.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonExecute
            // 
            this.buttonExecute.Location = new System.Drawing.Point(110, 128);
            this.buttonExecute.Name = "buttonExecute";
            this.buttonExecute.Size = new System.Drawing.Size(96, 30);
            this.buttonExecute.TabIndex = 35;
            this.buttonExecute.Tag = "255";
            this.buttonExecute.Text = "Execute";
            this.buttonExecute.UseVisualStyleBackColor = true;
            this.buttonExecute.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonPark
            // 
            this.buttonPark.Location = new System.Drawing.Point(10, 164);
            this.buttonPark.Name = "buttonPark";
            this.buttonPark.Size = new System.Drawing.Size(96, 30);
            this.buttonPark.TabIndex = 36;
            this.buttonPark.Tag = "256";
            this.buttonPark.Text = "Park";
            this.buttonPark.UseVisualStyleBackColor = true;
            this.buttonPark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonRetrievePark
            // 
            this.buttonRetrievePark.Location = new System.Drawing.Point(110, 164);
            this.buttonRetrievePark.Name = "buttonRetrievePark";
            this.buttonRetrievePark.Size = new System.Drawing.Size(96, 30);
            this.buttonRetrievePark.TabIndex = 37;
            this.buttonRetrievePark.Tag = "257";
            this.buttonRetrievePark.Text = "Retrieve Park";
            this.buttonRetrievePark.UseVisualStyleBackColor = true;
            this.buttonRetrievePark.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonDrop
            // 
            this.buttonDrop.Location = new System.Drawing.Point(10, 200);
            this.buttonDrop.Name = "buttonDrop";
            this.buttonDrop.Size = new System.Drawing.Size(96, 30);
            this.buttonDrop.TabIndex = 38;
            this.buttonDrop.Tag = "258";
            this.buttonDrop.Text = "Drop";
            this.buttonDrop.UseVisualStyleBackColor = true;
            this.buttonDrop.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonConference
            // 
            this.buttonConference.Location = new System.Drawing.Point(110, 200);
            this.buttonConference.Name = "buttonConference";
            this.buttonConference.Size = new System.Drawing.Size(96, 30);
            this.buttonConference.TabIndex = 39;
            this.buttonConference.Tag = "259";
            this.buttonConference.Text = "Conference";
            this.buttonConference.UseVisualStyleBackColor = true;
            this.buttonConference.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonTransfer
            // 
            this.buttonTransfer.Location = new System.Drawing.Point(10, 236);
            this.buttonTransfer.Name = "buttonTransfer";
            this.buttonTransfer.Size = new System.Drawing.Size(96, 30);
            this.buttonTransfer.TabIndex = 40;
            this.buttonTransfer.Tag = "260";
            this.buttonTransfer.Text = "Transfer";
            this.buttonTransfer.UseVisualStyleBackColor = true;
            this.buttonTransfer.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonHold
            // 
            this.buttonHold.Location = new System.Drawing.Point(110, 236);
            this.buttonHold.Name = "buttonHold";
            this.buttonHold.Size = new System.Drawing.Size(96, 30);
            this.buttonHold.TabIndex = 41;
            this.buttonHold.Tag = "261";
            this.buttonHold.Text = "Hold";
            this.buttonHold.UseVisualStyleBackColor = true;
            this.buttonHold.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // buttonRelease
            // 
            this.buttonRelease.Location = new System.Drawing.Point(10, 272);
            this.buttonRelease.Name = "buttonRelease";
            this.buttonRelease.Size = new System.Drawing.Size(96, 30);
            this.buttonRelease.TabIndex = 42;
            this.buttonRelease.Tag = "262";
            this.buttonRelease.Text = "Release";
            this.buttonRelease.UseVisualStyleBackColor = true;
            this.buttonRelease.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // groupBoxPark
            // 
            this.groupBoxPark.Controls.Add(this.parkedExtensionLabel);
            this.groupBoxPark.Controls.Add(this.labelParkedExtension);
            this.groupBoxPark.Location = new System.Drawing.Point(320, 350);
            this.groupBoxPark.Name = "groupBoxPark";
            this.groupBoxPark.Size = new System.Drawing.Size(216, 76);
            this.groupBoxPark.TabIndex = 43;
            this.groupBoxPark.TabStop = false;
            this.groupBoxPark.Text = "Park";
            // 
            // labelParkedExtension
            // 
            this.labelParkedExtension.AutoSize = true;
            this.labelParkedExtension.Location = new System.Drawing.Point(10, 20);
            this.labelParkedExtension.Name = "labelParkedExtension";
            this.labelParkedExtension.Size = new System.Drawing.Size(93, 13);
            this.labelParkedExtension.TabIndex = 44;
            this.labelParkedExtension.Text = "Parked extension:";
            // 
            // parkedExtensionLabel
            // 
            this.parkedExtensionLabel.BackColor = System.Drawing.SystemColors.Window;
            this.parkedExtensionLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.parkedExtensionLabel.Location = new System.Drawing.Point(10, 40);
            this.parkedExtensionLabel.Name = "parkedExtensionLabel";
            this.parkedExtensionLabel.Size = new System.Drawing.Size(196, 24);
            this.parkedExtensionLabel.TabIndex = 45;
            this.parkedExtensionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // callsListView
            // 
            this.callsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderCallId,
            this.columnHeaderDeviceId,
            this.columnHeaderCallType,
            this.columnHeaderCallState,
            this.columnHeaderAddressId,
            this.columnHeaderCallReason});
            this.callsListView.FullRowSelect = true;
            this.callsListView.HideSelection = false;
            this.callsListView.Location = new System.Drawing.Point(544, 32);
            this.callsListView.MultiSelect = false;
            this.callsListView.Name = "callsListView";
            this.callsListView.Size = new System.Drawing.Size(508, 150);
            this.callsListView.TabIndex = 46;
            this.callsListView.UseCompatibleStateImageBehavior = false;
            this.callsListView.View = System.Windows.Forms.View.Details;
            this.callsListView.SelectedIndexChanged += new System.EventHandler(this.callsListView_SelectedIndexChanged);
            // 
            // columnHeaderCallId
            // 
            this.columnHeaderCallId.Text = "Call Id";
            this.columnHeaderCallId.Width = 70;
            // 
            // columnHeaderDeviceId
            // 
            this.columnHeaderDeviceId.Text = "Device";
            this.columnHeaderDeviceId.Width = 120;
            // 
            // columnHeaderCallType
            // 
            this.columnHeaderCallType.Text = "Type";
            this.columnHeaderCallType.Width = 70;
            // 
            // columnHeaderCallState
            // 
            this.columnHeaderCallState.Text = "State";
            this.columnHeaderCallState.Width = 80;
            // 
            // columnHeaderAddressId
            // 
            this.columnHeaderAddressId.Text = "Line";
            this.columnHeaderAddressId.Width = 40;
            // 
            // columnHeaderCallReason
            // 
            this.columnHeaderCallReason.Text = "Reason";
            this.columnHeaderCallReason.Width = 110;
            // 
            // callDetailListView
            // 
            this.callDetailListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderName,
            this.columnHeaderValue});
            this.callDetailListView.FullRowSelect = true;
            this.callDetailListView.HideSelection = false;
            this.callDetailListView.Location = new System.Drawing.Point(544, 188);
            this.callDetailListView.MultiSelect = false;
            this.callDetailListView.Name = "callDetailListView";
            this.callDetailListView.Size = new System.Drawing.Size(508, 110);
            this.callDetailListView.TabIndex = 47;
            this.callDetailListView.UseCompatibleStateImageBehavior = false;
            this.callDetailListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderName
            // 
            this.columnHeaderName.Text = "Name";
            this.columnHeaderName.Width = 180;
            // 
            // columnHeaderValue
            // 
            this.columnHeaderValue.Text = "Value";
            this.columnHeaderValue.Width = 300;
            // 
            // groupBoxAgent
            // 
            this.groupBoxAgent.Controls.Add(this.functionACDLoginButton);
            this.groupBoxAgent.Controls.Add(this.functionACDLogoutButton);
            this.groupBoxAgent.Controls.Add(this.functionACDAfterCallButton);
            this.groupBoxAgent.Controls.Add(this.functionACDBusyButton);
            this.groupBoxAgent.Controls.Add(this.functionACDNotReadyButton);
            this.groupBoxAgent.Controls.Add(this.functionACDReadyButton);
            this.groupBoxAgent.Controls.Add(this.functionACDWorkButton);
            this.groupBoxAgent.Controls.Add(this.agentStatusLabel);
            this.groupBoxAgent.Controls.Add(this.labelAgentStatus);
            this.groupBoxAgent.Controls.Add(this.agentIdLabel);
            this.groupBoxAgent.Controls.Add(this.labelAgentId);
            this.groupBoxAgent.Location = new System.Drawing.Point(544, 304);
            this.groupBoxAgent.Name = "groupBoxAgent";
            this.groupBoxAgent.Size = new System.Drawing.Size(508, 100);
            this.groupBoxAgent.TabIndex = 48;
            this.groupBoxAgent.TabStop = false;
            this.groupBoxAgent.Text = "Agent";
            // 
            // labelAgentId
            // 
            this.labelAgentId.AutoSize = true;
            this.labelAgentId.Location = new System.Drawing.Point(10, 25);
            this.labelAgentId.Name = "labelAgentId";
            this.labelAgentId.Size = new System.Drawing.Size(38, 13);
            this.labelAgentId.TabIndex = 49;
            this.labelAgentId.Text = "Agent:";
            // 
            // agentIdLabel
            // 
            this.agentIdLabel.BackColor = System.Drawing.SystemColors.Window;
            this.agentIdLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.agentIdLabel.Location = new System.Drawing.Point(52, 20);
            this.agentIdLabel.Name = "agentIdLabel";
            this.agentIdLabel.Size = new System.Drawing.Size(130, 24);
            this.agentIdLabel.TabIndex = 50;
            this.agentIdLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // labelAgentStatus
            // 
            this.labelAgentStatus.AutoSize = true;
            this.labelAgentStatus.Location = new System.Drawing.Point(196, 25);
            this.labelAgentStatus.Name = "labelAgentStatus";
            this.labelAgentStatus.Size = new System.Drawing.Size(35, 13);
            this.labelAgentStatus.TabIndex = 51;
            this.labelAgentStatus.Text = "State:";
            // 
            // agentStatusLabel
            // 
            this.agentStatusLabel.BackColor = System.Drawing.SystemColors.Window;
            this.agentStatusLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.agentStatusLabel.Location = new System.Drawing.Point(236, 20);
            this.agentStatusLabel.Name = "agentStatusLabel";
            this.agentStatusLabel.Size = new System.Drawing.Size(262, 24);
            this.agentStatusLabel.TabIndex = 52;
            this.agentStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // functionACDLoginButton
            // 
            this.functionACDLoginButton.Location = new System.Drawing.Point(10, 58);
            this.functionACDLoginButton.Name = "functionACDLoginButton";
            this.functionACDLoginButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDLoginButton.TabIndex = 53;
            this.functionACDLoginButton.Tag = "150";
            this.functionACDLoginButton.Text = "Login";
            this.functionACDLoginButton.UseVisualStyleBackColor = true;
            this.functionACDLoginButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDLogoutButton
            // 
            this.functionACDLogoutButton.Enabled = false;
            this.functionACDLogoutButton.Location = new System.Drawing.Point(80, 58);
            this.functionACDLogoutButton.Name = "functionACDLogoutButton";
            this.functionACDLogoutButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDLogoutButton.TabIndex = 54;
            this.functionACDLogoutButton.Tag = "151";
            this.functionACDLogoutButton.Text = "Logout";
            this.functionACDLogoutButton.UseVisualStyleBackColor = true;
            this.functionACDLogoutButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDAfterCallButton
            // 
            this.functionACDAfterCallButton.Enabled = false;
            this.functionACDAfterCallButton.Location = new System.Drawing.Point(150, 58);
            this.functionACDAfterCallButton.Name = "functionACDAfterCallButton";
            this.functionACDAfterCallButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDAfterCallButton.TabIndex = 55;
            this.functionACDAfterCallButton.Tag = "154";
            this.functionACDAfterCallButton.Text = "After-Call";
            this.functionACDAfterCallButton.UseVisualStyleBackColor = true;
            this.functionACDAfterCallButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDBusyButton
            // 
            this.functionACDBusyButton.Enabled = false;
            this.functionACDBusyButton.Location = new System.Drawing.Point(220, 58);
            this.functionACDBusyButton.Name = "functionACDBusyButton";
            this.functionACDBusyButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDBusyButton.TabIndex = 56;
            this.functionACDBusyButton.Tag = "152";
            this.functionACDBusyButton.Text = "Busy";
            this.functionACDBusyButton.UseVisualStyleBackColor = true;
            this.functionACDBusyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDNotReadyButton
            // 
            this.functionACDNotReadyButton.Enabled = false;
            this.functionACDNotReadyButton.Location = new System.Drawing.Point(290, 58);
            this.functionACDNotReadyButton.Name = "functionACDNotReadyButton";
            this.functionACDNotReadyButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDNotReadyButton.TabIndex = 57;
            this.functionACDNotReadyButton.Tag = "153";
            this.functionACDNotReadyButton.Text = "Not-Ready";
            this.functionACDNotReadyButton.UseVisualStyleBackColor = true;
            this.functionACDNotReadyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDReadyButton
            // 
            this.functionACDReadyButton.Enabled = false;
            this.functionACDReadyButton.Location = new System.Drawing.Point(360, 58);
            this.functionACDReadyButton.Name = "functionACDReadyButton";
            this.functionACDReadyButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDReadyButton.TabIndex = 58;
            this.functionACDReadyButton.Tag = "156";
            this.functionACDReadyButton.Text = "Ready";
            this.functionACDReadyButton.UseVisualStyleBackColor = true;
            this.functionACDReadyButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // functionACDWorkButton
            // 
            this.functionACDWorkButton.Enabled = false;
            this.functionACDWorkButton.Location = new System.Drawing.Point(430, 58);
            this.functionACDWorkButton.Name = "functionACDWorkButton";
            this.functionACDWorkButton.Size = new System.Drawing.Size(66, 30);
            this.functionACDWorkButton.TabIndex = 59;
            this.functionACDWorkButton.Tag = "155";
            this.functionACDWorkButton.Text = "Work";
            this.functionACDWorkButton.UseVisualStyleBackColor = true;
            this.functionACDWorkButton.Click += new System.EventHandler(this.buttonPress_Click);
            // 
            // groupBoxQueues
            // 
            this.groupBoxQueues.Controls.Add(this.totalCallsInQueueLabel);
            this.groupBoxQueues.Controls.Add(this.labelTotalCallsInQueue);
            this.groupBoxQueues.Controls.Add(this.callsInQueueListView);
            this.groupBoxQueues.Location = new System.Drawing.Point(544, 410);
            this.groupBoxQueues.Name = "groupBoxQueues";
            this.groupBoxQueues.Size = new System.Drawing.Size(508, 134);
            this.groupBoxQueues.TabIndex = 60;
            this.groupBoxQueues.TabStop = false;
            this.groupBoxQueues.Text = "Calls In Queue";
            // 
            // callsInQueueListView
            // 
            this.callsInQueueListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderQueue,
            this.columnHeaderCalls});
            this.callsInQueueListView.FullRowSelect = true;
            this.callsInQueueListView.HideSelection = false;
            this.callsInQueueListView.Location = new System.Drawing.Point(10, 20);
            this.callsInQueueListView.MultiSelect = false;
            this.callsInQueueListView.Name = "callsInQueueListView";
            this.callsInQueueListView.Size = new System.Drawing.Size(360, 104);
            this.callsInQueueListView.TabIndex = 61;
            this.callsInQueueListView.UseCompatibleStateImageBehavior = false;
            this.callsInQueueListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderQueue
            // 
            this.columnHeaderQueue.Text = "Queue";
            this.columnHeaderQueue.Width = 240;
            // 
            // columnHeaderCalls
            // 
            this.columnHeaderCalls.Text = "Calls";
            this.columnHeaderCalls.Width = 90;
            // 
            // labelTotalCallsInQueue
            // 
            this.labelTotalCallsInQueue.AutoSize = true;
            this.labelTotalCallsInQueue.Location = new System.Drawing.Point(380, 20);
            this.labelTotalCallsInQueue.Name = "labelTotalCallsInQueue";
            this.labelTotalCallsInQueue.Size = new System.Drawing.Size(34, 13);
            this.labelTotalCallsInQueue.TabIndex = 62;
            this.labelTotalCallsInQueue.Text = "Total:";
            // 
            // totalCallsInQueueLabel
            // 
            this.totalCallsInQueueLabel.BackColor = System.Drawing.SystemColors.Window;
            this.totalCallsInQueueLabel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.totalCallsInQueueLabel.Location = new System.Drawing.Point(380, 40);
            this.totalCallsInQueueLabel.Name = "totalCallsInQueueLabel";
            this.totalCallsInQueueLabel.Size = new System.Drawing.Size(118, 24);
            this.totalCallsInQueueLabel.TabIndex = 63;
            this.totalCallsInQueueLabel.Text = "0";
            this.totalCallsInQueueLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBoxParkSlots
            // 
            this.groupBoxParkSlots.Controls.Add(this.parkExtensionsListView);
            this.groupBoxParkSlots.Location = new System.Drawing.Point(12, 550);
            this.groupBoxParkSlots.Name = "groupBoxParkSlots";
            this.groupBoxParkSlots.Size = new System.Drawing.Size(524, 162);
            this.groupBoxParkSlots.TabIndex = 64;
            this.groupBoxParkSlots.TabStop = false;
            this.groupBoxParkSlots.Text = "Park Slots";
            // 
            // parkExtensionsListView
            // 
            this.parkExtensionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderParkExtension,
            this.columnHeaderPickExtension,
            this.columnHeaderParkState,
            this.columnHeaderParkTime,
            this.columnHeaderRingbackExtension});
            this.parkExtensionsListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parkExtensionsListView.FullRowSelect = true;
            this.parkExtensionsListView.HideSelection = false;
            this.parkExtensionsListView.Location = new System.Drawing.Point(3, 16);
            this.parkExtensionsListView.MultiSelect = false;
            this.parkExtensionsListView.Name = "parkExtensionsListView";
            this.parkExtensionsListView.Size = new System.Drawing.Size(518, 143);
            this.parkExtensionsListView.TabIndex = 65;
            this.parkExtensionsListView.UseCompatibleStateImageBehavior = false;
            this.parkExtensionsListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderParkExtension
            // 
            this.columnHeaderParkExtension.Text = "Park Ext.";
            this.columnHeaderParkExtension.Width = 80;
            // 
            // columnHeaderPickExtension
            // 
            this.columnHeaderPickExtension.Text = "Pick Ext.";
            this.columnHeaderPickExtension.Width = 80;
            // 
            // columnHeaderParkState
            // 
            this.columnHeaderParkState.Text = "State";
            this.columnHeaderParkState.Width = 90;
            // 
            // columnHeaderParkTime
            // 
            this.columnHeaderParkTime.Text = "Park Time";
            this.columnHeaderParkTime.Width = 130;
            // 
            // columnHeaderRingbackExtension
            // 
            this.columnHeaderRingbackExtension.Text = "Ringback Ext.";
            this.columnHeaderRingbackExtension.Width = 100;
            // 
            // groupBoxParkReminders
            // 
            this.groupBoxParkReminders.Controls.Add(this.parkRemindersListView);
            this.groupBoxParkReminders.Location = new System.Drawing.Point(544, 550);
            this.groupBoxParkReminders.Name = "groupBoxParkReminders";
            this.groupBoxParkReminders.Size = new System.Drawing.Size(508, 162);
            this.groupBoxParkReminders.TabIndex = 66;
            this.groupBoxParkReminders.TabStop = false;
            this.groupBoxParkReminders.Text = "Park Reminders";
            // 
            // parkRemindersListView
            // 
            this.parkRemindersListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderReminderTime,
            this.columnHeaderReminderType,
            this.columnHeaderReminderMessage});
            this.parkRemindersListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parkRemindersListView.FullRowSelect = true;
            this.parkRemindersListView.HideSelection = false;
            this.parkRemindersListView.Location = new System.Drawing.Point(3, 16);
            this.parkRemindersListView.MultiSelect = false;
            this.parkRemindersListView.Name = "parkRemindersListView";
            this.parkRemindersListView.Size = new System.Drawing.Size(502, 143);
            this.parkRemindersListView.TabIndex = 67;
            this.parkRemindersListView.UseCompatibleStateImageBehavior = false;
            this.parkRemindersListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderReminderTime
            // 
            this.columnHeaderReminderTime.Text = "Time";
            this.columnHeaderReminderTime.Width = 90;
            // 
            // columnHeaderReminderType
            // 
            this.columnHeaderReminderType.Text = "Type";
            this.columnHeaderReminderType.Width = 110;
            // 
            // columnHeaderReminderMessage
            // 
            this.columnHeaderReminderMessage.Text = "Message";
            this.columnHeaderReminderMessage.Width = 280;
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.systemMessage,
            this.connectionStatus,
            this.sessionStatus,
            this.activeServerInfo});
            this.statusStrip.Location = new System.Drawing.Point(0, 714);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(1060, 22);
            this.statusStrip.SizingGrip = false;
            this.statusStrip.TabIndex = 68;
            this.statusStrip.Text = "statusStrip";
            // 
            // systemMessage
            // 
            this.systemMessage.Name = "systemMessage";
            this.systemMessage.Size = new System.Drawing.Size(655, 17);
            this.systemMessage.Spring = true;
            this.systemMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // connectionStatus
            // 
            this.connectionStatus.AutoSize = false;
            this.connectionStatus.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.connectionStatus.Name = "connectionStatus";
            this.connectionStatus.Size = new System.Drawing.Size(110, 17);
            this.connectionStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sessionStatus
            // 
            this.sessionStatus.AutoSize = false;
            this.sessionStatus.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.sessionStatus.Name = "sessionStatus";
            this.sessionStatus.Size = new System.Drawing.Size(110, 17);
            this.sessionStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // activeServerInfo
            // 
            this.activeServerInfo.AutoSize = false;
            this.activeServerInfo.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.activeServerInfo.Name = "activeServerInfo";
            this.activeServerInfo.Size = new System.Drawing.Size(150, 17);
            this.activeServerInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1060, 736);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.groupBoxParkReminders);
            this.Controls.Add(this.groupBoxParkSlots);
            this.Controls.Add(this.groupBoxQueues);
            this.Controls.Add(this.groupBoxAgent);
            this.Controls.Add(this.callDetailListView);
            this.Controls.Add(this.callsListView);
            this.Controls.Add(this.groupBoxPark);
            this.Controls.Add(this.groupBoxFunctions);
            this.Controls.Add(this.groupBoxPhoneACD);
            this.Controls.Add(this.groupBoxDialpad);
            this.Controls.Add(this.groupBoxLines);
            this.Controls.Add(this.display3);
            this.Controls.Add(this.display2);
            this.Controls.Add(this.display1);
            this.Controls.Add(this.menuStrip);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.menuStrip;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TorneLio";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.groupBoxLines.ResumeLayout(false);
            this.groupBoxDialpad.ResumeLayout(false);
            this.groupBoxPhoneACD.ResumeLayout(false);
            this.groupBoxFunctions.ResumeLayout(false);
            this.groupBoxPark.ResumeLayout(false);
            this.groupBoxPark.PerformLayout();
            this.groupBoxAgent.ResumeLayout(false);
            this.groupBoxAgent.PerformLayout();
            this.groupBoxQueues.ResumeLayout(false);
            this.groupBoxQueues.PerformLayout();
            this.groupBoxParkSlots.ResumeLayout(false);
            this.groupBoxParkReminders.ResumeLayout(false);
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem menuItemCall;
        private System.Windows.Forms.ToolStripMenuItem menuItemMakeCall;
        private System.Windows.Forms.ToolStripMenuItem menuItemTransfer;
        private System.Windows.Forms.ToolStripMenuItem menuItemConference;
        private System.Windows.Forms.ToolStripMenuItem menuItemSingleStepTransfer;
        private System.Windows.Forms.ToolStripMenuItem menuItemPark;
        private System.Windows.Forms.ToolStripMenuItem menuItemParkCall;
        private System.Windows.Forms.ToolStripMenuItem menuItemCompletePark;
        private System.Windows.Forms.ToolStripMenuItem menuItemRetrievePark;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparatorPark;
        private System.Windows.Forms.ToolStripMenuItem menuItemClearParkReminders;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgent;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentLogin;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentLogout;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentBusy;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentNotReady;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentAfterCall;
        private System.Windows.Forms.ToolStripMenuItem menuItemAgentWork;
        private System.Windows.Forms.ToolStripMenuItem menuItemView;
        private System.Windows.Forms.ToolStripMenuItem menuItemTrace;
        private TorneLio.RenrodorLabelControl display1;
        private TorneLio.RenrodorLabelControl display2;
        private TorneLio.RenrodorLabelControl display3;
        private System.Windows.Forms.GroupBox groupBoxLines;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelLines;
        private System.Windows.Forms.GroupBox groupBoxDialpad;
        private TorneLio.RenrodorButton dialpadButton1;
        private TorneLio.RenrodorButton dialpadButton2;
        private TorneLio.RenrodorButton dialpadButton3;
        private TorneLio.RenrodorButton dialpadButton4;
        private TorneLio.RenrodorButton dialpadButton5;
        private TorneLio.RenrodorButton dialpadButton6;
        private TorneLio.RenrodorButton dialpadButton7;
        private TorneLio.RenrodorButton dialpadButton8;
        private TorneLio.RenrodorButton dialpadButton9;
        private TorneLio.RenrodorButton dialpadButtonStar;
        private TorneLio.RenrodorButton dialpadButton0;
        private TorneLio.RenrodorButton dialpadButtonPound;
        private System.Windows.Forms.GroupBox groupBoxPhoneACD;
        private TorneLio.RenrodorButton phoneACDLoginButton;
        private TorneLio.RenrodorButton phoneACDLogoutButton;
        private TorneLio.RenrodorButton phoneACDAfterCallButton;
        private TorneLio.RenrodorButton phoneACDBusyButton;
        private TorneLio.RenrodorButton phoneACDNotReadyButton;
        private TorneLio.RenrodorButton phoneACDReadyButton;
        private TorneLio.RenrodorButton phoneACDWorkButton;
        private System.Windows.Forms.GroupBox groupBoxFunctions;
        private System.Windows.Forms.Button buttonJoinPark;
        private System.Windows.Forms.Button buttonClearPark;
        private System.Windows.Forms.Button buttonStartPark;
        private System.Windows.Forms.Button buttonCompletePark;
        private System.Windows.Forms.Button buttonBlindTransfer;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonSwap;
        private System.Windows.Forms.Button buttonExecute;
        private System.Windows.Forms.Button buttonPark;
        private System.Windows.Forms.Button buttonRetrievePark;
        private System.Windows.Forms.Button buttonDrop;
        private System.Windows.Forms.Button buttonConference;
        private System.Windows.Forms.Button buttonTransfer;
        private System.Windows.Forms.Button buttonHold;
        private System.Windows.Forms.Button buttonRelease;
        private System.Windows.Forms.GroupBox groupBoxPark;
        private System.Windows.Forms.Label labelParkedExtension;
        private TorneLio.RenrodorLabelControl parkedExtensionLabel;
        private TorneLio.CallListItemListView callsListView;
        private System.Windows.Forms.ColumnHeader columnHeaderCallId;
        private System.Windows.Forms.ColumnHeader columnHeaderDeviceId;
        private System.Windows.Forms.ColumnHeader columnHeaderCallType;
        private System.Windows.Forms.ColumnHeader columnHeaderCallState;
        private System.Windows.Forms.ColumnHeader columnHeaderAddressId;
        private System.Windows.Forms.ColumnHeader columnHeaderCallReason;
        private TorneLio.RenrodorDetailListView callDetailListView;
        private System.Windows.Forms.ColumnHeader columnHeaderName;
        private System.Windows.Forms.ColumnHeader columnHeaderValue;
        private System.Windows.Forms.GroupBox groupBoxAgent;
        private System.Windows.Forms.Label labelAgentId;
        private TorneLio.RenrodorLabelControl agentIdLabel;
        private System.Windows.Forms.Label labelAgentStatus;
        private TorneLio.RenrodorLabelControl agentStatusLabel;
        private TorneLio.RenrodorButton functionACDLoginButton;
        private TorneLio.RenrodorButton functionACDLogoutButton;
        private TorneLio.RenrodorButton functionACDAfterCallButton;
        private TorneLio.RenrodorButton functionACDBusyButton;
        private TorneLio.RenrodorButton functionACDNotReadyButton;
        private TorneLio.RenrodorButton functionACDReadyButton;
        private TorneLio.RenrodorButton functionACDWorkButton;
        private System.Windows.Forms.GroupBox groupBoxQueues;
        private TorneLio.CallsInQueueListView callsInQueueListView;
        private System.Windows.Forms.ColumnHeader columnHeaderQueue;
        private System.Windows.Forms.ColumnHeader columnHeaderCalls;
        private System.Windows.Forms.Label labelTotalCallsInQueue;
        private TorneLio.RenrodorLabelControl totalCallsInQueueLabel;
        private System.Windows.Forms.GroupBox groupBoxParkSlots;
        private TorneLio.ParkExtensionsListView parkExtensionsListView;
        private System.Windows.Forms.ColumnHeader columnHeaderParkExtension;
        private System.Windows.Forms.ColumnHeader columnHeaderPickExtension;
        private System.Windows.Forms.ColumnHeader columnHeaderParkState;
        private System.Windows.Forms.ColumnHeader columnHeaderParkTime;
        private System.Windows.Forms.ColumnHeader columnHeaderRingbackExtension;
        private System.Windows.Forms.GroupBox groupBoxParkReminders;
        private TorneLio.ParkRemindersListView parkRemindersListView;
        private System.Windows.Forms.ColumnHeader columnHeaderReminderTime;
        private System.Windows.Forms.ColumnHeader columnHeaderReminderType;
        private System.Windows.Forms.ColumnHeader columnHeaderReminderMessage;
        private TorneLio.RenrodorStatusStrip statusStrip;
        private TorneLio.RenrodorToolStripStatusLabel systemMessage;
        private TorneLio.RenrodorToolStripStatusLabel connectionStatus;
        private TorneLio.RenrodorToolStripStatusLabel sessionStatus;
        private TorneLio.RenrodorToolStripStatusLabel activeServerInfo;
    }
}
