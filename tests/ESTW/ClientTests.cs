/*
 * Tests the ESTW.Bedienplatz Client against a loopback TcpListener. One test checks that a send
 * issued before the connect completes arrives as a newline-terminated line, and that one server
 * write holding two lines raises MessageIn twice. The other checks the exceptions after a refused
 * connect.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ESTW.Bedienplatz;
using Xunit;

namespace Tests.ESTW
{
    public class ClientTests
    {
        /// <summary>
        /// Reads one byte at a time so nothing past the newline is consumed, and returns the UTF-8
        /// text before '\n' or before the stream ends.
        /// </summary>
        private static async Task<string> ReadLine(NetworkStream stream)
        {
            var bytes = new List<byte>();
            var b = new byte[1];
            while (await stream.ReadAsync(b) == 1 && b[0] != '\n') bytes.Add(b[0]);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        [Fact]
        public async Task SendRightAfterAnUnawaitedConnectReachesTheServerAndLinesComeBackOneByOne()
        {
            // Port 0 lets the system pick a free port, which the next lines read back.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new Client();
            var empfangen = new List<string>();
            var zweiZeilen = new TaskCompletionSource();
            // MessageIn may run on another thread, so the list is locked; TrySetResult tolerates
            // further calls.
            client.MessageIn += m => { lock (empfangen) { empfangen.Add(m); if (empfangen.Count == 2) zweiZeilen.TrySetResult(); } };

            // Connect and send without awaiting the connect: the send waits for it.
            _ = client.ConnectAsync("127.0.0.1", port);
            var send = client.SendAsync("BÜHELO#53#true");

            using var server = await listener.AcceptTcpClientAsync();
            var stream = server.GetStream();
            Assert.Equal("BÜHELO#53#true", await ReadLine(stream));
            await send;

            // Two answers in one write arrive as two messages, without their line ends.
            await stream.WriteAsync(Encoding.UTF8.GetBytes("VQ BÜHELO#53#true\nUE#53\n"));
            // The timeout turns missing messages into a failure instead of a hang.
            await zweiZeilen.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(new[] { "VQ BÜHELO#53#true", "UE#53" }, empfangen);

            await client.DisconnectAsync();
            listener.Stop();
        }

        [Fact]
        public async Task ConnectToAClosedPortFailsAndSendingThenFailsToo()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener leaves a port with nothing listening, so the connect is
            // refused.
            listener.Stop();

            var client = new Client();
            // ESTWClient retries on this exception.
            await Assert.ThrowsAsync<SocketException>(() => client.ConnectAsync("127.0.0.1", port));
            await Assert.ThrowsAsync<SocketException>(() => client.SendAsync("BPHELO#0"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => new Client().SendAsync("BPHELO#0"));
        }
    }
}
