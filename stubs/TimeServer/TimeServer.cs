// Stands in for the network time endpoints that UnbiasedTime (src/UnbiasedTimeManager) reads the
// `Date` header from: a small HTTP server on 127.0.0.1 that answers every request with 200 and the
// current UTC time plus Offset (tests set Offset to simulate time away). Point the game at it by
// setting the environment variable UNBIASED_TIME_URL to Url.
namespace TimeServerStub
{
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;

    public class TimeServer
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        ///   Address of the server, "http://127.0.0.1:PORT/"; any path is answered.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        ///   Added to the current time in every answer.
        /// </summary>
        public TimeSpan Offset { get; set; }

        /// <summary>
        ///   Starts a server on a free port.
        /// </summary>
        public static TimeServer Start()
        {
            var server = new TimeServer();
            server.listener.Start();
            server.Url = "http://127.0.0.1:" + ((IPEndPoint)server.listener.LocalEndpoint).Port + "/";
            Task.Run(server.AcceptLoop);
            return server;
        }

        public void Stop()
        {
            this.listener.Stop();
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await this.listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => this.Answer(client));
            }
        }

        private async Task Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    var request = new StringBuilder();
                    while (!request.ToString().Contains("\r\n\r\n"))
                    {
                        int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                        if (read == 0)
                        {
                            return;
                        }
                        request.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    }
                    string response = "HTTP/1.1 200 OK\r\nDate: " + (DateTime.UtcNow + this.Offset).ToString("r")
                        + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                    var bytes = Encoding.ASCII.GetBytes(response);
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
