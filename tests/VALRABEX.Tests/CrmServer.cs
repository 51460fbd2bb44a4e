using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VALRABEX.B.Sugar;

namespace VALRABEX.Tests
{
    /// <summary>
    /// Runs the CRM server replacement (stubs/SugarServer) on a free loopback port with a fresh
    /// database and the user admin/admin, and stores connection settings pointing at it.
    /// </summary>
    public sealed class CrmServer : IDisposable
    {
        Process server;
        public string Address { get; private set; }
        public string Db { get; private set; }

        public CrmServer()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Db = Path.Combine(Path.GetTempPath(), "crm-" + Guid.NewGuid().ToString("N") + ".db");
            string exe = Path.Combine(Path.GetDirectoryName(typeof(CrmServer).Assembly.Location), "..", "SugarServer.exe");
            server = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Db + "\" admin") { UseShellExecute = false });
            Address = "http://127.0.0.1:" + port + "/";
            for (int i = 0; i < 100; i++)
            {
                try { new WebClient().DownloadString(Address); }
                catch (WebException e) { if (e.Response != null) break; }
                Thread.Sleep(100);
            }
        }

        /// <summary>Stores settings for this server with the given password, as ConnectionSettings would.</summary>
        public void StoreSettings(string password)
        {
            SugarSettings ss = new SugarSettings();
            ss.Load();
            ss.address = Address;
            ss.name = "admin";
            ss.SetPassword(password);
            ss.Save();
        }

        public void Dispose()
        {
            try { server.Kill(); server.WaitForExit(); } catch (InvalidOperationException) { }
            File.Delete(Db);
            if (Directory.Exists(Db + ".upload")) Directory.Delete(Db + ".upload", true);
        }
    }
}
