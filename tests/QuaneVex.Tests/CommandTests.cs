/*
 * Drives the RS232 command helpers against a fake projector on loopback port 8000, checking both
 * what goes out on the wire and what comes back. Projector accepts one connection, takes one read
 * as the request, can hold its scripted reply back, answers, and returns the request text.
 * Exchange wraps it around one call, starting the listener first and stopping it afterwards. The
 * tests cover the power, blank and model commands, the RS232TOLAN and async paths, overlapping
 * sends to two hosts, a refused connection, and Convert2ASCII cutting text at the first zero byte.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace QuaneVex.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Plays the projector on 127.0.0.1:8000 for one request: returns the request text and
        /// answers with reply after delay milliseconds.
        /// </summary>
        static async Task<string> Projector(TcpListener listener, string reply, int delay = 0)
        {
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            {
                NetworkStream stream = client.GetStream();
                byte[] buffer = new byte[256];
                // The request is whatever arrives in this single read of up to 256 bytes. read is
                // the count actually received, so only those bytes are decoded below.
                int read = await stream.ReadAsync(buffer, 0, buffer.Length);
                // A delay holds the reply back while the client is already waiting. The overlap
                // test uses 1000 ms so a second command can start in between.
                await Task.Delay(delay);
                byte[] answer = Encoding.ASCII.GetBytes(reply);
                await stream.WriteAsync(answer, 0, answer.Length);
                return Encoding.ASCII.GetString(buffer, 0, read);
            }
        }

        static string Exchange(string reply, System.Func<string> send, out string request)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8000);
            listener.Start();
            try
            {
                // Projector runs until its first await and then hands back a task. The accept is
                // therefore pending while send connects and blocks on this thread.
                Task<string> projector = Projector(listener, reply);
                string result = send();
                request = projector.Result;
                return result;
            }
            finally
            {
                // Stopping in finally frees port 8000 for the next test, even when send or an
                // assertion throws.
                listener.Stop();
            }
        }

        /// <summary>
        /// Each row gives the command as an int, the lowercase text expected on the wire, and the
        /// uppercase reply the fake sends. SendCommand should hand that reply back unchanged.
        /// </summary>
        [Theory]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERON, "*pow=on#", "*POW=ON#")]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWEROFF, "*pow=off#", "*POW=OFF#")]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_MODELNAME, "*modelname=?#", "*MODELNAME=ZR-1#")]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_BLANKON, "*blank=on#", "*BLANK=ON#")]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_BLANKOFF, "*blank=off#", "*BLANK=OFF#")]
        [InlineData((int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERSTATUS, "*pow=?#", "*POW=ON#")]
        public void SendCommandSendsTheCommandAndReturnsTheReply(int command, string expected, string reply)
        {
            string request;
            Assert.Equal(reply, Exchange(reply, () => RS232.SendCommand(IPAddress.Loopback, command), out request));
            Assert.Equal(expected, request);
        }

        [Fact]
        public void ModelNameComesBackThroughRS232TOLANAndAyncSendCommand()
        {
            string request;
            Assert.Equal("*MODELNAME=ZR-1#", Exchange("*MODELNAME=ZR-1#",
                () => new RS232TOLAN().SendCommand("127.0.0.1", (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_MODELNAME), out request));
            Assert.Equal("*modelname=?#", request);
            // The async form takes raw command text. Only the start of the request is checked, so
            // anything sent after the command text is accepted.
            Assert.Equal("*POW=OFF#", Exchange("*POW=OFF#", () => RS232.AyncSendCommand(IPAddress.Loopback, "*pow=?#").Result, out request));
            Assert.StartsWith("*pow=?#", request);
        }

        [Fact]
        public async Task CommandsSentTogetherEachGetTheirOwnReply()
        {
            TcpListener slow = new TcpListener(IPAddress.Loopback, 8000);
            // Two listeners share port 8000 on different loopback addresses, so each command
            // reaches its own fake and the replies can be told apart.
            TcpListener fast = new TcpListener(IPAddress.Parse("127.0.0.2"), 8000);
            slow.Start();
            fast.Start();
            try
            {
                Task projectors = Task.WhenAll(Projector(slow, "*POW=ON#", 1000), Projector(fast, "*POW=OFF#"));
                int status = (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERSTATUS;
                Task<string> first = Task.Run(() => RS232.SendCommand(IPAddress.Loopback, status));
                // After 300 ms the first command is still waiting on its 1000 ms reply, so the
                // second one is answered first. The checks fail if the replies get swapped between
                // the two calls.
                await Task.Delay(300);
                Task<string> second = Task.Run(() => RS232.SendCommand(IPAddress.Parse("127.0.0.2"), status));
                Assert.Equal("*POW=ON#", await first);
                Assert.Equal("*POW=OFF#", await second);
                await projectors;
            }
            finally
            {
                slow.Stop();
                fast.Stop();
            }
        }

        [Fact]
        public void SendCommandWithoutListenerGivesConnectError()
        {
            // Nothing listens on this address, so the connect fails and SendCommand is expected to
            // report it as text rather than throw.
            Assert.Equal("CONNECT ERROR.", RS232.SendCommand(IPAddress.Parse("127.0.0.2"), (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERSTATUS));
        }

        [Theory]
        [InlineData(new byte[] { 0x2A, 0x4F, 0x4B, 0x23, 0x00, 0x41 }, "*OK#")]
        [InlineData(new byte[] { 0x00, 0x41 }, "")]
        public void Convert2ASCIIStopsAtTheFirstZero(byte[] buffer, string expected)
        {
            // Rows are copied into a zeroed buffer of the full receive size. The first row reads
            // *OK# and stops at the zero before 0x41; the second stops at once and gives an empty
            // string.
            byte[] received = new byte[StateObject.BufferSize];
            buffer.CopyTo(received, 0);
            Assert.Equal(expected, RS232.Convert2ASCII(received));
        }
    }
}
