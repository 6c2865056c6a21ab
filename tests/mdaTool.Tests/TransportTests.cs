/*
 * Checks the Communication and RS232 transports against loopback listeners that play the device.
 * Each case starts a Serve callback, makes the client call, awaits the server task, and then
 * asserts both the reply and what the server received. Default fixed ports are exercised by
 * serving on them. Reusing a stopped server's port checks the empty result when nothing listens.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using static mdaTool.Tests.TestEnv;

namespace mdaTool.Tests
{
    // Fixed device ports are served on 127.0.0.2 so that stand-ins on 127.0.0.1 do not collide.
    public class TransportTests
    {
        static readonly byte[] MacQuery = { 0x38, 0x30, 0x31, 0x67, 0x70, 0x30, 0x30, 0x30, 0x0D };
        /// <summary>
        /// The split keeps the \x escape from absorbing the hex digits that follow, since a C# \x
        /// escape takes up to four.
        /// </summary>
        const string MacReply = "801r\x70" + "00:11:22:33:44:55\r";

        [Fact]
        public async Task SendCommand_TextBytesAndRaw()
        {
            string line = null;
            var server = Serve("127.0.0.1", 0, async s => { line = await ReadUntil(s, '\n'); await Write(s, "*POW=ON#"); }, out int port);
            Assert.Equal("*POW=ON#", await Communication.SendCommand("127.0.0.1", "*pow=?#", port));
            await server;
            // The request is read to the newline and trimmed of CR and LF, so either line ending
            // passes.
            Assert.Equal("*pow=?#", line.TrimEnd('\r', '\n'));

            byte[] got = null;
            server = Serve("127.0.0.1", 0, async s => { got = await Read(s, 9); await Write(s, MacReply); }, out port);
            Assert.Equal(MacReply, await Communication.SendCommand("127.0.0.1", MacQuery, port));
            await server;
            Assert.Equal(MacQuery, got);

            server = Serve("127.0.0.2", 4660, async s => { await Read(s, 9); await Write(s, MacReply); }, out _);
            // Without a port, the byte overload uses the fixed port served here and returns the
            // raw 256-byte receive buffer, which is the reply followed by zero bytes.
            var raw = await Communication.SendCommand("127.0.0.2", MacQuery);
            await server;
            Assert.Equal(256, raw.Length);
            Assert.Equal(MacReply, Encoding.ASCII.GetString(raw, 0, MacReply.Length));
            Assert.Equal(0, raw[MacReply.Length]);

            // Nothing listening: "" and an empty array.
            Assert.Equal("", await Communication.SendCommand("127.0.0.1", "*pow=?#", port));
            // Both calls reuse the port of the server stopped above, so the connection fails.
            Assert.Equal("", await Communication.SendCommand("127.0.0.1", MacQuery, port));
        }

        [Fact]
        public async Task DirectSendCommand_BuildsThe801Frame()
        {
            byte[] got = null;
            var server = Serve("127.0.0.1", 0, async s => { got = await Read(s, 9); await Write(s, "801r\x12" + "012\r"); }, out int port);
            // The first six and last two characters are dropped, and the ten hex digits become
            // bytes 0x73 0x12 0x30 0x31 0x32. These are sent between the same three leading bytes
            // and a trailing 0x0D, as the check below shows.
            Assert.Equal("801r\x12" + "012\r", await Communication.DirectSendCommand("127.0.0.1", "xxxxxx7312303132zz", port));
            await server;
            Assert.Equal(new byte[] { 0x38, 0x30, 0x31, 0x73, 0x12, 0x30, 0x31, 0x32, 0x0D }, got);

            // The length message comes back even though nothing listens on port, so the length
            // check decides the result ahead of any connection outcome.
            Assert.Equal("Command Length is not matched", await Communication.DirectSendCommand("127.0.0.1", "7312303132", port));
            // Nothing listening: "".
            Assert.Equal("", await Communication.DirectSendCommand("127.0.0.1", "xxxxxx7312303132zz", port));
        }

        [Fact]
        public async Task PJLinkSendCommand_OnlyAfterTheNoAuthGreeting()
        {
            string request = null;
            var server = Serve("127.0.0.2", 4352, async s => { await Write(s, "PJLINK 0\r"); request = await ReadUntil(s, '\r'); await Write(s, "%1POWR=1\r"); }, out _);
            // After the greeting, the request goes out unchanged and the reply loses its trailing
            // CR. With no port given, the call uses 4352, the PJLink port.
            Assert.Equal("%1POWR=1", await Communication.PJLinkSendCommand("127.0.0.2", Encoding.ASCII.GetBytes("%1POWR ?\r")));
            await server;
            Assert.Equal("%1POWR ?\r", request);

            server = Serve("127.0.0.1", 0, async s => { await Write(s, "PJLINK 0\r"); request = await ReadUntil(s, '\r'); await Write(s, "%1POWR=OK\r"); }, out int port);
            Assert.Equal("%1POWR=OK", await RS232.PJLinkSendCommand("127.0.0.1", Encoding.ASCII.GetBytes("%1POWR 1\r"), port));
            await server;
            Assert.Equal("%1POWR 1\r", request);

            // A greeting asking for authentication: nothing is sent, "" comes back.
            request = null;
            // The server's read yields "" only when the client closes without writing; resetting
            // request to null above makes that visible.
            server = Serve("127.0.0.2", 4352, async s => { await Write(s, "PJLINK 1 498e4a67\r"); request = await ReadUntil(s, '\r'); }, out _);
            Assert.Equal("", await Communication.PJLinkSendCommand("127.0.0.2", Encoding.ASCII.GetBytes("%1POWR 1\r")));
            await server;
            Assert.Equal("", request);
        }

        [Fact]
        public async Task MsgAndFile_RoundTrip()
        {
            string msg = null;
            var server = Serve("127.0.0.1", 0, async s =>
            {
                var buffer = new byte[64];
                msg = Encoding.ASCII.GetString(buffer, 0, await s.ReadAsync(buffer, 0, buffer.Length));
                await Write(s, "OK");
            }, out int port);
            using (var client = new TcpClient("127.0.0.1", port))
            {
                Assert.True(await Communication.SendMsgAsync("hello", client));
                Assert.Equal("OK", await Communication.ReceiveMsgAsync(client));
            }
            await server;
            Assert.Equal("hello", msg);

            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            // The content is 30000 bytes cycling through 0 to 255 as the byte cast wraps, so a
            // shifted or lost chunk shows in the comparison.
            var content = Enumerable.Range(0, 30000).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(source, content);
            bool received = false;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener is already started, so the client's connection is queued for this
            // accept rather than refused.
            var receive = Task.Run(async () =>
            {
                using (var client = await listener.AcceptTcpClientAsync())
                using (var file = new FileStream(target, FileMode.Create))
                {
                    received = await Communication.ReceiveFileAsync(client, file);
                }
            });
            using (var client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (var file = new FileStream(source, FileMode.Open))
            {
                Assert.True(await Communication.SendFileAsync(file, client));
                // SendFileAsync leaves the stream rewound to its start.
                Assert.Equal(0, file.Position);
            }
            await receive;
            listener.Stop();
            Assert.True(received);
            Assert.Equal(content, File.ReadAllBytes(target));
        }

        [Fact]
        public async Task RS232_SendCommands()
        {
            string request = null;
            // The synchronous overload takes an IPAddress and uses RS232.PORT_ZALLARO, and its
            // request ends at '#'.
            var server = Serve("127.0.0.2", RS232.PORT_ZALLARO, async s => { request = await ReadUntil(s, '#'); await Write(s, "*POW=OFF#"); }, out _);
            Assert.Equal("*POW=OFF#", RS232.SendCommand(IPAddress.Parse("127.0.0.2"), "*pow=off#"));
            await server;
            Assert.Equal("*pow=off#", request);

            server = Serve("127.0.0.1", 0, async s => { request = await ReadUntil(s, '\n'); await Write(s, "*VOL=12#"); }, out int port);
            Assert.Equal("*VOL=12#", await RS232.AyncSendCommand("127.0.0.1", "*vol=?#", port));
            await server;
            Assert.Equal("*vol=?#", request.TrimEnd('\r', '\n'));
        }

        [Fact]
        public async Task WakeOnLAN_SendsMagicPacketToTheSubnetBroadcast()
        {
            using (var receiver = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.255"), 40000)))
            {
                // The 102 bytes are the magic packet: six 0xFF bytes, then the six-byte MAC
                // sixteen times (6 + 16 × 6). Mixed-case hex in the MAC parses alike.
                Assert.Equal(102, await Communication.WakeOnLAN("00:11:22:AA:bb:cc", "127.0.0.1"));
                var packet = (await receiver.ReceiveAsync()).Buffer;
                var mac = new byte[] { 0x00, 0x11, 0x22, 0xAA, 0xBB, 0xCC };
                Assert.Equal(Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(m => m)), packet);
            }
            // Three octets are not a MAC, so the call throws.
            await Assert.ThrowsAsync<ArgumentException>(() => Communication.WakeOnLAN("00:11:22", "127.0.0.1"));
            // 127.255.255.255 is a real broadcast address, which the socket must be allowed to use.
            Assert.Equal(102, await Communication.WakeOnLAN("00:11:22:AA:bb:cc", "127.255.255.1"));
        }
    }
}
