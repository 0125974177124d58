/*
 * Starts the chat client as a single instance: it enables visual styles and TLS 1.1/1.2, then,
 * only when it owns the named mutex, prepares the XML config and runs the login form. A later
 * launch just shows a message and exits.
 */
using ClientChat.Core;
using CoreFrameworkLibrary;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace ClientChat
{
    static class Program
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced while the application runs.
        /// </summary>
        static Mutex mutex = null;


        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
           
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool createNew = false;

            try
            {
                // Any failure here is swallowed, so startup continues with the default protocols.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
            catch (Exception)
            {
            }
            

            // createNew is true only for the process that creates this named mutex.
            mutex = new Mutex(true, "MOSTAlrezoChatClient", out createNew);

            if (createNew)
            {
                bool createxml = false;

                // A missing XML file is filled from the registry before the local config is loaded
                // from it.
                if (!File.Exists(FrameworkUtils.ApplicationConfigPath + "GarvetorChat.xml"))
                {
                    createxml = true;
                }
                XmlConfiguration xmlconfig = new XmlConfiguration(FrameworkUtils.ApplicationConfigPath + "GarvetorChat.xml");
                if (createxml)
                {
                    AlertBoxHelper.Instance.LoadRegistryToXML(xmlconfig);
                }
                AlertBoxHelper.Instance.LoadLocalConfig(xmlconfig);
              
                // Blocks until the login form's message loop ends.
                Application.Run(new frmLogin());
            }
            else
            {
                MessageBox.Show("Application already running.\nFirst close the previous instance.", "DRARINEX AlertBox");
            }
        }
    }
}
