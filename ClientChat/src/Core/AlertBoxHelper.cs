/*
 * Keeps the client's process-wide settings in one shared instance: current user, login mode,
 * server address and port, popup and restore flags, and the machine's MAC address.
 * LoadRegistryToXML copies old registry settings into the XML file and fills default links,
 * addresses and ports. LoadLocalConfig must run before SetServerIPAndPort or
 * DownloadAvailableVersion, because both read through the configuration it stores.
 * DownloadAvailableVersion fetches a three-line remote descriptor and may download a zip and swap
 * the program's files, keeping backups for rollback. Its result tells the caller whether new files
 * were put in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using ClientChat.Config;
using CoreFrameworkLibrary.Interfaces;

namespace ClientChat.Core
{
    /// <summary>
    /// Stored as an integer index in declaration order: Lease_Line 0, LAN 1, VSAT 2, Internet 3.
    /// Reordering these members changes the meaning of saved login modes.
    /// </summary>
    public enum Modes
    {
        Lease_Line,
        LAN,
        VSAT,
        Internet
    }
    public class AlertBoxHelper
    {
        public bool RestoreSelection;
        public bool DisablePopUp;
        /// <summary>
        /// Stays -1 until SetServerIPAndPort reads a port, or if the port key is missing.
        /// </summary>
        public int ServerPortNumber { get; private set; } = -1;
        public string ServerIP { get; private set; }
        /// <summary>
        /// Created once on first use of the type; the private constructor means this is the only
        /// instance.
        /// </summary>
        public static AlertBoxHelper Instance { get; } = new AlertBoxHelper();
        public string User { get; private set; }
        public string UserLevel { get; private set; }
        public int LoginMode;
        public string UserPwd;
        public static bool isPwdExpired;

        public CoreFrameworkLibrary.XmlConfiguration LoclConfiguration { get; private set; }

        public readonly string Version = "1.1.1";

        public string MACAddress { get; private set; }

        public readonly string DownloadVersion = "1";

        public bool CanReconnect { get; set; }

        private AlertBoxHelper()
        {
            SetLocalMac();
        }

        public void SetUser(string user,string userLevel)
        {
            User = user;
            UserLevel = userLevel;
        }
        
        /// <summary>
        /// Moves legacy per-user registry values into the XML configuration, then always writes
        /// empty version links, update downloads enabled, and one fixed address and port for all
        /// four modes. The method ends with Save.
        /// </summary>
        public void LoadRegistryToXML(CoreFrameworkLibrary.XmlConfiguration loclConfiguration)
        {
            var userSetting = Microsoft.VisualBasic.Interaction.GetAllSettings("AkAlertBox", "AkSettings");

            // GetAllSettings gives null where the old settings do not exist.
            for (int i = 0; userSetting != null && i < userSetting.Length / 2; i++)
            {
                // Each row of the returned two-column array is a name in column 0 and its value in
                // column 1, so Length / 2 is the row count.
                var name = userSetting[i, 0].Trim();
                switch (name.ToUpper())
                {
                    case "AKABUSER":
                        loclConfiguration.WriteString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser, userSetting[i, 1].Trim());
                        break;
                    case "AKABMODE":
                        // Turns the stored mode text into its enum index; for example "Lease Line"
                        // becomes 0. Text matching no member makes Enum.Parse throw, and the
                        // exception leaves this method before Save.
                        loclConfiguration.WriteInt(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginMode, GetConnectionModeIndex(userSetting[i, 1].Trim()));
                        break;
                    case "AKABSELECTION":
                        // bool.Parse accepts only "True" or "False" in any case, and any other
                        // text throws out of this method before Save.
                        loclConfiguration.WriteBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_RestoreSelection, bool.Parse(userSetting[i, 1].Trim()));
                        break;
                    case "AKABPOPUP":
                        loclConfiguration.WriteBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DisablePopUp, bool.Parse(userSetting[i, 1].Trim()));
                        break;
                }
            }

            loclConfiguration.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkInternat, "");
            loclConfiguration.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkLAN, "");
            loclConfiguration.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkLL, "");
            loclConfiguration.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkVSAT, "");
            loclConfiguration.WriteBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DownloadUpdate, true);

            loclConfiguration.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressInternat, "192.168.41.146");
            loclConfiguration.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLan, "192.168.41.146");
            loclConfiguration.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLL, "192.168.41.146");
            loclConfiguration.WriteString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressVsat, "192.168.41.146");

            // All four modes get the same port number, so switching mode changes nothing until the
            // file is edited.
            loclConfiguration.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortInternat, 30609);
            loclConfiguration.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLan, 30609);
            loclConfiguration.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLL, 30609);
            loclConfiguration.WriteInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortVsat, 30609);

            loclConfiguration.Save();
        }
        /// <summary>
        /// Keeps the configuration object for later reads and loads the login and UI flags from it.
        /// RestoreSelection defaults to true when its key is missing.
        /// </summary>
        public void LoadLocalConfig(CoreFrameworkLibrary.XmlConfiguration loclConfiguration)
        {
            LoclConfiguration = loclConfiguration;
            RestoreSelection =loclConfiguration.ReadBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_RestoreSelection, true);
            DisablePopUp = loclConfiguration.ReadBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DisablePopUp);
            
            LoginMode = loclConfiguration.ReadInt(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginMode);
            User= loclConfiguration.ReadString(clsConfigratuation.config_LoginSection, clsConfigratuation.config_LoginUser);
        }

        /// <summary>
        /// Sets LoginMode first, then reads the address and port pair for that mode. An int outside
        /// 0 to 3 matches no case, so ServerIP and ServerPortNumber keep their earlier values.
        /// </summary>
        public void SetServerIPAndPort(int mode)
        {
            LoginMode = mode; 
            switch (LoginMode)
            {
                case (int)Modes.Internet:
                    ServerIP=LoclConfiguration.ReadString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressInternat);
                    ServerPortNumber=LoclConfiguration.ReadInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortInternat,-1);
                    break;
                case (int)Modes.LAN:
                    ServerIP=LoclConfiguration.ReadString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLan);
                    ServerPortNumber=LoclConfiguration.ReadInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLan,-1);
                    break;
                case (int)Modes.Lease_Line:
                    ServerIP =LoclConfiguration.ReadString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressLL);
                    ServerPortNumber = LoclConfiguration.ReadInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortLL,-1);
                    break;
                case (int)Modes.VSAT:
                    ServerIP = LoclConfiguration.ReadString(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_AddressVsat);
                    ServerPortNumber = LoclConfiguration.ReadInt(clsConfigratuation.config_NetworkSection, clsConfigratuation.config_PortVsat, -1);
                    break;
            }
        }
        /// <summary>
        /// Returns the mode names for display, with underscores shown as spaces, in enum order:
        /// "Lease Line", "LAN", "VSAT", "Internet". The list index equals the stored mode value.
        /// </summary>
        public List<string>GetConnectionMode()
        {
            return Enum.GetNames(typeof(Modes)).Select(x => x.Replace("_"," ")).ToList();
        }

        /// <summary>
        /// Reverses GetConnectionMode by putting underscores back before parsing, so a display name
        /// round-trips to its index.
        /// </summary>
        public int GetConnectionModeIndex(string value)
        {
            return (int)Enum.Parse(typeof(Core.Modes), value.Replace(' ', '_'));
        }
        /// <summary>
        /// Takes the physical address of the first interface that is up and adds a dash after every
        /// two hex characters. For example, "0A1B2C3D4E5F" becomes "0A-1B-2C-3D-4E-5F". A null or
        /// empty address is stored as "MAC Not Found".
        /// </summary>
        public void SetLocalMac()
        {
            MACAddress = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            if (!string.IsNullOrEmpty(MACAddress))
            {
                string newMac = "";
                for (int i = 0; i < MACAddress.Length; i += 2)
                {
                    newMac = newMac + MACAddress.Substring(i, 2) + "-";
                }
                // Drops the trailing dash left by the loop.
                MACAddress= newMac.Substring(0,newMac.Length-1);
            }
            else
                MACAddress = "MAC Not Found";
        }

        /// <summary>
        /// Returns true only when at least one new file has been moved into the program folder
        /// without error. On any exception after that point, the files are restored from backup and
        /// the method returns false.
        /// </summary>
        public bool DownloadAvailableVersion()
        {
            bool isClosingToInstall = false;
            string currentPath = null, downloadPath = null, backupPath = null;
            try
            {
                // Records this build's download version in the configuration, saving only when the
                // stored value differs.
                if (LoclConfiguration.ReadString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DownloadVersion, "")!=DownloadVersion)
                {
                    LoclConfiguration.WriteString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DownloadVersion, DownloadVersion);
                    LoclConfiguration.Save();
                }
                var isDownloadUpdate = LoclConfiguration.ReadBoolean(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_DownloadUpdate, true);
                string remoteFilePath = null;
                // The descriptor link is chosen by LoginMode. An unknown mode leaves it null,
                // which skips the update.
                switch (LoginMode)
                {
                    case (int)Modes.Internet:
                        remoteFilePath= LoclConfiguration.ReadString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkInternat);
                        break;
                    case (int)Modes.LAN:
                        remoteFilePath= LoclConfiguration.ReadString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkLAN);
                        break;
                    case (int)Modes.Lease_Line:
                        remoteFilePath= LoclConfiguration.ReadString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkLL);
                        break;
                    case (int)Modes.VSAT:
                        remoteFilePath= LoclConfiguration.ReadString(clsConfigratuation.config_ApplicationSection, clsConfigratuation.config_VersionLinkVSAT);
                        break;
                }

                // An update is attempted only when updates are enabled and the link for the
                // current mode is non-blank.
                if (isDownloadUpdate && remoteFilePath!=null && remoteFilePath.Trim()!="")
                {
                    DownloadHelper downloadHelper=new DownloadHelper();
                    var result = downloadHelper.GetTextContent(remoteFilePath);
                    // The descriptor must have exactly three lines of "key=value". The first value
                    // must be "Y", the second is the offered version, and the third is the zip
                    // file name. A trailing newline adds a fourth empty line, and the length check
                    // then rejects the descriptor.
                    if (result.Length == 3)
                    {
                        // An update is taken only when it is enabled and the offered version
                        // differs from DownloadVersion. Any difference counts; the two are not
                        // compared as older or newer.
                        if (result[0].Split('=')[1].Trim() == "Y" && result[1].Split('=')[1].Trim() != DownloadVersion)
                        {
                            currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);

                            downloadPath = Path.Combine(currentPath, "download");
                            backupPath = Path.Combine(currentPath, "backup");
                            // The backup folder is recreated empty so that moves into it cannot
                            // collide with files from an earlier run.
                            if (Directory.Exists(backupPath))
                                Directory.Delete(backupPath, true);
                            Directory.CreateDirectory(backupPath);
                            Directory.CreateDirectory(downloadPath);

                            var updatePath = Path.Combine(downloadPath, "Update.zip");
                            // The zip name is resolved beside the descriptor: for a link ending
                            // "a/b/info.txt" and a value "pkg.zip", the request goes to
                            // "a/b/pkg.zip".
                            downloadHelper.Download(remoteFilePath.Substring(0,remoteFilePath.LastIndexOf(@"/")+1)+result[2].Split('=')[1].Trim(), updatePath);
                            // Download deletes a partial file on failure, so this check skips
                            // extraction when the fetch failed.
                            if (File.Exists(updatePath))
                            {
                                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(updatePath))
                                {
                                    zip.ExtractAll(downloadPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                                    zip.Dispose();
                                }
                            }

                            // Only files directly inside the download folder are installed; the
                            // zip is skipped by the extension test. Each existing program file is
                            // moved to backup before the new file takes its place.
                            foreach (string file in Directory.GetFiles(downloadPath))
                            {
                                if (!file.EndsWith(".zip"))
                                {
                                    // Set before the first move so that a failure from here on
                                    // triggers the rollback in the catch block.
                                    isClosingToInstall = true;
                                    var fileName = Path.GetFileName(file);
                                    var applicationFile = Path.Combine(currentPath, fileName);
                                    if(File.Exists(applicationFile))
                                        File.Move(applicationFile, Path.Combine(backupPath, fileName));
                                    File.Move(Path.Combine(downloadPath, fileName), applicationFile);
                                }
                            }

                            // Removes the extracted files and the zip once every file is in place.
                            Directory.Delete(downloadPath, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed, so the caller only sees the returned
                // flag.
                CoreFrameworkLibrary.CoreFramework.DefaultLogger.Logger.WriteLog($"Method : CheckDownloadAvailableVersion\nError: {ex.Message}\n", LogType.Exception);
                if (isClosingToInstall)
                {
                    // A file failed to install: the old files are put back from backup, the
                    // download is dropped, and the program goes on with the version it has.
                    foreach (string file in Directory.GetFiles(backupPath))
                    {
                        var applicationFile = Path.Combine(currentPath, Path.GetFileName(file));
                        if (File.Exists(applicationFile))
                            File.Delete(applicationFile);
                        File.Move(file, applicationFile);
                    }
                    Directory.Delete(downloadPath, true);
                    // After rollback the program carries on with its current files, so the caller
                    // is told not to close.
                    isClosingToInstall = false;
                }
            }
            return isClosingToInstall;
        }
    }
}
