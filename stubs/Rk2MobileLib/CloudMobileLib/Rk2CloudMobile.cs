// Stand-in for TELDANEX.Raku2.CloudMobileLib.Rk2CloudMobile (the maker's cloud/Wi-Fi mobile settings library,
// not in this repository). The settings saved are kept per user, in %APPDATA%\TELDANEX\Rk2CloudMobile\<kind>.txt
// (the port on the first line, the password on the second).
using System;
using System.IO;
using Rk2MobileLib;

namespace TELDANEX.Raku2.CloudMobileLib
{
    /// <summary>
    /// Settings of the Wi-Fi link to the phone app: port and password.
    /// </summary>
    public class Rk2CloudMobile
    {
        public enum Rk2CloudMobileKind
        {
            DragVelocity,
            CloudIOS,
        }

        public enum Rk2CloudMobileSettingsKind
        {
            NotSupported,
            Initial,
            User,
            ScanEnvConfig,
        }

        /// <summary>Port the settings start with (stand-in value; the real default is not known).</summary>
        private const int InitialPort = 50000;
        private const int MinPort = 1024;
        private const int MaxPort = 65535;

        private readonly string settingsPath;

        /// <summary>
        /// Reads the settings of the given kind: Initial gives the initial settings, the others the saved ones.
        /// </summary>
        /// <param name="ownerHwnd">owner window of dialogs</param>
        /// <param name="kind">the program using the link</param>
        /// <param name="reserved">the callers pass null</param>
        /// <param name="settingsKind">which settings to read</param>
        public Rk2CloudMobile(IntPtr ownerHwnd, Rk2CloudMobileKind kind, object reserved, Rk2CloudMobileSettingsKind settingsKind)
        {
            this.SettingsKind = settingsKind;
            this.settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELDANEX", "Rk2CloudMobile", kind + ".txt");
            this.Port = InitialPort;
            this.Password = string.Empty;
            if (settingsKind != Rk2CloudMobileSettingsKind.Initial && File.Exists(this.settingsPath))
            {
                string[] saved = File.ReadAllLines(this.settingsPath);
                this.Port = int.Parse(saved[0]);
                this.Password = saved[1];
            }
        }

        public int Port { get; set; }

        public string Password { get; set; }

        public Rk2CloudMobileSettingsKind SettingsKind { get; private set; }

        /// <summary>
        /// Whether SaveInitialSetting stores the settings.
        /// </summary>
        public bool SaveInfomation { private get; set; }

        /// <summary>
        /// Stores port and password as the settings later instances read.
        /// </summary>
        /// <exception cref="InvalidOperationException">the password is empty</exception>
        public void SaveInitialSetting()
        {
            if (string.IsNullOrEmpty(this.Password))
            {
                throw new InvalidOperationException("The password is empty.");
            }
            if (!this.SaveInfomation)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(this.settingsPath));
            File.WriteAllLines(this.settingsPath, new[] { this.Port.ToString(), this.Password });
        }

        /// <summary>
        /// Checks that the port can be used by the link.
        /// </summary>
        /// <exception cref="Rk2CloudMobileException">RANGE: outside 1024-65535; OPEN: another program holds it</exception>
        public static void CheckPort(Rk2CloudMobileKind kind, int port)
        {
            if (port < MinPort || port > MaxPort)
            {
                throw new Rk2CloudMobileException(Rk2CloudMobileException.Rk2CloudMobileError.RANGE, string.Format("Port {0} is outside {1}-{2}.", port, MinPort, MaxPort));
            }
            if (LoopbackPort.IsInUse(port))
            {
                throw new Rk2CloudMobileException(Rk2CloudMobileException.Rk2CloudMobileError.OPEN, string.Format("Port {0} is in use.", port));
            }
        }
    }
}
