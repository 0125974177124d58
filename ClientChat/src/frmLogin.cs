/*
 * A login dialog that fills its mode list from the shared AlertBoxHelper when it loads and, when
 * restoring is on, puts back the saved user and mode. On Login it checks the input, points the
 * helper at the server for the chosen mode and checks for an update, closing the dialog if one was
 * installed. It then connects through the shared AlertBoxSoc, sends one LOGIN line and reads one
 * answer line. Success stores the user, level and password in the helper and, when restoring is
 * on, saves the user and mode to the local configuration; refusals and exceptions go to the status
 * label.
 */
using System;
using System.Windows.Forms;
using ClientChat.Config;
using ClientChat.Core;

namespace ClientChat
{
    public partial class frmLogin : Form
    {
        public frmLogin()
        {
            InitializeComponent();
        }

        private void frmLogin_Load(object sender, EventArgs e)
        {
            this.comboBoxConnectionMode.Items.AddRange(AlertBoxHelper.Instance.GetConnectionMode().ToArray());
            // Index 0 is selected first so a mode is chosen even when nothing is restored; the
            // saved LoginMode then overrides it.
            this.comboBoxConnectionMode.SelectedIndex = 0;
            if (AlertBoxHelper.Instance.RestoreSelection)
            {
                this.textBoxUserId.Text = AlertBoxHelper.Instance.User;
                this.comboBoxConnectionMode.SelectedIndex = AlertBoxHelper.Instance.LoginMode;
            }
        }

        private void buttonLogin_Click(object sender, EventArgs e)
        {
            string user = this.textBoxUserId.Text.Trim();
            // Only the User ID is trimmed; the password is sent as typed.
            string password = this.textBoxPassword.Text;
            if (user.Length == 0 || password.Length == 0)
            {
                this.labelStatus.Text = "Enter the User ID and the password.";
                return;
            }

            AlertBoxHelper helper = AlertBoxHelper.Instance;
            try
            {
                // The chosen mode sets the server that the connect below uses.
                helper.SetServerIPAndPort(this.comboBoxConnectionMode.SelectedIndex);
                // A new version was installed beside the program, which must start again to use it.
                if (helper.DownloadAvailableVersion())
                {
                    MessageBox.Show("A new version has been installed. Start the application again.", this.Text);
                    this.Close();
                    return;
                }

                AlertBoxSoc.Instance.Connect(helper.ServerIP, helper.ServerPortNumber);
                AlertBoxSoc.Instance.ChatSoc.Send(AlertBoxSoc.Instance.GetBytes("LOGIN|" + user + "|" + password + "|" + helper.MACAddress + "|" + helper.Version + "\n"));
                // The server answers "OK|level" or "FAIL|reason".
                string[] answer = AlertBoxSoc.Instance.GetString(AlertBoxSoc.Instance.ChatSoc.ReceiveLine()).Split('|');
                // A bare "OK" splits into one field and so takes the refusal branch, showing
                // "Login refused: OK".
                if (answer[0] == "OK" && answer.Length > 1)
                {
                    helper.SetUser(user, answer[1]);
                    helper.UserPwd = password;
                    this.labelStatus.Text = "Logged in as " + user + ", level " + answer[1] + ".";
                    if (helper.RestoreSelection)
                    {
                        helper.LoclConfiguration.WriteString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser, user);
                        helper.LoclConfiguration.WriteInt(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginMode, helper.LoginMode);
                        helper.LoclConfiguration.Save();
                    }
                }
                else
                {
                    // The last field is the reason, so "FAIL|Wrong password" shows "Login refused:
                    // Wrong password".
                    this.labelStatus.Text = "Login refused: " + answer[answer.Length - 1];
                }
            }
            catch (Exception ex)
            {
                this.labelStatus.Text = "Connection error: " + ex.Message;
                ex.WriteLog(nameof(buttonLogin_Click));
            }
        }

        private void buttonExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
