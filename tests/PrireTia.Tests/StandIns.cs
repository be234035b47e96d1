/*
 * Starts and stops the helper processes a driver test needs and points the driver at them. The
 * constructor resets the driver's static key store, identity and send mode. It then starts the
 * device process behind socat on a pseudo-terminal inside a fresh folder and, unless told not to,
 * the service process on a free loopback port. Initialize has to create Driver before Setup, Send
 * or SendFile use it. Dispose closes the driver's serial port before killing both processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PrireTia.CHDU;
using PrireTia.WebClient;

namespace PrireTia.Tests
{
    /// <summary>
    /// A test's CHDU device stand-in behind socat, its eKasa service stand-in on a free port and the
    /// driver facade set up as a newly started program would have it.
    /// </summary>
    internal sealed class StandIns : IDisposable
    {
        public const string Password = "heslo123";
        public const string Serial = "12345678";
        public readonly string Folder = TestData.NewFolder();
        public readonly int Port = FreePort();
        public PrireTia Driver;
        private Process device;
        private Process service;

        public StandIns(bool startService = true)
        {
            // These members are static on PrireTia and would otherwise carry over from an earlier
            // test in the same process, so they are cleared before anything starts.
            PrireTia.KeyStore = null;
            PrireTia.identityData = null;
            PrireTia.SEND_MODE = PrireTiaWebClientSendMode.Prod;
            StartDevice(Serial);
            if (startService)
                StartService();
        }

        public string Printed
        {
            get
            {
                string path = Path.Combine(Folder, "printer.bin");
                // An absent file yields an empty string, so a test that printed nothing reads ""
                // rather than throwing.
                return File.Exists(path) ? Encoding.GetEncoding("windows-1250").GetString(File.ReadAllBytes(path)) : string.Empty;
            }
        }

        public void StartDevice(string serial)
        {
            string exe = Path.Combine(TestData.Root, "stubs", "ChduDevice", "bin", "Debug", "net48", "ChduDevice.exe");
            // socat makes a pseudo-terminal linked at Folder/ttyCHDU in raw mode without echo and
            // runs the device executable under mono, passing it the folder and serial.
            device = Start("socat", "pty,raw,echo=0,link=" + Path.Combine(Folder, "ttyCHDU") + ",ignoreeof \"EXEC:mono " + exe + " " + Folder + " " + serial + "\"");
            // WaitFor gives up silently after 200 tries of 50 ms, about 10 seconds, so a device
            // that never starts shows up later as a failure to open the port.
            WaitFor(() => File.Exists(Path.Combine(Folder, "ready")) && File.Exists(Path.Combine(Folder, "ttyCHDU")));
        }

        public void StopDevice()
        {
            Stop(ref device);
            // Deleting the marker makes a later StartDevice wait for the new process's own ready
            // file, not the old one.
            File.Delete(Path.Combine(Folder, "ready"));
        }

        public void StartService()
        {
            service = Start("mono", Path.Combine(TestData.Root, "stubs", "EKasaService", "bin", "Debug", "net48", "EKasaService.exe") + " " + Port);
            // Blocks until the service writes its first output line, so the port is served before
            // any request is sent.
            service.StandardOutput.ReadLine();
        }

        public void StopService()
        {
            Stop(ref service);
        }

        public PrireTiaInitResult Initialize()
        {
            string configPath = Path.Combine(Folder, "driver.config");
            ConfigFileChdu config = new ConfigFileChdu(configPath);
            // The port path and a 2000 read timeout are written to the config file before the
            // driver reads it in Initialize.
            config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/PortName", Path.Combine(Folder, "ttyCHDU"));
            config.SetValue("/EKasaDriver/Chdu/Inicialization/Port/ReadTimeout", "2000");
            Driver = new PrireTia();
            return Driver.Initialize(new Settings
            {
                ChduConfigFile = configPath,
                KeyStorePassword = Password,
                PrintTemplatesPath = TestData.Templates,
                FsServiceUrl = "http://127.0.0.1:" + Port + "/",
                FsServiceTimeout = 10000
            });
        }

        /// <summary>
        /// A new CHDU gets its start block, then the auth data and the identity are stored on it.
        /// </summary>
        public PrireTiaInitResult Setup(string authFile = null)
        {
            Initialize();
            WriteStartBlock();
            // With no authFile given, the example auth.xml is used.
            Driver.SetAuthDataFromFile(authFile ?? TestData.Example("auth.xml"), Password);
            return Driver.SetIdentityDataFromFile(TestData.Example("identity.xml"));
        }

        public void WriteStartBlock()
        {
            ChduDriver chdu = PrireTia.ChduDriver;
            // The start block is built from the serial number and used block count the device
            // itself reports.
            chdu.WriteBytes(EMessageType.StartCHDU, InitializationDriverData.Create(chdu.GetSerialNumber(), chdu.GetUsedBlockCount()).GetBytes(), false);
        }

        public PrireTiaSendResult Send(string xml, PrireTiaPrintOptions print = PrireTiaPrintOptions.ToHTML)
        {
            return Driver.SendReceipt(new PrireTiaSendRequest { DataXml = xml, Print = print });
        }

        public PrireTiaSendResult SendFile(string name, PrireTiaPrintOptions print = PrireTiaPrintOptions.ToHTML)
        {
            return Send(File.ReadAllText(TestData.Example(name)), print);
        }

        public void Dispose()
        {
            try
            {
                // The port is closed first so the driver does not hold the pseudo-terminal while
                // socat is killed; the finally still stops both processes if closing throws.
                if (PrireTia.ChduDriver != null && PrireTia.ChduDriver.IsConnected)
                    PrireTia.ChduDriver.Port.Close();
            }
            finally
            {
                StopDevice();
                StopService();
            }
        }

        private static Process Start(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        private static void Stop(ref Process process)
        {
            // Tolerates a process that never started or already exited, and nulls the field, so
            // StopDevice followed by Dispose stops it only once.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
            process = null;
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(50);
        }

        private static int FreePort()
        {
            // Port 0 asks the system for any free loopback port; the listener is stopped again so
            // the service process can bind that number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
