using System;
using System.Windows.Forms;

namespace CoreFrameworkLibrary.DB
{
    public partial class FormDBConnectionTester : System.Windows.Forms.Form
    {
        private DBConnectionManager F_DBConnectionManager;
        public FormDBConnectionTester(DBConnectionManager Manager)
        {
            F_DBConnectionManager = Manager;
            InitializeComponent();
        }
        private void CheckConnection()
        {
            // The assertion sits outside the try, so a null connection throws AssertionFailed to
            // the caller instead of showing a message.
            DBConnection Connection = F_DBConnectionManager.CreateConnection(null);
            Assertion.Assigned(Connection, true);
            try
            {
                Connection.Active = true;
                // DialogResult is set before deactivating. On a modal form this closes the dialog
                // with OK once the handler returns, even if deactivation then throws.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                Connection.Active = false;
                this.Close();
            }
            catch (System.Exception ex)
            {
                // On failure the dialog stays open and keeps its earlier DialogResult, so the user
                // can edit the fields and check again.
                MessageBox.Show("Exception while checking for connection. " + ex.Message+'\n'+ex.StackTrace);
            }
        }
        private void buttonCheckConnection_Click(object sender, EventArgs e)
        {
            //update the Connectionmanagers params
            F_DBConnectionManager.Params.DatabaseName = this.textBoxDatabaseName.Text;
            F_DBConnectionManager.Params.Password = this.textBoxPassword.Text;
            F_DBConnectionManager.Params.UserName = this.textBoxUserId.Text;
            F_DBConnectionManager.Params.ServerAddress = this.textBoxServerAddress.Text;
            // The combo index is cast straight to RDBMSType, so the item order MSSQL, Oracle,
            // MYSQL must match the enum order. The combo takes no typed text, so one is selected.
            F_DBConnectionManager.Params.DatabaseType = (RDBMSType)this.comboBoxRDBMSTypes.SelectedIndex;

            CheckConnection();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.Close();
        }
        /// <summary>
        /// Starts the Modal Dialog 
        /// </summary>
        /// <param name="Manager"></param>
        /// <returns></returns>
        public static bool Execute(DBConnectionManager Manager)
        {
            Application.EnableVisualStyles();
            using (FormDBConnectionTester Dialog = new FormDBConnectionTester(Manager))
            {
                Dialog.ShowDialog();
                // Only a successful check gives OK. Cancel and closing the window do not.
                return Dialog.DialogResult == System.Windows.Forms.DialogResult.OK;
            }
        }
        public DBConnectionManager Manager
        {
            get
            {
                return F_DBConnectionManager;
            }
        }

        private void FormDBConnectionTester_Load(object sender, EventArgs e)
        {
            // An enum value outside the three combo items makes SelectedIndex throw
            // ArgumentOutOfRangeException.
            this.comboBoxRDBMSTypes.SelectedIndex = (int)F_DBConnectionManager.Params.DatabaseType;
            this.textBoxDatabaseName.Text = F_DBConnectionManager.Params.DatabaseName;
            this.textBoxServerAddress.Text = F_DBConnectionManager.Params.ServerAddress;
            this.textBoxUserId.Text = F_DBConnectionManager.Params.UserName;
            this.textBoxPassword.Text = F_DBConnectionManager.Params.Password;
            //this is a forced operation as when the connection params are given by the user
            //the application should check if it can connect into the db 
            CheckConnection();
        }
    }
}
