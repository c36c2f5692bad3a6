namespace jalroTix
{
    partial class frmMain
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.lblloginError = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pnlLoginTxtPassword = new System.Windows.Forms.TextBox();
            this.pnlLoginTxtEmailAddress = new System.Windows.Forms.TextBox();
            this.pnlLoginBtnLogin = new System.Windows.Forms.Button();
            this.pnlLogin = new System.Windows.Forms.Panel();
            this.pnlConfigFirst = new System.Windows.Forms.Panel();
            this.pnlConfigFirstBtnCancel = new System.Windows.Forms.Button();
            this.pnlConfigFirstBtnNext = new System.Windows.Forms.Button();
            this.pnlConfigFirstBtnSelectDalrotiaGroup = new System.Windows.Forms.Button();
            this.pnlConfigFirstTxtDalrotiaGroupsToSync = new System.Windows.Forms.TextBox();
            this.pnlConfigFirstLblSubheaderTwo = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.pnlConfigFirstGrpbxFilter = new System.Windows.Forms.GroupBox();
            this.pnlConfigFirstBtnGroupNameFilterClear = new System.Windows.Forms.Button();
            this.pnlConfigFirstLblQueryOr = new System.Windows.Forms.Label();
            this.pnlConfigFirstBtnSelectFilterGroupName = new System.Windows.Forms.Button();
            this.pnlConfigFirstRbGroupName = new System.Windows.Forms.RadioButton();
            this.pnlConfigFirstRbLdapQuery = new System.Windows.Forms.RadioButton();
            this.pnlConfigFirstTxtGroupName = new System.Windows.Forms.TextBox();
            this.pnlConfigFirstTxtLdapQuery = new System.Windows.Forms.TextBox();
            this.pnlConfigFirstBtnAddADRoot = new System.Windows.Forms.Button();
            this.pnlConfigFirstLstbxADRoots = new System.Windows.Forms.ListBox();
            this.pnlConfigFirstLblSubheaderOne = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.frmMainToolTipOU = new System.Windows.Forms.ToolTip(this.components);
            this.pnlConfigSecond = new System.Windows.Forms.Panel();
            this.pnlConfigSecondBtnSaveAndSync = new System.Windows.Forms.Button();
            this.pnlConfigSecondBtnBack = new System.Windows.Forms.Button();
            this.pnlConfigSecondBtnCancel = new System.Windows.Forms.Button();
            this.pnlConfigSecondLblDetail = new System.Windows.Forms.Label();
            this.pnlConfigSecondNumInterval = new System.Windows.Forms.NumericUpDown();
            this.pnlConfigSecondBtnSelectLogFolderPath = new System.Windows.Forms.Button();
            this.pnlConfigSecondTxtLogFolderPath = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.pnlLogin.SuspendLayout();
            this.pnlConfigFirst.SuspendLayout();
            this.pnlConfigFirstGrpbxFilter.SuspendLayout();
            this.pnlConfigSecond.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlConfigSecondNumInterval)).BeginInit();
            this.SuspendLayout();
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(44, 46);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(281, 13);
            this.label4.TabIndex = 15;
            this.label4.Text = "Please enter the admin credentials for your dalrotia account";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(164, 13);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(48, 20);
            this.label3.TabIndex = 14;
            this.label3.Text = "Login";
            // 
            // lblloginError
            // 
            this.lblloginError.AutoSize = true;
            this.lblloginError.ForeColor = System.Drawing.Color.Red;
            this.lblloginError.Location = new System.Drawing.Point(60, 149);
            this.lblloginError.Name = "lblloginError";
            this.lblloginError.Size = new System.Drawing.Size(0, 13);
            this.lblloginError.TabIndex = 13;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(44, 119);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 12;
            this.label2.Text = "Password";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(25, 86);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "Email address";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pnlLoginTxtPassword
            // 
            this.pnlLoginTxtPassword.Location = new System.Drawing.Point(103, 116);
            this.pnlLoginTxtPassword.Name = "pnlLoginTxtPassword";
            this.pnlLoginTxtPassword.PasswordChar = '*';
            this.pnlLoginTxtPassword.Size = new System.Drawing.Size(236, 20);
            this.pnlLoginTxtPassword.TabIndex = 10;
            this.pnlLoginTxtPassword.KeyDown += new System.Windows.Forms.KeyEventHandler(this.pnlLoginTxtPassword_KeyDown);
            // 
            // pnlLoginTxtEmailAddress
            // 
            this.pnlLoginTxtEmailAddress.Location = new System.Drawing.Point(103, 83);
            this.pnlLoginTxtEmailAddress.Name = "pnlLoginTxtEmailAddress";
            this.pnlLoginTxtEmailAddress.Size = new System.Drawing.Size(236, 20);
            this.pnlLoginTxtEmailAddress.TabIndex = 9;
            // 
            // pnlLoginBtnLogin
            // 
            this.pnlLoginBtnLogin.Location = new System.Drawing.Point(168, 165);
            this.pnlLoginBtnLogin.Name = "pnlLoginBtnLogin";
            this.pnlLoginBtnLogin.Size = new System.Drawing.Size(75, 23);
            this.pnlLoginBtnLogin.TabIndex = 8;
            this.pnlLoginBtnLogin.Text = "Login";
            this.pnlLoginBtnLogin.UseVisualStyleBackColor = true;
            this.pnlLoginBtnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // pnlLogin
            // 
            this.pnlLogin.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pnlLogin.Controls.Add(this.label3);
            this.pnlLogin.Controls.Add(this.label4);
            this.pnlLogin.Controls.Add(this.pnlLoginBtnLogin);
            this.pnlLogin.Controls.Add(this.pnlLoginTxtEmailAddress);
            this.pnlLogin.Controls.Add(this.lblloginError);
            this.pnlLogin.Controls.Add(this.pnlLoginTxtPassword);
            this.pnlLogin.Controls.Add(this.label2);
            this.pnlLogin.Controls.Add(this.label1);
            this.pnlLogin.Location = new System.Drawing.Point(12, 12);
            this.pnlLogin.Name = "pnlLogin";
            this.pnlLogin.Size = new System.Drawing.Size(538, 40);
            this.pnlLogin.TabIndex = 16;
            // 
            // pnlConfigFirst
            // 
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstBtnCancel);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstBtnNext);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstBtnSelectDalrotiaGroup);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstTxtDalrotiaGroupsToSync);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstLblSubheaderTwo);
            this.pnlConfigFirst.Controls.Add(this.label6);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstGrpbxFilter);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstBtnAddADRoot);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstLstbxADRoots);
            this.pnlConfigFirst.Controls.Add(this.pnlConfigFirstLblSubheaderOne);
            this.pnlConfigFirst.Controls.Add(this.label5);
            this.pnlConfigFirst.Location = new System.Drawing.Point(6, 58);
            this.pnlConfigFirst.Name = "pnlConfigFirst";
            this.pnlConfigFirst.Size = new System.Drawing.Size(937, 466);
            this.pnlConfigFirst.TabIndex = 17;
            // 
            // pnlConfigFirstBtnCancel
            // 
            this.pnlConfigFirstBtnCancel.Location = new System.Drawing.Point(20, 417);
            this.pnlConfigFirstBtnCancel.Name = "pnlConfigFirstBtnCancel";
            this.pnlConfigFirstBtnCancel.Size = new System.Drawing.Size(62, 23);
            this.pnlConfigFirstBtnCancel.TabIndex = 19;
            this.pnlConfigFirstBtnCancel.Text = "Cancel";
            this.pnlConfigFirstBtnCancel.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnCancel.Click += new System.EventHandler(this.pnlConfigFirstBtnCancel_Click);
            // 
            // pnlConfigFirstBtnNext
            // 
            this.pnlConfigFirstBtnNext.Location = new System.Drawing.Point(823, 417);
            this.pnlConfigFirstBtnNext.Name = "pnlConfigFirstBtnNext";
            this.pnlConfigFirstBtnNext.Size = new System.Drawing.Size(78, 23);
            this.pnlConfigFirstBtnNext.TabIndex = 18;
            this.pnlConfigFirstBtnNext.Text = "Next";
            this.pnlConfigFirstBtnNext.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnNext.Click += new System.EventHandler(this.pnlConfigFirstBtnNext_Click);
            // 
            // pnlConfigFirstBtnSelectDalrotiaGroup
            // 
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Image = ((System.Drawing.Image)(resources.GetObject("pnlConfigFirstBtnSelectDalrotiaGroup.Image")));
            this.pnlConfigFirstBtnSelectDalrotiaGroup.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Location = new System.Drawing.Point(823, 331);
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Name = "pnlConfigFirstBtnSelectDalrotiaGroup";
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Size = new System.Drawing.Size(78, 50);
            this.pnlConfigFirstBtnSelectDalrotiaGroup.TabIndex = 15;
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Text = "Search Groups";
            this.pnlConfigFirstBtnSelectDalrotiaGroup.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.pnlConfigFirstBtnSelectDalrotiaGroup.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnSelectDalrotiaGroup.Click += new System.EventHandler(this.pnlConfigFirstBtnSelectDalrotiaGroup_Click);
            // 
            // pnlConfigFirstTxtDalrotiaGroupsToSync
            // 
            this.pnlConfigFirstTxtDalrotiaGroupsToSync.Location = new System.Drawing.Point(23, 331);
            this.pnlConfigFirstTxtDalrotiaGroupsToSync.Multiline = true;
            this.pnlConfigFirstTxtDalrotiaGroupsToSync.Name = "pnlConfigFirstTxtDalrotiaGroupsToSync";
            this.pnlConfigFirstTxtDalrotiaGroupsToSync.Size = new System.Drawing.Size(794, 50);
            this.pnlConfigFirstTxtDalrotiaGroupsToSync.TabIndex = 14;
            // 
            // pnlConfigFirstLblSubheaderTwo
            // 
            this.pnlConfigFirstLblSubheaderTwo.AutoSize = true;
            this.pnlConfigFirstLblSubheaderTwo.Location = new System.Drawing.Point(20, 297);
            this.pnlConfigFirstLblSubheaderTwo.Name = "pnlConfigFirstLblSubheaderTwo";
            this.pnlConfigFirstLblSubheaderTwo.Size = new System.Drawing.Size(157, 13);
            this.pnlConfigFirstLblSubheaderTwo.TabIndex = 13;
            this.pnlConfigFirstLblSubheaderTwo.Text = "pnlConfigFirstLblSubheaderTwo";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label6.Location = new System.Drawing.Point(16, 268);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(236, 20);
            this.label6.TabIndex = 11;
            this.label6.Text = "Configure Sync Filter for Groups";
            // 
            // pnlConfigFirstGrpbxFilter
            // 
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstBtnGroupNameFilterClear);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstLblQueryOr);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstBtnSelectFilterGroupName);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstRbGroupName);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstRbLdapQuery);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstTxtGroupName);
            this.pnlConfigFirstGrpbxFilter.Controls.Add(this.pnlConfigFirstTxtLdapQuery);
            this.pnlConfigFirstGrpbxFilter.Enabled = false;
            this.pnlConfigFirstGrpbxFilter.Location = new System.Drawing.Point(594, 59);
            this.pnlConfigFirstGrpbxFilter.Name = "pnlConfigFirstGrpbxFilter";
            this.pnlConfigFirstGrpbxFilter.Size = new System.Drawing.Size(307, 179);
            this.pnlConfigFirstGrpbxFilter.TabIndex = 10;
            this.pnlConfigFirstGrpbxFilter.TabStop = false;
            this.pnlConfigFirstGrpbxFilter.Text = "additional Query filter for the selected OU";
            // 
            // pnlConfigFirstBtnGroupNameFilterClear
            // 
            this.pnlConfigFirstBtnGroupNameFilterClear.Image = global::jalroTix.Properties.Resources.clear;
            this.pnlConfigFirstBtnGroupNameFilterClear.Location = new System.Drawing.Point(265, 33);
            this.pnlConfigFirstBtnGroupNameFilterClear.Name = "pnlConfigFirstBtnGroupNameFilterClear";
            this.pnlConfigFirstBtnGroupNameFilterClear.Size = new System.Drawing.Size(25, 24);
            this.pnlConfigFirstBtnGroupNameFilterClear.TabIndex = 18;
            this.pnlConfigFirstBtnGroupNameFilterClear.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnGroupNameFilterClear.Click += new System.EventHandler(this.pnlConfigFirstBtnGroupNameFilterClear_Click);
            // 
            // pnlConfigFirstLblQueryOr
            // 
            this.pnlConfigFirstLblQueryOr.AutoSize = true;
            this.pnlConfigFirstLblQueryOr.Location = new System.Drawing.Point(35, 70);
            this.pnlConfigFirstLblQueryOr.Name = "pnlConfigFirstLblQueryOr";
            this.pnlConfigFirstLblQueryOr.Size = new System.Drawing.Size(16, 13);
            this.pnlConfigFirstLblQueryOr.TabIndex = 17;
            this.pnlConfigFirstLblQueryOr.Text = "or";
            // 
            // pnlConfigFirstBtnSelectFilterGroupName
            // 
            this.pnlConfigFirstBtnSelectFilterGroupName.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pnlConfigFirstBtnSelectFilterGroupName.Location = new System.Drawing.Point(209, 33);
            this.pnlConfigFirstBtnSelectFilterGroupName.Name = "pnlConfigFirstBtnSelectFilterGroupName";
            this.pnlConfigFirstBtnSelectFilterGroupName.Size = new System.Drawing.Size(50, 24);
            this.pnlConfigFirstBtnSelectFilterGroupName.TabIndex = 16;
            this.pnlConfigFirstBtnSelectFilterGroupName.Text = "Select";
            this.pnlConfigFirstBtnSelectFilterGroupName.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.pnlConfigFirstBtnSelectFilterGroupName.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnSelectFilterGroupName.Click += new System.EventHandler(this.pnlConfigFirstBtnSelectFilterGroupName_Click);
            // 
            // pnlConfigFirstRbGroupName
            // 
            this.pnlConfigFirstRbGroupName.AutoSize = true;
            this.pnlConfigFirstRbGroupName.Location = new System.Drawing.Point(14, 38);
            this.pnlConfigFirstRbGroupName.Name = "pnlConfigFirstRbGroupName";
            this.pnlConfigFirstRbGroupName.Size = new System.Drawing.Size(54, 17);
            this.pnlConfigFirstRbGroupName.TabIndex = 5;
            this.pnlConfigFirstRbGroupName.TabStop = true;
            this.pnlConfigFirstRbGroupName.Text = "Group";
            this.pnlConfigFirstRbGroupName.UseVisualStyleBackColor = true;
            this.pnlConfigFirstRbGroupName.CheckedChanged += new System.EventHandler(this.pnlConfigFirstRadioButton_CheckedChanged);
            // 
            // pnlConfigFirstRbLdapQuery
            // 
            this.pnlConfigFirstRbLdapQuery.AutoSize = true;
            this.pnlConfigFirstRbLdapQuery.Location = new System.Drawing.Point(14, 97);
            this.pnlConfigFirstRbLdapQuery.Name = "pnlConfigFirstRbLdapQuery";
            this.pnlConfigFirstRbLdapQuery.Size = new System.Drawing.Size(56, 30);
            this.pnlConfigFirstRbLdapQuery.TabIndex = 6;
            this.pnlConfigFirstRbLdapQuery.TabStop = true;
            this.pnlConfigFirstRbLdapQuery.Text = "LDAP \r\nQuery";
            this.pnlConfigFirstRbLdapQuery.UseVisualStyleBackColor = true;
            this.pnlConfigFirstRbLdapQuery.CheckedChanged += new System.EventHandler(this.pnlConfigFirstRadioButton_CheckedChanged);
            // 
            // pnlConfigFirstTxtGroupName
            // 
            this.pnlConfigFirstTxtGroupName.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigFirstTxtGroupName.Location = new System.Drawing.Point(74, 35);
            this.pnlConfigFirstTxtGroupName.Name = "pnlConfigFirstTxtGroupName";
            this.pnlConfigFirstTxtGroupName.ReadOnly = true;
            this.pnlConfigFirstTxtGroupName.Size = new System.Drawing.Size(129, 20);
            this.pnlConfigFirstTxtGroupName.TabIndex = 3;
            this.pnlConfigFirstTxtGroupName.TextChanged += new System.EventHandler(this.pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);
            // 
            // pnlConfigFirstTxtLdapQuery
            // 
            this.pnlConfigFirstTxtLdapQuery.Location = new System.Drawing.Point(75, 74);
            this.pnlConfigFirstTxtLdapQuery.Multiline = true;
            this.pnlConfigFirstTxtLdapQuery.Name = "pnlConfigFirstTxtLdapQuery";
            this.pnlConfigFirstTxtLdapQuery.Size = new System.Drawing.Size(215, 88);
            this.pnlConfigFirstTxtLdapQuery.TabIndex = 4;
            this.pnlConfigFirstTxtLdapQuery.TextChanged += new System.EventHandler(this.pnlConfigFirstTxtGroupNameOrLdapQuery_TextChanged);
            // 
            // pnlConfigFirstBtnAddADRoot
            // 
            this.pnlConfigFirstBtnAddADRoot.Image = global::jalroTix.Properties.Resources.plus;
            this.pnlConfigFirstBtnAddADRoot.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pnlConfigFirstBtnAddADRoot.Location = new System.Drawing.Point(20, 205);
            this.pnlConfigFirstBtnAddADRoot.Name = "pnlConfigFirstBtnAddADRoot";
            this.pnlConfigFirstBtnAddADRoot.Size = new System.Drawing.Size(171, 33);
            this.pnlConfigFirstBtnAddADRoot.TabIndex = 7;
            this.pnlConfigFirstBtnAddADRoot.Text = "Add Organizational Unit";
            this.pnlConfigFirstBtnAddADRoot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.pnlConfigFirstBtnAddADRoot.UseVisualStyleBackColor = true;
            this.pnlConfigFirstBtnAddADRoot.Click += new System.EventHandler(this.pnlConfigFirstBtnAddADRoot_Click);
            // 
            // pnlConfigFirstLstbxADRoots
            // 
            this.pnlConfigFirstLstbxADRoots.FormattingEnabled = true;
            this.pnlConfigFirstLstbxADRoots.Location = new System.Drawing.Point(20, 65);
            this.pnlConfigFirstLstbxADRoots.Name = "pnlConfigFirstLstbxADRoots";
            this.pnlConfigFirstLstbxADRoots.Size = new System.Drawing.Size(559, 134);
            this.pnlConfigFirstLstbxADRoots.TabIndex = 4;
            this.pnlConfigFirstLstbxADRoots.SelectedIndexChanged += new System.EventHandler(this.pnlConfigFirstLstbxADRoots_SelectedIndexChanged);
            this.pnlConfigFirstLstbxADRoots.KeyUp += new System.Windows.Forms.KeyEventHandler(this.pnlConfigFirstLstbxADRoots_KeyUp);
            this.pnlConfigFirstLstbxADRoots.MouseMove += new System.Windows.Forms.MouseEventHandler(this.pnlConfigFirstLstbxADRoots_MouseMove);
            // 
            // pnlConfigFirstLblSubheaderOne
            // 
            this.pnlConfigFirstLblSubheaderOne.AutoSize = true;
            this.pnlConfigFirstLblSubheaderOne.Location = new System.Drawing.Point(22, 37);
            this.pnlConfigFirstLblSubheaderOne.Name = "pnlConfigFirstLblSubheaderOne";
            this.pnlConfigFirstLblSubheaderOne.Size = new System.Drawing.Size(156, 13);
            this.pnlConfigFirstLblSubheaderOne.TabIndex = 1;
            this.pnlConfigFirstLblSubheaderOne.Text = "pnlConfigFirstLblSubheaderOne";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(16, 13);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(225, 20);
            this.label5.TabIndex = 0;
            this.label5.Text = "Configure Sync Filter for Users";
            // 
            // pnlConfigSecond
            // 
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondBtnSaveAndSync);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondBtnBack);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondBtnCancel);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondLblDetail);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondNumInterval);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondBtnSelectLogFolderPath);
            this.pnlConfigSecond.Controls.Add(this.pnlConfigSecondTxtLogFolderPath);
            this.pnlConfigSecond.Controls.Add(this.label10);
            this.pnlConfigSecond.Controls.Add(this.label9);
            this.pnlConfigSecond.Controls.Add(this.label8);
            this.pnlConfigSecond.Controls.Add(this.label7);
            this.pnlConfigSecond.Location = new System.Drawing.Point(6, 541);
            this.pnlConfigSecond.Name = "pnlConfigSecond";
            this.pnlConfigSecond.Size = new System.Drawing.Size(937, 238);
            this.pnlConfigSecond.TabIndex = 18;
            // 
            // pnlConfigSecondBtnSaveAndSync
            // 
            this.pnlConfigSecondBtnSaveAndSync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlConfigSecondBtnSaveAndSync.Location = new System.Drawing.Point(803, 196);
            this.pnlConfigSecondBtnSaveAndSync.Name = "pnlConfigSecondBtnSaveAndSync";
            this.pnlConfigSecondBtnSaveAndSync.Size = new System.Drawing.Size(106, 23);
            this.pnlConfigSecondBtnSaveAndSync.TabIndex = 12;
            this.pnlConfigSecondBtnSaveAndSync.Text = "Save and Sync";
            this.pnlConfigSecondBtnSaveAndSync.UseVisualStyleBackColor = true;
            this.pnlConfigSecondBtnSaveAndSync.Click += new System.EventHandler(this.pnlConfigSecondBtnSaveAndSync_Click);
            // 
            // pnlConfigSecondBtnBack
            // 
            this.pnlConfigSecondBtnBack.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlConfigSecondBtnBack.Location = new System.Drawing.Point(702, 196);
            this.pnlConfigSecondBtnBack.Name = "pnlConfigSecondBtnBack";
            this.pnlConfigSecondBtnBack.Size = new System.Drawing.Size(75, 23);
            this.pnlConfigSecondBtnBack.TabIndex = 11;
            this.pnlConfigSecondBtnBack.Text = "Back";
            this.pnlConfigSecondBtnBack.UseVisualStyleBackColor = true;
            this.pnlConfigSecondBtnBack.Click += new System.EventHandler(this.pnlConfigSecondBtnBack_Click);
            // 
            // pnlConfigSecondBtnCancel
            // 
            this.pnlConfigSecondBtnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pnlConfigSecondBtnCancel.Location = new System.Drawing.Point(20, 196);
            this.pnlConfigSecondBtnCancel.Name = "pnlConfigSecondBtnCancel";
            this.pnlConfigSecondBtnCancel.Size = new System.Drawing.Size(75, 23);
            this.pnlConfigSecondBtnCancel.TabIndex = 10;
            this.pnlConfigSecondBtnCancel.Text = "Cancel";
            this.pnlConfigSecondBtnCancel.UseVisualStyleBackColor = true;
            this.pnlConfigSecondBtnCancel.Click += new System.EventHandler(this.pnlConfigSecondBtnCancel_Click);
            // 
            // pnlConfigSecondLblDetail
            // 
            this.pnlConfigSecondLblDetail.AutoSize = true;
            this.pnlConfigSecondLblDetail.Location = new System.Drawing.Point(33, 156);
            this.pnlConfigSecondLblDetail.Name = "pnlConfigSecondLblDetail";
            this.pnlConfigSecondLblDetail.Size = new System.Drawing.Size(129, 13);
            this.pnlConfigSecondLblDetail.TabIndex = 9;
            this.pnlConfigSecondLblDetail.Text = "pnlConfigSecondLblDetail";
            // 
            // pnlConfigSecondNumInterval
            // 
            this.pnlConfigSecondNumInterval.Location = new System.Drawing.Point(136, 57);
            this.pnlConfigSecondNumInterval.Maximum = new decimal(new int[] {
            43200,
            0,
            0,
            0});
            this.pnlConfigSecondNumInterval.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.pnlConfigSecondNumInterval.Name = "pnlConfigSecondNumInterval";
            this.pnlConfigSecondNumInterval.Size = new System.Drawing.Size(70, 20);
            this.pnlConfigSecondNumInterval.TabIndex = 8;
            this.pnlConfigSecondNumInterval.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
            // 
            // pnlConfigSecondBtnSelectLogFolderPath
            // 
            this.pnlConfigSecondBtnSelectLogFolderPath.Location = new System.Drawing.Point(136, 120);
            this.pnlConfigSecondBtnSelectLogFolderPath.Name = "pnlConfigSecondBtnSelectLogFolderPath";
            this.pnlConfigSecondBtnSelectLogFolderPath.Size = new System.Drawing.Size(105, 23);
            this.pnlConfigSecondBtnSelectLogFolderPath.TabIndex = 7;
            this.pnlConfigSecondBtnSelectLogFolderPath.Text = "Select Folder";
            this.pnlConfigSecondBtnSelectLogFolderPath.UseVisualStyleBackColor = true;
            this.pnlConfigSecondBtnSelectLogFolderPath.Click += new System.EventHandler(this.pnlConfigSecondBtnSelectLogFolderPath_Click);
            // 
            // pnlConfigSecondTxtLogFolderPath
            // 
            this.pnlConfigSecondTxtLogFolderPath.BackColor = System.Drawing.SystemColors.Window;
            this.pnlConfigSecondTxtLogFolderPath.Location = new System.Drawing.Point(136, 94);
            this.pnlConfigSecondTxtLogFolderPath.Name = "pnlConfigSecondTxtLogFolderPath";
            this.pnlConfigSecondTxtLogFolderPath.Size = new System.Drawing.Size(486, 20);
            this.pnlConfigSecondTxtLogFolderPath.TabIndex = 6;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(49, 96);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(81, 13);
            this.label10.TabIndex = 5;
            this.label10.Text = "Log file location";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(212, 59);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(43, 13);
            this.label9.TabIndex = 4;
            this.label9.Text = "minutes";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(33, 59);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(97, 13);
            this.label8.TabIndex = 2;
            this.label8.Text = "Perform sync every";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label7.Location = new System.Drawing.Point(13, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(178, 20);
            this.label7.TabIndex = 1;
            this.label7.Text = "Additional Configuration";
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1042, 811);
            this.Controls.Add(this.pnlConfigSecond);
            this.Controls.Add(this.pnlLogin);
            this.Controls.Add(this.pnlConfigFirst);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "dalrotia AD Sync Configuration";
            this.pnlLogin.ResumeLayout(false);
            this.pnlLogin.PerformLayout();
            this.pnlConfigFirst.ResumeLayout(false);
            this.pnlConfigFirst.PerformLayout();
            this.pnlConfigFirstGrpbxFilter.ResumeLayout(false);
            this.pnlConfigFirstGrpbxFilter.PerformLayout();
            this.pnlConfigSecond.ResumeLayout(false);
            this.pnlConfigSecond.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pnlConfigSecondNumInterval)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label lblloginError;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox pnlLoginTxtPassword;
        private System.Windows.Forms.TextBox pnlLoginTxtEmailAddress;
        private System.Windows.Forms.Button pnlLoginBtnLogin;
        private System.Windows.Forms.Panel pnlLogin;
        private System.Windows.Forms.Panel pnlConfigFirst;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label pnlConfigFirstLblSubheaderOne;
        private System.Windows.Forms.ListBox pnlConfigFirstLstbxADRoots;
        private System.Windows.Forms.Button pnlConfigFirstBtnAddADRoot;
        private System.Windows.Forms.GroupBox pnlConfigFirstGrpbxFilter;
        private System.Windows.Forms.RadioButton pnlConfigFirstRbGroupName;
        private System.Windows.Forms.RadioButton pnlConfigFirstRbLdapQuery;
        private System.Windows.Forms.TextBox pnlConfigFirstTxtGroupName;
        private System.Windows.Forms.TextBox pnlConfigFirstTxtLdapQuery;
        private System.Windows.Forms.ToolTip frmMainToolTipOU;
        private System.Windows.Forms.Label pnlConfigFirstLblSubheaderTwo;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox pnlConfigFirstTxtDalrotiaGroupsToSync;
        private System.Windows.Forms.Button pnlConfigFirstBtnSelectDalrotiaGroup;
        private System.Windows.Forms.Button pnlConfigFirstBtnNext;
        private System.Windows.Forms.Button pnlConfigFirstBtnCancel;
        private System.Windows.Forms.Panel pnlConfigSecond;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox pnlConfigSecondTxtLogFolderPath;
        private System.Windows.Forms.Button pnlConfigSecondBtnSelectLogFolderPath;
        private System.Windows.Forms.NumericUpDown pnlConfigSecondNumInterval;
        private System.Windows.Forms.Label pnlConfigSecondLblDetail;
        private System.Windows.Forms.Button pnlConfigSecondBtnSaveAndSync;
        private System.Windows.Forms.Button pnlConfigSecondBtnBack;
        private System.Windows.Forms.Button pnlConfigSecondBtnCancel;
        private System.Windows.Forms.Button pnlConfigFirstBtnSelectFilterGroupName;
        private System.Windows.Forms.Label pnlConfigFirstLblQueryOr;
        private System.Windows.Forms.Button pnlConfigFirstBtnGroupNameFilterClear;
    }
}
