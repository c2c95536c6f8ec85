/*
 * Tests three helpers against real system state. The icon test writes into a fresh temporary
 * folder and deletes it afterwards. The shell-folder test writes current-user registry keys for a
 * new GUID and checks that removal deletes them. The mail test points the mail client's settings
 * at a free loopback port. It sends once with nothing listening, then starts a local SMTP server
 * that stores delivered mail as files, and reads the delivered message back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using MileNor.Helper;
using Xunit;

namespace MileNor.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Binding to port 0 makes the operating system pick an unused port. The listener is
        /// stopped so the SMTP server started later can bind to that port.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void FolderIconIsNamedInDesktopIni()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string icon = FolderICON.GETSyncedFolderICON();

            // After this call the icon file must exist, and desktop.ini must name it with icon
            // index 0.
            FolderICON.SetICON(folder, icon);

            Assert.True(File.Exists(icon));
            Assert.Contains("IconResource=" + icon + ",0", File.ReadAllText(Path.Combine(folder, "desktop.ini")));
            // Folder attributes are reset before deletion so that any attribute set on the folder
            // does not hinder removal.
            File.SetAttributes(folder, FileAttributes.Normal);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ShellFolderIsRegisteredAndRemoved()
        {
            // A fresh GUID gives each run its own registry keys, so runs cannot collide with each
            // other or with existing entries.
            string guid = Guid.NewGuid().ToString();
            ShellCreater.fnCreateShellFolder(guid, "RenraRio Local Root", "/home/ann/RenraRio", "/opt/RenraRio/ShellSyncedRoot.ico");

            using (var key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\CLSID\{" + guid + "}"))
            {
                Assert.Equal("RenraRio Local Root", key.GetValue(""));
                Assert.Equal("/home/ann/RenraRio", key.OpenSubKey(@"Instance\InitPropertyBag").GetValue("TargetFolderPath"));
                Assert.Equal("/opt/RenraRio/ShellSyncedRoot.ico", key.OpenSubKey("DefaultIcon").GetValue(""));
            }
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\{" + guid + "}"));

            ShellCreater.fnRemoveShellFolder(guid);

            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\CLSID\{" + guid + "}"));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Desktop\NameSpace\{" + guid + "}"));
        }

        [Fact]
        public void ContactMailReachesSupportAndFailsWithoutServer()
        {
            int port = FreePort();
            string mailbox = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Settings are written through the indexer before the client is created and before any
            // send.
            Properties.Settings.Default["SmtpServer"] = "127.0.0.1";
            Properties.Settings.Default["SmtpPort"] = port;
            Properties.Settings.Default["SupportEmail"] = "support@renrario.test";
            var client = new MailClient();

            // Nothing listens on the port yet, so the send must report false rather than throw.
            // Result blocks until the task finishes.
            Assert.False(client.SendMail("ann@renrario.test", "pw", "Hello", "Body").Result);

            // aiosmtpd's Mailbox handler stores delivered messages in a Maildir folder, with new
            // messages under its "new" subfolder.
            var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {mailbox}") { UseShellExecute = false });
            try
            {
                bool sent = false;
                // The server needs time to start, so the send is retried up to 50 times, 200 ms
                // apart, which is about 10 seconds in all.
                for (int i = 0; i < 50 && !sent; i++)
                {
                    Thread.Sleep(200);
                    sent = client.SendMail("ann@renrario.test", "pw", "Sync stopped", "It stopped at noon.").Result;
                }
                Assert.True(sent);
                // Single requires exactly one delivered message, so no earlier attempt may have
                // left a message behind.
                string message = File.ReadAllText(Directory.GetFiles(Path.Combine(mailbox, "new")).Single());
                Assert.Contains("From: ann@renrario.test", message);
                Assert.Contains("To: support@renrario.test", message);
                Assert.Contains("Subject: Sync stopped", message);
                Assert.Contains("It stopped at noon.", message);
            }
            finally
            {
                // The server is killed in finally so it stops even when an assertion fails.
                smtp.Kill();
            }
        }
    }
}
