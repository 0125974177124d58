using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CoreFrameworkLibrary;

namespace Tests
{
    /// <summary>
    /// Temporary folders, free ports and the stand-ins under stubs/ that the tests start themselves.
    /// </summary>
    public static class TestSupport
    {
        static TestSupport()
        {
            // The test host has no entry assembly, so the default log needs a folder of its own.
            FrameworkUtils.ApplicationLogPath = FrameworkUtils.IncludeTrailingPathDelimeter(NewFolder());
        }

        /// <summary>Call from a test class's constructor before the library's default log is reached.</summary>
        public static void Init() { }

        public static string NewFolder()
        {
            string Folder = Path.Combine(Path.GetTempPath(), "chattests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }

        public static int FreePort()
        {
            TcpListener L = new TcpListener(IPAddress.Loopback, 0);
            L.Start();
            int Port = ((IPEndPoint)L.LocalEndpoint).Port;
            L.Stop();
            return Port;
        }

        /// <summary>The quoted path of a file under stubs/.</summary>
        public static string Stub(params string[] Parts)
        {
            string Dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Dir, "stubs"))) Dir = Path.GetDirectoryName(Dir);
            return "\"" + Path.Combine(Dir, "stubs", Path.Combine(Parts)) + "\"";
        }

        public static bool WaitFor(Func<bool> Condition, int Milliseconds = 10000)
        {
            Stopwatch W = Stopwatch.StartNew();
            while (!Condition())
            {
                if (W.ElapsedMilliseconds > Milliseconds) return false;
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Runs python3 with Arguments and waits until it accepts connections on Port.</summary>
        public static Process StartPython(string Arguments, int Port)
        {
            Process P = Process.Start(new ProcessStartInfo("python3", Arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            P.OutputDataReceived += (s, e) => { };
            P.BeginOutputReadLine();
            bool Up = WaitFor(() =>
            {
                try { using (TcpClient C = new TcpClient("127.0.0.1", Port)) return true; }
                catch (SocketException) { return false; }
            });
            if (!Up) throw new InvalidOperationException("python3 " + Arguments + " did not start");
            return P;
        }
    }
}
