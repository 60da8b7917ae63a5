// Stand-in for the maker's transfer program Rk2MobileTrans.exe (not in this repository). The real one links
// to the phone over Wi-Fi; this one only publishes RemoteObjectClass at the address Rk2MSmart uses
// (ipc://Port_Raku2Smart_<domain>\<user>/scantomobiletrans.rem) and keeps the queued files in a folder
// standing for the phone (RemoteObjectClass.PhoneFolder). Arguments: <mode> <LOCALE> "<help path>" (unused).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows.Forms;
using TELDANEX.Raku2.Mobile.Remote;

namespace TELDANEX.Raku2.Mobile.Trans
{
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Rk2MSmart starts this program as "<its folder>\Rk2MobileTrans.exe"; Mono then takes the folder above
            // as the application base, so the assemblies beside this file are looked up here.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string dll = Path.Combine(folder, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
            };

            bool first;
            using (Mutex running = new Mutex(true, "Rk2MobileTrans.exe", out first))
            {
                if (!first)
                {
                    return 1;
                }
                publish();
                Application.Run();
                return 0;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void publish()
        {
            string portName = "Port_Raku2Smart_" + Environment.UserDomainName + @"\" + Environment.UserName;
            // Mono's IpcServerChannel refuses the '\' of this port name, while Mono's ipc:// client looks the port up
            // as the socket <temp folder>/<port name>; under Mono that socket is served by Mono's own Unix channel.
            Type unixChannel = Type.GetType("Mono.Remoting.Channels.Unix.UnixServerChannel, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            IChannel channel = unixChannel != null
                ? (IChannel)Activator.CreateInstance(unixChannel, Path.Combine(Path.GetTempPath(), portName))
                : new IpcServerChannel(portName);
            ChannelServices.RegisterChannel(channel, false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteObjectClass), "scantomobiletrans.rem", WellKnownObjectMode.Singleton);
        }
    }
}
