using System;
using ClientChat.Core;
using CoreFrameworkLibrary;

namespace Tests
{
    /// <summary>
    /// Runs client code in a process of its own, started by ClientTests from a copy of this
    /// folder, so that the entry assembly, and with it the program's folder, lies there.
    /// </summary>
    public static class ChildProcess
    {
        public static int Main(string[] args)
        {
            switch (args[0])
            {
                case "save-settings":
                    // The old AlertBox settings, as the old program kept them.
                    Microsoft.VisualBasic.Interaction.SaveSetting("AkAlertBox", "AkSettings", "AkabUser", " carol ");
                    Microsoft.VisualBasic.Interaction.SaveSetting("AkAlertBox", "AkSettings", "AkabMode", "VSAT");
                    Microsoft.VisualBasic.Interaction.SaveSetting("AkAlertBox", "AkSettings", "AkabSelection", "True");
                    Microsoft.VisualBasic.Interaction.SaveSetting("AkAlertBox", "AkSettings", "AkabPopup", "True");
                    return 0;
                case "update":
                    AlertBoxHelper.Instance.LoadLocalConfig(new XmlConfiguration(args[1]));
                    AlertBoxHelper.Instance.SetServerIPAndPort(0);
                    Console.Write(AlertBoxHelper.Instance.DownloadAvailableVersion());
                    "update checked".WriteMessage();
                    return 0;
            }
            return 2;
        }
    }
}
