using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// kioskSettings is one static document, and the readers and the web server use fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelvoRa.Tests
{
    /// <summary>
    /// Each test runs in a new working directory with new settings, as the program does.
    /// </summary>
    public class testKiosk
    {
        public readonly string dir = Path.Combine(Path.GetTempPath(), "pelvora-" + Guid.NewGuid().ToString("N"));

        public testKiosk()
        {
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            Environment.SetEnvironmentVariable("STIX_FIELD", Path.Combine(dir, "stixField.txt"));
            kioskSettings.loadkioskSettings();
        }

        public static void waitFor(Func<bool> condition, int ms = 10000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition() && sw.ElapsedMilliseconds < ms)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Runs the form on its own UI thread, as Application.Run does, and returns once it shows.
        /// </summary>
        public static T show<T>(Func<T> create) where T : Form
        {
            T form = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                form = create();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(30000));
            return form;
        }

        public static R on<R>(Control c, Func<R> f)
        {
            return (R)c.Invoke(f);
        }

        public static C find<C>(Form form, string name) where C : Control
        {
            return (C)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The network reader: a TCP server on 127.0.0.1:5084 that sends one "EPC ANTENNA" line a tag.
        /// </summary>
        public class llrpPeer : IDisposable
        {
            private TcpListener listener = new TcpListener(IPAddress.Loopback, 5084);
            private TcpClient client;

            public llrpPeer()
            {
                listener.Start();
                listener.BeginAcceptTcpClient(ar =>
                {
                    try { client = listener.EndAcceptTcpClient(ar); } catch (Exception) { /* stopped unused */ }
                }, null);
            }

            public void send(string line)
            {
                waitFor(() => client != null);
                byte[] b = System.Text.Encoding.ASCII.GetBytes(line + "\n");
                client.GetStream().Write(b, 0, b.Length);
            }

            public void Dispose()
            {
                if (client != null) client.Close();
                listener.Stop();
            }
        }
    }
}
