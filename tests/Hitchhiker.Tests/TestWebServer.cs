/*
 * Serves the connection test on loopback port 80. Each accepted client gets one read of up to 1024
 * bytes, the fixed response and a close. Accepting is re-armed before answering, so several
 * requests are served one after another.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Hitchhiker.Tests
{
    /// <summary>
    /// The web server of the connection test on port 80 of this machine: answers every request
    /// with one response and closes.
    /// </summary>
    internal sealed class TestWebServer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 80);
        private readonly byte[] _response;

        public TestWebServer(string response)
        {
            _response = Encoding.ASCII.GetBytes(response);
            // ReuseAddress lets a new server bind port 80 right after the previous one stopped.
            _listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            _listener.Start();
            _listener.BeginAcceptTcpClient(Accept, null);
        }

        private void Accept(IAsyncResult ar)
        {
            // Stopping the listener ends the pending accept with one of the exceptions caught
            // below, and both are ignored.
            try
            {
                using (TcpClient client = _listener.EndAcceptTcpClient(ar))
                {
                    _listener.BeginAcceptTcpClient(Accept, null);
                    NetworkStream stream = client.GetStream();
                    stream.Read(new byte[1024], 0, 1024);
                    stream.Write(_response, 0, _response.Length);
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
