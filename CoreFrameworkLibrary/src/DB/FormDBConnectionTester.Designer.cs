using System;

namespace CoreFrameworkLibrary.DB
{
    partial class FormDBConnectionTester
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
            this.groupBoxConnectionParams = new System.Windows.Forms.GroupBox();
            this.comboBoxRDBMSTypes = new System.Windows.Forms.ComboBox();
            this.labelRDBMSType = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelUserId = new System.Windows.Forms.Label();
            this.textBoxUserId = new System.Windows.Forms.TextBox();
            this.labelDatabaseName = new System.Windows.Forms.Label();
            this.textBoxDatabaseName = new System.Windows.Forms.TextBox();
            this.labelServerAddress = new System.Windows.Forms.Label();
            this.textBoxServerAddress = new System.Windows.Forms.TextBox();
            this.buttonCheckConnection = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.groupBoxConnectionParams.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConnectionParams
            // 
            this.groupBoxConnectionParams.BackColor = System.Drawing.Color.LightGray;
            this.groupBoxConnectionParams.Controls.Add(this.comboBoxRDBMSTypes);
            this.groupBoxConnectionParams.Controls.Add(this.labelRDBMSType);
            this.groupBoxConnectionParams.Controls.Add(this.labelPassword);
            this.groupBoxConnectionParams.Controls.Add(this.textBoxPassword);
            this.groupBoxConnectionParams.Controls.Add(this.labelUserId);
            this.groupBoxConnectionParams.Controls.Add(this.textBoxUserId);
            this.groupBoxConnectionParams.Controls.Add(this.labelDatabaseName);
            this.groupBoxConnectionParams.Controls.Add(this.textBoxDatabaseName);
            this.groupBoxConnectionParams.Controls.Add(this.labelServerAddress);
            this.groupBoxConnectionParams.Controls.Add(this.textBoxServerAddress);
            this.groupBoxConnectionParams.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBoxConnectionParams.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxConnectionParams.Location = new System.Drawing.Point(0, 0);
            this.groupBoxConnectionParams.Name = "groupBoxConnectionParams";
            this.groupBoxConnectionParams.Size = new System.Drawing.Size(224, 279);
            this.groupBoxConnectionParams.TabIndex = 0;
            this.groupBoxConnectionParams.TabStop = false;
            this.groupBoxConnectionParams.Text = "Connection Params";
            // 
            // comboBoxRDBMSTypes
            // 
            this.comboBoxRDBMSTypes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRDBMSTypes.FormattingEnabled = true;
            this.comboBoxRDBMSTypes.Items.AddRange(new object[] {
            "MSSQL",
            "Oracle",
            "MYSQL"});
            this.comboBoxRDBMSTypes.Location = new System.Drawing.Point(14, 237);
            this.comboBoxRDBMSTypes.Name = "comboBoxRDBMSTypes";
            this.comboBoxRDBMSTypes.Size = new System.Drawing.Size(180, 21);
            this.comboBoxRDBMSTypes.TabIndex = 4;
            // 
            // labelRDBMSType
            // 
            this.labelRDBMSType.AutoSize = true;
            this.labelRDBMSType.Location = new System.Drawing.Point(12, 221);
            this.labelRDBMSType.Name = "labelRDBMSType";
            this.labelRDBMSType.Size = new System.Drawing.Size(81, 13);
            this.labelRDBMSType.TabIndex = 8;
            this.labelRDBMSType.Text = "RDBMS Type";
            // 
            // labelPassword
            // 
            this.labelPassword.AutoSize = true;
            this.labelPassword.Location = new System.Drawing.Point(11, 170);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(61, 13);
            this.labelPassword.TabIndex = 7;
            this.labelPassword.Text = "Password";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(14, 188);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(180, 21);
            this.textBoxPassword.TabIndex = 3;
            // 
            // labelUserId
            // 
            this.labelUserId.AutoSize = true;
            this.labelUserId.Location = new System.Drawing.Point(11, 118);
            this.labelUserId.Name = "labelUserId";
            this.labelUserId.Size = new System.Drawing.Size(49, 13);
            this.labelUserId.TabIndex = 5;
            this.labelUserId.Text = "User Id";
            // 
            // textBoxUserId
            // 
            this.textBoxUserId.Location = new System.Drawing.Point(14, 136);
            this.textBoxUserId.Name = "textBoxUserId";
            this.textBoxUserId.Size = new System.Drawing.Size(180, 21);
            this.textBoxUserId.TabIndex = 2;
            // 
            // labelDatabaseName
            // 
            this.labelDatabaseName.AutoSize = true;
            this.labelDatabaseName.Location = new System.Drawing.Point(11, 69);
            this.labelDatabaseName.Name = "labelDatabaseName";
            this.labelDatabaseName.Size = new System.Drawing.Size(98, 13);
            this.labelDatabaseName.TabIndex = 3;
            this.labelDatabaseName.Text = "Database Name";
            // 
            // textBoxDatabaseName
            // 
            this.textBoxDatabaseName.Location = new System.Drawing.Point(14, 87);
            this.textBoxDatabaseName.Name = "textBoxDatabaseName";
            this.textBoxDatabaseName.Size = new System.Drawing.Size(180, 21);
            this.textBoxDatabaseName.TabIndex = 1;
            // 
            // labelServerAddress
            // 
            this.labelServerAddress.AutoSize = true;
            this.labelServerAddress.Location = new System.Drawing.Point(11, 23);
            this.labelServerAddress.Name = "labelServerAddress";
            this.labelServerAddress.Size = new System.Drawing.Size(96, 13);
            this.labelServerAddress.TabIndex = 1;
            this.labelServerAddress.Text = "Server Address";
            // 
            // textBoxServerAddress
            // 
            this.textBoxServerAddress.AllowDrop = true;
            this.textBoxServerAddress.Location = new System.Drawing.Point(14, 41);
            this.textBoxServerAddress.Name = "textBoxServerAddress";
            this.textBoxServerAddress.Size = new System.Drawing.Size(180, 21);
            this.textBoxServerAddress.TabIndex = 0;
            // 
            // buttonCheckConnection
            // 
            this.buttonCheckConnection.Location = new System.Drawing.Point(237, 41);
            this.buttonCheckConnection.Name = "buttonCheckConnection";
            this.buttonCheckConnection.Size = new System.Drawing.Size(154, 23);
            this.buttonCheckConnection.TabIndex = 1;
            this.buttonCheckConnection.Text = "Check";
            this.buttonCheckConnection.UseVisualStyleBackColor = true;
            this.buttonCheckConnection.Click += new System.EventHandler(this.buttonCheckConnection_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point(237, 85);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(154, 23);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // FormDBConnectionTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 279);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonCheckConnection);
            this.Controls.Add(this.groupBoxConnectionParams);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormDBConnectionTester";
            this.Text = "Database connection test";
            this.Load += new System.EventHandler(this.FormDBConnectionTester_Load);
            this.groupBoxConnectionParams.ResumeLayout(false);
            this.groupBoxConnectionParams.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBoxConnectionParams;
        private System.Windows.Forms.Label labelServerAddress;
        private System.Windows.Forms.TextBox textBoxServerAddress;
        private System.Windows.Forms.Label labelDatabaseName;
        private System.Windows.Forms.TextBox textBoxDatabaseName;
        private System.Windows.Forms.Label labelUserId;
        private System.Windows.Forms.TextBox textBoxUserId;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.TextBox textBoxPassword;
        private System.Windows.Forms.Label labelRDBMSType;
        private System.Windows.Forms.ComboBox comboBoxRDBMSTypes;
        private System.Windows.Forms.Button buttonCheckConnection;
        private System.Windows.Forms.Button buttonCancel;
    }
}
