/*
 * Holds the section and key names that the client uses to read and write its XML settings. They
 * fall into application options and update links, login user and mode, a server address and port
 * per connection mode, and database values.
 */
namespace ClientChat.Config
{
    public static class clsConfigratuation
    {
        public const string config_ApplicationSection = "Application";
        public const string config_RestoreSelection = "RestoreSelection";
        public const string config_WindowSize = "WindowSize";
        public const string config_DisablePopUp = "DisablePopUp";
        /// <summary>
        /// Stores the download version last recorded, which is rewritten whenever it differs from
        /// the helper's fixed value.
        /// </summary>
        public const string config_DownloadVersion = "DownloadVersion";
        public const string config_VersionLinkInternat = "VersionLinkInternet";
        public const string config_VersionLinkVSAT = "VersionLinkVSAT";
        public const string config_VersionLinkLL = "VersionLinkLL";
        public const string config_VersionLinkLAN = "VersionLinkLAN";
        public const string config_DownloadUpdate = "DownloadUpdate";

        public const string config_LoginSection = "Login";
        public const string config_LoginUser = "UserID";
        public const string config_LoginMode = "Mode";

        /// <summary>
        /// Each connection mode has its own address and port key pair, and the stored login mode
        /// decides which pair is read.
        /// </summary>
        public const string config_NetworkSection = "Network";
        public const string config_AddressInternat = "IPAddressInternet";
        public const string config_PortInternat = "PortInternet";
        public const string config_AddressVsat = "IPAddressVSAT";
        public const string config_PortVsat = "PortVSAT";
        public const string config_AddressLL = "IPAddressLL";
        public const string config_PortLL = "PortLL";
        public const string config_AddressLan = "IPAddressLAN";
        public const string config_PortLan = "PortLAN";

        public const string config_DatabaseSection = "Database";
        public const string config_Name = "DatabaseName";
        public const string config_Password = "Password";
        public const string config_UserId = "UserId";
        public const string config_ServerIP = "ServerIP";
    }
}
