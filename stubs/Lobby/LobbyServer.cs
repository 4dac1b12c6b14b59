// Stand-in for the game's lobby server (not rebuilt, a plain stand-in): TCP on 127.0.0.1, each message
// framed by a 4-byte big-endian length, requests as game.GameRequest and answers as game.GameReply.
// It answers "LoginExtended" with a "LoginResponse" JSON that gives the content files' MD5 checksums and
// file:// URLs, "ProfileRequest" and "ProfileRefresh" with "ProfileLoaded" (a new profile for the device at first, with a user code of its own, later the
// last one "ProfileSave" or "ProfileSaveAll" sent; a new account is validated by the game's Model rules), and every other request with "Received". Nothing else. Beside it, a loopback
// HTTP port answers the client's address look-up (GET /<platform>/<version>) with "127.0.0.1:<tcp port>",
// and serves the files of Content/ that the code fetches by HTTP (GET /<file>: the offers and news tables).
// Stop closes the open connections as a server going down does; Start again listens on the same ports.
// The spectator server's stand-in (SpectatorServer) starts and stops with it, and the login answer names it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using game;
using Lanes.MiniJSON;
using ServiceMessages;

namespace Lobby
{
    public class LobbyServer : IDisposable
    {
        /// <summary>The content files the login reply names, as the client's Downloader asks for them.</summary>
        public static readonly string[] ContentFiles = { "content.tsv.gz", "metagamecontent.tsv.gz", "localization.tsv.gz" };

        private readonly string contentFolder;
        private TcpListener listener;
        private TcpListener addressListener;
        private readonly List<TcpClient> connections = new List<TcpClient>();
        private readonly Dictionary<string, PlayerProfileData> profiles = new Dictionary<string, PlayerProfileData>();
        private readonly List<Message> received = new List<Message>();
        // The last user code given to a new profile: one sequence for every lobby of the process, as
        // one server's, so each new player has a code of its own.
        private static int lastUserCode;
        private volatile bool stopped;

        /// <summary>The spectator server's stand-in that the login answer names (spectatorURL).</summary>
        public readonly SpectatorServer Spectator = new SpectatorServer();

        public LobbyServer(string contentFolder)
        {
            this.contentFolder = Path.GetFullPath(contentFolder);
        }

        /// <summary>The lobby's TCP port, chosen at the first Start.</summary>
        public int Port { get; private set; }

        /// <summary>The HTTP port that answers the address look-up, chosen at the first Start.</summary>
        public int AddressPort { get; private set; }

        /// <summary>Every request received so far, in order.</summary>
        public List<Message> Received { get { lock (received) return received.ToList(); } }

        /// <summary>The profile kept for a device, or null.</summary>
        public PlayerProfileData Profile(string deviceId)
        {
            lock (profiles) return profiles.TryGetValue(deviceId, out var p) ? p : null;
        }

        public void Start()
        {
            stopped = false;
            listener = new TcpListener(IPAddress.Loopback, Port);
            addressListener = new TcpListener(IPAddress.Loopback, AddressPort);
            listener.Start();
            addressListener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            AddressPort = ((IPEndPoint)addressListener.LocalEndpoint).Port;
            new Thread(() => AcceptLoop(listener, () => stopped, Track, Serve)) { IsBackground = true, Name = "Lobby" }.Start();
            new Thread(() => AcceptLoop(addressListener, () => stopped, Track, ServeAddress)) { IsBackground = true, Name = "Lobby address" }.Start();
            Spectator.Start();
        }

        /// <summary>Stops listening and closes every open connection.</summary>
        public void Stop()
        {
            stopped = true;
            Spectator.Stop();
            if (listener == null) return;
            listener.Stop();
            addressListener.Stop();
            lock (connections)
            {
                foreach (var connection in connections) connection.Close();
                connections.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>Finds Content/ walking up from the program's folder, as the content parsers do.</summary>
        public static string FindContentFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Content", "content.tsv")))
                    return Path.Combine(dir.FullName, "Content");
            throw new DirectoryNotFoundException("No Content folder above " + AppContext.BaseDirectory);
        }

        /// <summary>
        /// Accepts connections until the listener or the server stops, serving each on a thread of its own
        /// (named after the accepting thread); track is told of each connection as it opens (true) and once
        /// it has been served (false), before it is closed.
        /// </summary>
        internal static void AcceptLoop(TcpListener from, Func<bool> stopped, Action<TcpClient, bool> track, Action<TcpClient> serve)
        {
            string name = Thread.CurrentThread.Name + " client";
            while (!stopped())
            {
                TcpClient client;
                try { client = from.AcceptTcpClient(); }
                catch (Exception) { return; }
                track(client, true);
                new Thread(() =>
                {
                    try { serve(client); }
                    catch (Exception) { } // the connection was closed
                    finally { track(client, false); client.Close(); }
                }) { IsBackground = true, Name = name }.Start();
            }
        }

        private void Track(TcpClient client, bool open)
        {
            lock (connections)
            {
                if (open) connections.Add(client);
                else connections.Remove(client);
            }
        }

        // The address look-up: GET /<platform>/<version> is answered with this lobby's TCP address;
        // GET /<file> with that file of Content/.
        private void ServeAddress(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new StreamReader(stream);
            string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            string[] path = requestLine.Length > 1 ? requestLine[1].Trim('/').Split('/') : new string[0];
            bool get = requestLine[0] == "GET";
            string file = get && path.Length == 1 && path[0].Length > 0 ? Path.Combine(contentFolder, Path.GetFileName(path[0])) : null;
            byte[] body;
            bool found = true;
            if (get && path.Length == 2) body = System.Text.Encoding.ASCII.GetBytes("127.0.0.1:" + Port);
            else if (file != null && File.Exists(file)) body = File.ReadAllBytes(file);
            else { body = System.Text.Encoding.ASCII.GetBytes("Not Found"); found = false; }
            byte[] head = System.Text.Encoding.ASCII.GetBytes(string.Format(
                "HTTP/1.1 {0}\r\nContent-Type: text/plain\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n",
                found ? "200 OK" : "404 Not Found", body.Length));
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }

        private void Serve(TcpClient client)
        {
            string deviceId = null, username = null;
            var stream = client.GetStream();
            while (!stopped)
            {
                byte[] payload = ReadFrame(stream);
                if (payload == null) return;
                var request = (GameRequest)new GameProtoSerializer().Deserialize(new MemoryStream(payload), null, typeof(GameRequest));
                var message = new Message(new GameReply { type = request.type, values = request.values });
                lock (received) received.Add(message);
                Message answer = Answer(message, ref deviceId, ref username);
                var bytes = new MemoryStream();
                new GameProtoSerializer().Serialize(bytes, ToReply(answer));
                WriteFrame(stream, bytes.ToArray());
            }
        }

        private Message Answer(Message message, ref string deviceId, ref string username)
        {
            switch (message.Type)
            {
                case "LoginExtended":
                    var login = Json.Deserialize(message.GetString(0)) as Dictionary<string, object>;
                    deviceId = login["deviceId"].ToString();
                    username = login.TryGetValue("username", out var name) ? name?.ToString() : null;
                    return Message.Create("LoginResponse", Json.Serialize(LoginResponse()));
                case "ProfileRequest":
                case "ProfileRefresh":
                    var reply = Message.Create("ProfileLoaded");
                    ProfileFor(deviceId, username).Serialize(reply);
                    return reply;
                case "ProfileSave":
                case "ProfileSaveAll":
                    var saved = new PlayerProfileData();
                    saved.ParseFromMessage(message);
                    lock (profiles) profiles[deviceId] = saved;
                    return Message.Create("Received", message.Type);
                default:
                    return Message.Create("Received", message.Type);
            }
        }

        private Dictionary<string, object> LoginResponse()
        {
            var chk = new Dictionary<string, object>();
            var urls = new Dictionary<string, object>();
            foreach (string file in ContentFiles)
            {
                string path = Path.Combine(contentFolder, file.Substring(0, file.Length - ".gz".Length));
                using (var md5 = MD5.Create())
                    chk[file] = BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
                urls[file] = new Uri(path).AbsoluteUri;
            }
            return new Dictionary<string, object> { { "chk", chk }, { "contentURLs", urls }, { "spectatorURL", "127.0.0.1:" + Spectator.Port } };
        }

        // A new player's profile: the device, and a public profile under the device's id and the login's name, with a
        // user code of its own (1, 2, ...), at the first (lowest) rank; validated by the game's Model rules as the server validates a profile: its
        // starting heroes and team, chest slots, skull box, gem subscription, mission slots, achievements,
        // campaign, clan coins and guaranteed box.
        private PlayerProfileData ProfileFor(string deviceId, string username)
        {
            lock (profiles)
            {
                if (!profiles.TryGetValue(deviceId ?? "", out var profile))
                {
                    profile = new PlayerProfileData { device_id = deviceId ?? "" };
                    profile.pub = new PublicProfile { id = profile.device_id, username = username ?? "", rank = Model.Rank.MAX_RANK, usercode = Interlocked.Increment(ref lastUserCode).ToString() };
                    var content = Lanes.MetaContentParser.Create();
                    Model.Unit.ValidateProfileUnits(profile, content);
                    Model.Army.CreateNew(profile, content);
                    Model.Rank.Validate(profile, content);
                    Model.SlotBoxes.Validate(profile, content);
                    Model.SkullBox.Validate(profile, content);
                    Model.GemsSubscribe.Validate(profile, content);
                    Model.Quests.Fill(profile, content);
                    Model.Achievements.ValidateProfileAchievements(profile, content);
                    Model.Campaign.Validate(profile, content);
                    Model.ClanShop.Validate(profile);
                    profile.guaranteed_box = new GuaranteedGacha();
                    Model.Gacha.changeGuaranteedBox(profile, content);
                    profile.sponsored = new SponsoredHeroes();
                    profiles[profile.device_id] = profile;
                }
                return profile;
            }
        }

        internal static GameReply ToReply(Message message)
        {
            var request = message.ToGameRequest();
            return new GameReply { type = request.type, values = request.values };
        }

        internal static byte[] ReadFrame(Stream stream)
        {
            byte[] header = ReadExactly(stream, 4);
            if (header == null) return null;
            int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
            return ReadExactly(stream, length);
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            int read = 0;
            try
            {
                while (read < count)
                {
                    int n = stream.Read(buffer, read, count - read);
                    if (n <= 0) return null;
                    read += n;
                }
            }
            catch (IOException) { return null; }
            return buffer;
        }

        internal static void WriteFrame(Stream stream, byte[] payload)
        {
            var frame = new byte[4 + payload.Length];
            frame[0] = (byte)(payload.Length >> 24);
            frame[1] = (byte)(payload.Length >> 16);
            frame[2] = (byte)(payload.Length >> 8);
            frame[3] = (byte)payload.Length;
            Buffer.BlockCopy(payload, 0, frame, 4, payload.Length);
            stream.Write(frame, 0, frame.Length);
        }
    }
}
