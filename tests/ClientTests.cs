/*
 * Runs the client and its helpers against real processes: programs started under mono with their
 * own HOME, a Python chat server and a Python web server on free ports. One test checks the
 * settings file written on first start, one drives the login window through empty, refused,
 * accepted and failing logins, one checks the log format, and one runs the updater in a child
 * process over unchanged, failing and successful updates. Children run from a copy of the build
 * folder, so their settings and logs land in a scratch folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ClientChat;
using ClientChat.Config;
using ClientChat.Core;
using CoreFrameworkLibrary;
using CoreFrameworkLibrary.Interfaces;
using Xunit;

namespace Tests
{
    // A modal dialog disables the other windows, so the classes that open windows never run at once.
    [Collection("Windows")]
    public class ClientTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so TestSupport.Init runs before every one.
        /// </summary>
        public ClientTests() { TestSupport.Init(); }

        /// <summary>A copy of the built program's folder, so a child process finds it there.</summary>
        private static string CopyOfProgramFolder()
        {
            string Folder = TestSupport.NewFolder();
            // Only the files at the top of the build folder are copied, not its subfolders, into a
            // new folder on each call.
            foreach (string File in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                System.IO.File.Copy(File, Path.Combine(Folder, Path.GetFileName(File)));
            return Folder;
        }

        private static Process Start(string Exe, string Arguments, string Home)
        {
            // Programs run under mono with the path quoted; standard output is redirected so the
            // update test can read the child's answer, and HOME is set to the given folder.
            ProcessStartInfo Info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + Arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            Info.EnvironmentVariables["HOME"] = Home;
            return Process.Start(Info);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FirstStartImportsOldSettingsAndWritesTheDefaults(bool OldSettings)
        {
            string Folder = CopyOfProgramFolder();
            string Home = TestSupport.NewFolder();
            if (OldSettings)
                Assert.True(Start(Path.Combine(Folder, "Tests.exe"), "save-settings", Home).WaitForExit(30000));

            string Settings = Path.Combine(Folder, "Config", "ClientChat", "GarvetorChat.xml");
            Process Program = Start(Path.Combine(Folder, "ClientChat.exe"), "", Home);
            try
            {
                // The wait ends once the file holds the closing PortVSAT, Network and Config tags,
                // so it is read only after the last setting has been written.
                Assert.True(TestSupport.WaitFor(() => File.Exists(Settings) && File.ReadAllText(Settings).Contains("</PortVSAT>\n  </Network>\n</Config>"), 30000));
            }
            finally
            {
                // The program stays open with its window, so it is killed once the file is in
                // place or the wait has failed.
                Program.Kill();
            }
            XmlConfiguration Config = new XmlConfiguration(Settings);
            // The old user " carol " comes back trimmed to "carol"; with no old settings the user
            // is empty and the mode is absent, so the default -1 is read.
            Assert.Equal(OldSettings ? "carol" : "", Config.ReadString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser));
            Assert.Equal(OldSettings ? (int)Modes.VSAT : -1, Config.ReadInt(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginMode, -1));
            // The popup setting follows the old AkabPopup value, while update downloading is on in
            // both cases.
            Assert.Equal(OldSettings, Config.ReadBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DisablePopUp));
            Assert.True(Config.ReadBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DownloadUpdate));
            Assert.Equal("192.168.41.146", Config.ReadString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLan));
            Assert.Equal(30609, Config.ReadInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortVsat));
        }

        private static T Find<T>(Form Window, string Name) where T : Control
        {
            // Controls.Find with true also searches nested controls, and Single throws unless
            // exactly one control has the name.
            return (T)Window.Controls.Find(Name, true).Single();
        }

        [Fact]
        public void LoginWindowLogsInRefusesAndReportsConnectionErrors()
        {
            int Port = TestSupport.FreePort();
            string Users = Path.Combine(TestSupport.NewFolder(), "users.txt");
            // One line per user: name, password and level.
            File.WriteAllText(Users, "alice secret 3\n");
            Process Chat = TestSupport.StartPython(TestSupport.Stub("chatserver", "chat_server.py") + " " + Port + " \"" + Users + "\"", Port);
            string Settings = Path.Combine(TestSupport.NewFolder(), "GarvetorChat.xml");
            XmlConfiguration Config = new XmlConfiguration(Settings);
            Config.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLan, "127.0.0.1");
            Config.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLan, Port);
            Config.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLL, "127.0.0.1");
            // The LL address gets a free port of its own, used by the failing login at the end.
            Config.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLL, TestSupport.FreePort());
            Config.WriteString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser, "bob");
            Config.WriteInt(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginMode, (int)Modes.LAN);
            // Loaded into the shared helper before the window is built, so its Load handler
            // restores bob and LAN from this configuration.
            AlertBoxHelper.Instance.LoadLocalConfig(Config);

            frmLogin Window = new frmLogin();
            try
            {
                Window.Show();
                TextBox User = Find<TextBox>(Window, "textBoxUserId");
                TextBox Password = Find<TextBox>(Window, "textBoxPassword");
                ComboBox Mode = Find<ComboBox>(Window, "comboBoxConnectionMode");
                Button Login = Find<Button>(Window, "buttonLogin");
                Label Status = Find<Label>(Window, "labelStatus");
                // The last user and mode are restored.
                Assert.Equal("bob", User.Text);
                Assert.Equal("LAN", Mode.Text);

                Login.PerformClick();
                // An empty password stops the click before any connection is made.
                Assert.Equal("Enter the User ID and the password.", Status.Text);
                Assert.False(AlertBoxSoc.Instance.ChatSoc.Connected);

                User.Text = "alice";
                Password.Text = "wrong";
                Login.PerformClick();
                // The server answers a wrong password with a FAIL line whose last field is shown.
                Assert.Equal("Login refused: Wrong password", Status.Text);

                Password.Text = "secret";
                Login.PerformClick();
                Assert.Equal("Logged in as alice, level 3.", Status.Text);
                Assert.Equal("alice", AlertBoxHelper.Instance.User);
                Assert.Equal("3", AlertBoxHelper.Instance.UserLevel);
                // Reading the file anew shows that the saved user reached disk.
                Assert.Equal("alice", new XmlConfiguration(Settings).ReadString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser));

                // Nothing listens on the Lease Line port.
                AlertBoxSoc.Instance.ChatSoc.Disconnect();
                Mode.SelectedIndex = (int)Modes.Lease_Line;
                Login.PerformClick();
                Assert.StartsWith("Connection error: ", Status.Text);
                // The exception was written to the default file logger, whose entries name the
                // method.
                Assert.Contains("Method : buttonLogin_Click", File.ReadAllText(((IFileLogger)CoreFramework.DefaultLogger).FileName));
            }
            finally
            {
                Window.Close();
                // The shared socket is disconnected and the server killed even when an assertion
                // fails, so later tests start unconnected.
                AlertBoxSoc.Instance.ChatSoc.Disconnect();
                Chat.Kill();
            }
        }

        [Fact]
        public void CommonFunctionsWriteEventsAndErrorsToTheDefaultLog()
        {
            "user alice logged in".WriteMessage();
            // WriteLog takes the method first and the message second; the entry lists Message,
            // Method, then Error with the exception's text.
            new InvalidOperationException("broken pipe").WriteLog("SendMessage", "while sending");
            IFileLogger Log = (IFileLogger)CoreFramework.DefaultLogger;
            // The log is named by its creation time on a 24-hour clock.
            Assert.Matches(@"\d{8}-([01]\d|2[0-3])[0-5]\d[0-5]\d\.txt$", Log.FileName);
            string Text = File.ReadAllText(Log.FileName);
            Assert.Contains(" : EventLog :- user alice logged in", Text);
            Assert.Contains("Message : while sending\nMethod : SendMessage\nError : broken pipe", Text);
        }

        [Fact]
        public void UpdateDownloadsUnpacksAndInstallsANewerVersion()
        {
            string Folder = CopyOfProgramFolder();
            // A marker file shows whether an install replaced the program's files.
            File.WriteAllText(Path.Combine(Folder, "readme.txt"), "old");
            string Site = TestSupport.NewFolder();
            using (Ionic.Zip.ZipFile Zip = new Ionic.Zip.ZipFile())
            {
                Zip.AddEntry("readme.txt", "new");
                Zip.AddEntry("added.txt", "added");
                Zip.Save(Path.Combine(Site, "update.zip"));
            }
            // An update whose file cannot take the place of a folder of the program.
            Directory.CreateDirectory(Path.Combine(Folder, "plugins"));
            using (Ionic.Zip.ZipFile Zip = new Ionic.Zip.ZipFile())
            {
                Zip.AddEntry("readme.txt", "new");
                Zip.AddEntry("plugins", "file");
                Zip.Save(Path.Combine(Site, "broken.zip"));
            }
            int Port = TestSupport.FreePort();
            // A Python web server serves the Site folder on the loopback interface.
            Process Web = TestSupport.StartPython("-m http.server --bind 127.0.0.1 --directory \"" + Site + "\" " + Port, Port);
            string Settings = Path.Combine(Folder, "settings.xml");
            XmlConfiguration Config = new XmlConfiguration(Settings);
            // The child loads this settings file and reads version.txt from the web server through
            // this link.
            Config.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkLL, "http://127.0.0.1:" + Port + "/version.txt");
            Config.Save();
            try
            {
                // The offered version is the one installed: nothing happens.
                File.WriteAllText(Path.Combine(Site, "version.txt"), "Update=Y\nVersion=1\nFile=update.zip");
                // The child's HOME is the program folder, and its standard output holds only the
                // result of DownloadAvailableVersion.
                Process Child = Start(Path.Combine(Folder, "Tests.exe"), "update \"" + Settings + "\"", Folder);
                Assert.Equal("False", Child.StandardOutput.ReadToEnd());
                Assert.Equal("old", File.ReadAllText(Path.Combine(Folder, "readme.txt")));

                // An install that fails part way puts the old files back and does not close.
                File.WriteAllText(Path.Combine(Site, "version.txt"), "Update=Y\nVersion=2\nFile=broken.zip");
                Child = Start(Path.Combine(Folder, "Tests.exe"), "update \"" + Settings + "\"", Folder);
                Assert.Equal("False", Child.StandardOutput.ReadToEnd());
                Assert.Equal("old", File.ReadAllText(Path.Combine(Folder, "readme.txt")));
                // The download folder is removed after the failed install as well.
                Assert.False(Directory.Exists(Path.Combine(Folder, "download")));

                // Lines end at any end of line, and only there.
                File.WriteAllText(Path.Combine(Site, "lines.txt"), "Version=2|beta\r\nFile=update.zip\rUpdate=Y\n");
                // "\r\n", a lone "\r" and "\n" each end a line, '|' splits nothing, and the
                // closing "\n" leaves an empty fourth line.
                Assert.Equal(new[] { "Version=2|beta", "File=update.zip", "Update=Y", "" }, new DownloadHelper().GetTextContent("http://127.0.0.1:" + Port + "/lines.txt"));

                File.WriteAllText(Path.Combine(Site, "version.txt"), "Update=Y\nVersion=2\nFile=update.zip");
                Child = Start(Path.Combine(Folder, "Tests.exe"), "update \"" + Settings + "\"", Folder);
                // Version 2 is newer than the installed 1, so update.zip is installed and True is
                // printed.
                Assert.Equal("True", Child.StandardOutput.ReadToEnd());
            }
            finally
            {
                Web.Kill();
            }
            Assert.Equal("new", File.ReadAllText(Path.Combine(Folder, "readme.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(Folder, "added.txt")));
            // The replaced file is kept under backup with its old text.
            Assert.Equal("old", File.ReadAllText(Path.Combine(Folder, "backup", "readme.txt")));
            Assert.False(Directory.Exists(Path.Combine(Folder, "download")));
            // The program's log lies in its own Log folder.
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(Folder, "Log", "Tests", DateTime.Today.ToString("ddMMyyyy"))));
        }
    }
}
