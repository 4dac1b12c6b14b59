using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace LanesNetwork
{
    /// <summary>
    /// TCP client of the lobby and spectator servers. Each message on the stream is framed by a
    /// 4-byte big-endian length, so each receive callback gets one whole message. Connecting and
    /// receiving run on the client's own thread, and the callbacks are called on it: callers queue
    /// what they get and handle it on the main thread.
    /// </summary>
    public class AsynchronousClient
    {
        public delegate void ConnectedCallback();
        public delegate void ReceiveCallback(byte[] bytes);
        public delegate void ErrorCallback(string message);

        public ConnectedCallback connectedCallback;
        public ReceiveCallback receiveCallback;
        public ErrorCallback errorCallback;

        /// <summary>
        /// The id of the user logged in through this connection, kept with it so a session that
        /// reuses the connection knows whose it is.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Set when the connection broke while receiving (the server closed it or a read failed).
        /// </summary>
        public bool ErrorOnReceive { get; private set; }

        public bool IsConnected
        {
            get { return connected && !shutdown; }
        }

        private readonly string host;
        private readonly int port;
        private TcpClient tcp;
        private NetworkStream stream;
        private Thread thread;
        private readonly object sendLock = new object();
        private volatile bool connected;
        private volatile bool shutdown;

        public AsynchronousClient(string host, int port, ReceiveCallback receiveCallback, ErrorCallback errorCallback)
        {
            this.host = host;
            this.port = port;
            this.receiveCallback = receiveCallback;
            this.errorCallback = errorCallback;
        }

        /// <summary>
        /// Connects on the client's thread, then calls connected and goes on receiving. A failed
        /// connection calls the error callback.
        /// </summary>
        public void StartClient(ConnectedCallback connected)
        {
            connectedCallback = connected;
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "AsynchronousClient " + host + ":" + port;
            thread.Start();
        }

        public void Send(byte[] data)
        {
            if (!IsConnected)
            {
                return;
            }
            byte[] frame = new byte[4 + data.Length];
            frame[0] = (byte)(data.Length >> 24);
            frame[1] = (byte)(data.Length >> 16);
            frame[2] = (byte)(data.Length >> 8);
            frame[3] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, frame, 4, data.Length);
            try
            {
                lock (sendLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception e)
            {
                Fail("Send failed: " + e.Message);
            }
        }

        /// <summary>
        /// Closes the connection on purpose: no error callback follows.
        /// </summary>
        public void ShutdownClient()
        {
            shutdown = true;
            connected = false;
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        private void Run()
        {
            try
            {
                tcp = new TcpClient();
                tcp.Connect(host, port);
                stream = tcp.GetStream();
                connected = true;
            }
            catch (Exception e)
            {
                Fail("Connection to " + host + ":" + port + " failed: " + e.Message);
                return;
            }
            if (shutdown)
            {
                tcp.Close();
                return;
            }

            ConnectedCallback onConnected = connectedCallback;
            if (onConnected != null)
            {
                onConnected();
            }

            byte[] header = new byte[4];
            while (!shutdown)
            {
                try
                {
                    if (!ReadFully(header))
                    {
                        ErrorOnReceive = true;
                        Fail("Connection closed by the server");
                        return;
                    }
                    int length = (header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3];
                    if (length < 0)
                    {
                        throw new IOException("Bad message length " + length);
                    }
                    byte[] message = new byte[length];
                    if (!ReadFully(message))
                    {
                        ErrorOnReceive = true;
                        Fail("Connection closed by the server");
                        return;
                    }
                    ReceiveCallback onReceive = receiveCallback;
                    if (onReceive != null)
                    {
                        onReceive(message);
                    }
                }
                catch (Exception e)
                {
                    ErrorOnReceive = true;
                    Fail("Receive failed: " + e.Message);
                    return;
                }
            }
        }

        private bool ReadFully(byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        private void Fail(string message)
        {
            if (shutdown)
            {
                return;
            }
            connected = false;
            if (tcp != null)
            {
                tcp.Close();
            }
            ErrorCallback onError = errorCallback;
            if (onError != null)
            {
                onError(message);
            }
        }
    }
}
