// Stand-in for TELDANEX.Raku2.Communication.Rk2ComClient (the maker's communication service, not in this repository).
// Each open client listens on loopback TCP (127.0.0.1, a free port) and registers itself with an empty file
// "<type>_<process id>_<port>.rk2com" in a folder under the temp directory (or the folder named by the
// environment variable TELDANEX_RAKU2_COMMUNICATION_DIR). Messages and answers travel BinaryFormatter-serialized.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using TELDANEX.Raku2.Communication.Entities;
using TELDANEX.Raku2.Communication.Events;

namespace TELDANEX.Raku2.Communication
{
    /// <summary>
    /// Communication client of one program: registers under its type, receives messages for that type and
    /// sends messages to the clients of another type.
    /// </summary>
    public class Rk2ComClient
    {
        private const string RegistryVariable = "TELDANEX_RAKU2_COMMUNICATION_DIR";
        private const string Extension = ".rk2com";
        private const int WatchInterval = 500;

        private readonly Rk2ComClientType type;
        private readonly object sync = new object();
        private TcpListener listener;
        private string registrationFile;
        private Timer watchTimer;
        private string lastClients;

        /// <summary>A message arrived from another client; the handler's result is the answer.</summary>
        public event ReceivedMessageEventHandler ReceivedMessage;

        /// <summary>A client registered or left.</summary>
        public event RegisteredClientChangedEventHandle RegisteredClientsChanged;

        public Rk2ComClient(Rk2ComClientType type)
        {
            this.type = type;
        }

        /// <summary>
        /// The other clients that are registered now.
        /// </summary>
        public List<ClientInfo> RegisteredClients
        {
            get { return this.ReadRegistrations().Select(r => new ClientInfo { Type = r.Type }).ToList(); }
        }

        private static string RegistryFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable(RegistryVariable)
                    ?? Path.Combine(Path.GetTempPath(), "TELDANEX.Raku2.Communication");
            }
        }

        /// <summary>
        /// Starts listening and registers the client.
        /// </summary>
        /// <param name="timeout">milliseconds, -1 = infinite</param>
        public void Open(int timeout)
        {
            lock (this.sync)
            {
                if (this.listener != null)
                {
                    return;
                }

                TcpListener newListener = new TcpListener(IPAddress.Loopback, 0);
                newListener.Start();
                int port = ((IPEndPoint)newListener.LocalEndpoint).Port;
                new Thread(() => this.AcceptLoop(newListener)) { IsBackground = true, Name = "Rk2ComClient " + port }.Start();

                string folder = RegistryFolder;
                Directory.CreateDirectory(folder);
                this.registrationFile = Path.Combine(folder, string.Format("{0}_{1}_{2}{3}", (int)this.type, Process.GetCurrentProcess().Id, port, Extension));
                File.WriteAllBytes(this.registrationFile, new byte[0]);
                this.listener = newListener;

                this.lastClients = this.DescribeClients();
                this.watchTimer = new Timer(this.Watch, null, WatchInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Unregisters the client and stops listening.
        /// </summary>
        /// <param name="timeout">milliseconds, -1 = infinite</param>
        public void Close(int timeout)
        {
            lock (this.sync)
            {
                if (this.listener == null)
                {
                    return;
                }

                this.watchTimer.Dispose();
                this.watchTimer = null;
                File.Delete(this.registrationFile);
                this.registrationFile = null;
                this.listener.Stop();
                this.listener = null;
            }
        }

        /// <summary>
        /// Sends a message to every registered client of the target type.
        /// </summary>
        /// <param name="target">type of the receiving clients</param>
        /// <param name="message">a serializable object</param>
        /// <param name="timeout">milliseconds, -1 = infinite</param>
        /// <returns>one result per receiving client: its answer, or the error of the delivery</returns>
        public List<Rk2ComResult> Request(Rk2ComClientType target, object message, int timeout)
        {
            return this.ReadRegistrations()
                .Where(r => r.Type == target)
                .Select(r => this.Deliver(r.Port, message, timeout))
                .ToList();
        }

        private Rk2ComResult Deliver(int port, object message, int timeout)
        {
            byte[] body;
            try
            {
                body = Serialize(message);
            }
            catch (Exception ex)
            {
                return new Rk2ComResult { Error = ex };
            }

            using (TcpClient connection = new TcpClient())
            {
                try
                {
                    if (timeout < 0)
                    {
                        connection.Connect(IPAddress.Loopback, port);
                    }
                    else
                    {
                        IAsyncResult connecting = connection.BeginConnect(IPAddress.Loopback, port, null, null);
                        if (!connecting.AsyncWaitHandle.WaitOne(timeout))
                        {
                            return new Rk2ComResult { Error = new TimeoutException(string.Format("Connecting to 127.0.0.1:{0} timed out.", port)) };
                        }
                        connection.EndConnect(connecting);
                    }
                }
                catch (SocketException ex)
                {
                    return new Rk2ComResult { Error = new EndpointNotFoundException(string.Format("No client listens on 127.0.0.1:{0}.", port), ex) };
                }

                try
                {
                    NetworkStream stream = connection.GetStream();
                    stream.ReadTimeout = timeout < 0 ? Timeout.Infinite : timeout;
                    stream.WriteTimeout = stream.ReadTimeout;
                    BinaryWriter writer = new BinaryWriter(stream);
                    writer.Write((int)this.type);
                    WriteFrame(writer, body);
                    writer.Flush();

                    BinaryReader reader = new BinaryReader(stream);
                    return (Rk2ComResult)Deserialize(ReadFrame(reader));
                }
                catch (IOException ex) when ((ex.InnerException as SocketException)?.SocketErrorCode == SocketError.TimedOut)
                {
                    return new Rk2ComResult { Error = new TimeoutException(string.Format("No answer from 127.0.0.1:{0} in time.", port), ex) };
                }
                catch (Exception ex)
                {
                    return new Rk2ComResult { Error = new CommunicationException(string.Format("Communication with 127.0.0.1:{0} failed.", port), ex) };
                }
            }
        }

        private void AcceptLoop(TcpListener source)
        {
            while (true)
            {
                TcpClient connection;
                try
                {
                    connection = source.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // the listener was stopped
                    return;
                }

                new Thread(() => this.Serve(connection)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient connection)
        {
            using (connection)
            {
                try
                {
                    NetworkStream stream = connection.GetStream();
                    BinaryReader reader = new BinaryReader(stream);
                    ClientInfo sender = new ClientInfo { Type = (Rk2ComClientType)reader.ReadInt32() };
                    object message = Deserialize(ReadFrame(reader));

                    Rk2ComResult result;
                    try
                    {
                        result = this.Dispatch(sender, message);
                    }
                    catch (Exception ex)
                    {
                        result = new Rk2ComResult { Error = ex };
                    }

                    byte[] answer;
                    try
                    {
                        answer = Serialize(result);
                    }
                    catch (Exception ex)
                    {
                        answer = Serialize(new Rk2ComResult { Error = new CommunicationException("The answer could not be serialized: " + ex.Message) });
                    }

                    BinaryWriter writer = new BinaryWriter(stream);
                    WriteFrame(writer, answer);
                    writer.Flush();
                }
                catch (Exception)
                {
                    // the sender went away or sent something unreadable: it sees the failure on its side
                }
            }
        }

        /// <summary>
        /// Calls every handler; the first answer carrying a value or an error is returned, else the last one.
        /// </summary>
        private Rk2ComResult Dispatch(ClientInfo sender, object message)
        {
            ReceivedMessageEventHandler handlers = this.ReceivedMessage;
            Rk2ComResult answer = null;
            if (handlers != null)
            {
                foreach (ReceivedMessageEventHandler handler in handlers.GetInvocationList())
                {
                    Rk2ComResult result = handler(sender, message);
                    if (answer == null || (answer.Value == null && answer.Error == null))
                    {
                        answer = result ?? answer;
                    }
                }
            }

            return answer ?? new Rk2ComResult();
        }

        private void Watch(object state)
        {
            string clients;
            try
            {
                clients = this.DescribeClients();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // the folder could not be read this time: look again at the next tick
                clients = this.lastClients;
            }

            bool changed;
            lock (this.sync)
            {
                if (this.watchTimer == null)
                {
                    return;
                }
                changed = clients != this.lastClients;
                this.lastClients = clients;
                this.watchTimer.Change(WatchInterval, Timeout.Infinite);
            }

            RegisteredClientChangedEventHandle handlers = this.RegisteredClientsChanged;
            if (changed && handlers != null)
            {
                handlers(new RegisteredClientChangedEventArgs());
            }
        }

        private string DescribeClients()
        {
            return string.Join("|", this.ReadRegistrations().Select(r => r.File));
        }

        /// <summary>
        /// The registrations of the other clients whose process is alive; those of ended processes are removed.
        /// </summary>
        private List<Registration> ReadRegistrations()
        {
            List<Registration> registrations = new List<Registration>();
            string folder = RegistryFolder;
            if (!Directory.Exists(folder))
            {
                return registrations;
            }

            string own = this.registrationFile == null ? null : Path.GetFileName(this.registrationFile);
            foreach (string path in Directory.GetFiles(folder, "*" + Extension).OrderBy(p => p, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(path);
                string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
                int clientType, processId, port;
                if (name == own || parts.Length != 3
                    || !int.TryParse(parts[0], out clientType) || !int.TryParse(parts[1], out processId) || !int.TryParse(parts[2], out port))
                {
                    continue;
                }

                if (!IsAlive(processId))
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    continue;
                }

                registrations.Add(new Registration { File = name, Type = (Rk2ComClientType)clientType, Port = port });
            }

            return registrations;
        }

        private static bool IsAlive(int processId)
        {
            try
            {
                using (Process.GetProcessById(processId))
                {
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes a length-prefixed block; null is written as length -1.
        /// </summary>
        private static void WriteFrame(BinaryWriter writer, byte[] data)
        {
            writer.Write(data == null ? -1 : data.Length);
            if (data != null)
            {
                writer.Write(data);
            }
        }

        private static byte[] ReadFrame(BinaryReader reader)
        {
            int length = reader.ReadInt32();
            if (length < 0)
            {
                return null;
            }
            byte[] data = reader.ReadBytes(length);
            if (data.Length != length)
            {
                throw new EndOfStreamException();
            }
            return data;
        }

        /// <summary>
        /// BinaryFormatter form of the value; null stays null.
        /// </summary>
        private static byte[] Serialize(object value)
        {
            if (value == null)
            {
                return null;
            }
            using (MemoryStream buffer = new MemoryStream())
            {
                new BinaryFormatter().Serialize(buffer, value);
                return buffer.ToArray();
            }
        }

        private static object Deserialize(byte[] data)
        {
            if (data == null)
            {
                return null;
            }
            using (MemoryStream buffer = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(buffer);
            }
        }

        private class Registration
        {
            public string File;
            public Rk2ComClientType Type;
            public int Port;
        }
    }
}
