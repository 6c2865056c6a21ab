/*
 * Sends commands to networked projectors over TCP and returns their replies as strings; each
 * failure path returns an empty or fixed error string instead of throwing. SendCommand runs a
 * callback-based connect, send and receive on the fixed port PORT_ZALLARO. It paces each step with
 * the shared static ManualResetEvents and reports progress through curMsg. The AyncSend overloads
 * and PJLinkSendCommand do the same with TcpClient and Task.WhenAny time limits, using the port
 * the caller passes. SendCommand and AyncSend cut reply buffers at the first zero byte through
 * Convert2ASCII.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Threading.Tasks;

namespace mdaTool
{
    class RS232
    {
        // OP log
        public static string curMsg = "";
        public static string IP = "";
        
        // TCP port
        public static int PORT_ZALLARO = 8000;
        public static int PORT_NEC = 7142;
        public static int PORT_EPSON = 3629;
        public static int PORT_OPTOMA = 23;

        // TCP port for PJLink
        public static int PORT_PJLINK = 4352;

        // zallaro command
        private static byte[] ZALLARO_POWERON = new byte[] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x6f, 0x6e, 0x23 };
        private static byte[] ZALLARO_POWEROFF = new byte[] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x6f, 0x66, 0x66, 0x23 };
        private static byte[] ZALLARO_MODELNAME = new byte[] { 0x2a, 0x6d, 0x6f, 0x64, 0x65, 0x6c, 0x6e, 0x61, 0x6d, 0x65, 0x3d, 0x3f, 0x23 };
        private static byte[] ZALLARO_BLANKON = new byte[] { 0x2a, 0x62, 0x6c, 0x61, 0x6e, 0x6b, 0x3d, 0x6f, 0x6e, 0x23 };
        private static byte[] ZALLARO_BLANKOFF = new byte[] { 0x2a, 0x62, 0x6c, 0x61, 0x6e, 0x6b, 0x3d, 0x6f, 0x66, 0x66, 0x23 };
        private static byte[] ZALLARO_POWERSTATUS = new byte[] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x3f, 0x23 };

        /// <summary>
        /// These static events are shared by every SendCommand call. Each is Reset before its step
        /// starts and Set by the matching callback only when that operation ends without an
        /// exception, so a failed step shows up as a timed-out WaitOne.
        /// </summary>
        private static ManualResetEvent connectDone = new ManualResetEvent(false);
        private static ManualResetEvent sendDone = new ManualResetEvent(false);
        private static ManualResetEvent receiveDone = new ManualResetEvent(false);

        /// <summary>
        /// Carries the socket and a 256-byte receive buffer into ReceiveCallback through the async
        /// state argument.
        /// </summary>
        public class StateObject
        {
            public Socket workSocket = null;
            public const int BufferSize = 256;
            public byte[] buffer = new byte[BufferSize];
            public StringBuilder sb = new StringBuilder();
        }

        private static string response = String.Empty;

        /// <summary>
        /// Runs when BeginConnect completes. EndConnect throws if the connect failed, which skips
        /// connectDone.Set, so SendCommand's 1 s wait expires and it returns CONNECT ERROR while
        /// curMsg holds the exception text.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                Socket client = (Socket)ar.AsyncState;
                client.EndConnect(ar);
                connectDone.Set();

                curMsg = "Connect to server success...";
            }
            catch (Exception e)
            {
                curMsg = e.ToString();
            }
        }

        /// <summary>
        /// Starts an asynchronous send of the whole array and returns at once; SendCallback signals
        /// completion through sendDone. An exception while starting is only written to the console,
        /// and the caller then times out.
        /// </summary>
        private static void DataSend(Socket client, byte[] TransferData)
        {
            try
            {
                client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), client);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Complete sending the data to the remote device.
                Socket client = (Socket)ar.AsyncState;

                int bytesSent = client.EndSend(ar);

                // Set only after EndSend returns, so a failed send leaves sendDone unset and
                // SendCommand reports SEND ERROR after 3 s.
                sendDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns the buffer at once while the receive is still pending, and the bytes arrive
        /// later in that same array, so the caller must wait on receiveDone before reading it.
        /// </summary>
        private static byte[] DataReceive(Socket client)
        {
            StateObject state = new StateObject();
            state.workSocket = client;

            // The buffer starts all zero, so after a short read the first unfilled byte acts as
            // the end marker for Convert2ASCII.
            for (int ii = 0; ii < StateObject.BufferSize; ii++)
            {
                state.buffer[ii] = 0;
            }

            try
            {
                IAsyncResult ret = client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return (state.buffer);
        }

        private static void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;

                Socket client = state.workSocket;

                int bytesRead = client.EndReceive(ar);

                // Signals on any completed receive, including a zero-byte read from a closed
                // connection, which then yields an empty string.
                receiveDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Builds a string from the characters before the first zero character, stopping after
        /// BufferSize (256) characters if none is found. For example, the bytes O, K, 0 give "OK";
        /// bytes above 0x7F become '?' through Encoding.ASCII.
        /// </summary>
        public static string Convert2ASCII(byte[] byteArray)
        {
            string strReturn = "";

            char[] characters = Encoding.ASCII.GetChars(byteArray);

            int ii = 0;
            while (true)
            {
                if (characters[ii] == 0x00)
                    break;

                strReturn += characters[ii].ToString();

                ii++;

                if (ii > StateObject.BufferSize - 1)
                    break;
            }

            return strReturn;
        }

        public static string SendCommand(IPAddress ipAddress, string Command)
        {
            // 1. Define IP / port
            IPEndPoint RemoteEP = new IPEndPoint(ipAddress, PORT_ZALLARO);

            // 2. Create a TCP/IP socket which support Sockets Interface
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
          
            curMsg = "Connect to Projector ...";

            // 3. Connect to Zallaro Projector
            connectDone.Reset();

            IAsyncResult ret = client.BeginConnect(RemoteEP, new AsyncCallback(ConnectCallback), client);

            // Timeout 1 sec.
            if( !connectDone.WaitOne(new TimeSpan(0, 0, 0, 1)) )
            {
                client.Close();
                return "CONNECT ERROR.";
            }

             // 4. Commload mode
            curMsg = "Ask Projector into download mode...";

            sendDone.Reset();
            DataSend(client , Encoding.Default.GetBytes(Command));

            // Timeout 3 sec.
            if( !sendDone.WaitOne(new TimeSpan(0, 0, 0, 3)) )
            {
                try
                {
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

                return "SEND ERROR.";
            }
            

            // 5. Receive response
            receiveDone.Reset();
            // ResponseByte is filled by the pending receive and is only read after receiveDone
            // confirms completion below.
            byte[] ResponseByte = DataReceive(client);

            // Timeout 3 sec.
            if (!receiveDone.WaitOne(new TimeSpan(0, 0, 0, 3)))
            {
                try
                {
                    client.Shutdown(SocketShutdown.Both);
                    client.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }

                return "RECEIVE ERROR.";
            }

            // 6. Release the socket
            try
            {
                client.Shutdown(SocketShutdown.Both);
                client.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            
            // Only the single receive is used, so a reply longer than 256 bytes or split across
            // packets is cut to what that one read delivered.
            return Convert2ASCII(ResponseByte);
        }


        public static async Task<string> AyncSendCommand(string ip, string Command, int port)
        {
            // Round-trips the command through UTF-16 bytes to get its characters, then sends them
            // with AyncSend on the given port.
            UnicodeEncoding unicode = new UnicodeEncoding();
            return await AyncSend(ip, unicode.GetChars( unicode.GetBytes(Command)), port);
        }

        // for texas common command
        public static async Task<string> AyncSendCommand(string ip, byte[] Command, int port)
        {
            // Maps each byte through ASCII before sending, so bytes above 0x7F become '?'.
            return await AyncSend(ip, Encoding.ASCII.GetChars(Command), port);
        }

        public static async Task<string> AyncSend(string ip, char[] cmdChars, int port)
        {
            // Returns an empty string when the connect takes longer than 1 s or throws a
            // SocketException. Otherwise it writes the characters followed by the writer's newline
            // and reads one chunk of up to 256 characters.
            TcpClient client = new TcpClient();
            
            try
            {
                var timeout = Task.Delay(1000);
                var task = await Task.WhenAny(client.ConnectAsync(ip, port), timeout);

                if (task == timeout)
                {
                    client.Close();
                    return "";
                }
            }
            catch(SocketException e)
            {
                Util.Log(ip + " " + e.Message);
                client.Close();
                return "";
            }

            try
            {
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                StreamReader reader = new StreamReader(stream);

                writer.AutoFlush = true;

                // The write and the read below are each given at most 3 s; which task finished is
                // not checked, and the code goes on in both cases.
                var task = await Task.WhenAny(writer.WriteLineAsync(cmdChars, 0, cmdChars.Length), Task.Delay(3000));

                char[] recvChars = new char[256];
                var task2 = await Task.WhenAny(reader.ReadAsync(recvChars, 0, 256), Task.Delay(3000));

                client.Close();

                // recvChars starts zeroed, so unread slots end the string in Convert2ASCII, and
                // characters outside ASCII come back as '?'.
                return Convert2ASCII(Encoding.ASCII.GetBytes(recvChars));
            }
            catch (Exception e) // for NGC case: WSAEFAULT (10014): Bad address
            {
                Util.Log(ip + " " + e.Message);
            }

            client.Close();

            return "";
        }

        public static async Task<string> AyncSend(string ip, byte[] cmdChars, int port)
        {
            // Same steps as the char[] overload, after the bytes are turned into characters with
            // ASCII.
            TcpClient client = new TcpClient();

            try
            {
                var timeout = Task.Delay(1000);
                var task = await Task.WhenAny(client.ConnectAsync(ip, port), timeout);

                if (task == timeout)
                {
                    client.Close();
                    return "";
                }
            }
            catch (SocketException e)
            {
                Util.Log(ip + " " + e.Message);
                client.Close();
                return "";
            }

            char[] cmd = Encoding.ASCII.GetChars(cmdChars);

            try
            {

                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                StreamReader reader = new StreamReader(stream);

                writer.AutoFlush = true;

                var task = await Task.WhenAny(writer.WriteLineAsync(cmd, 0, cmd.Length), Task.Delay(3000));

                char[] recvChars = new char[256];
                var task2 = await Task.WhenAny(reader.ReadAsync(recvChars, 0, 256), Task.Delay(3000));

                client.Close();

                return Convert2ASCII(Encoding.ASCII.GetBytes(recvChars));
            }
            catch (Exception e) // for NGC case: WSAEFAULT (10014): Bad address
            {
                Util.Log(ip + " " + e.Message);
            }

            client.Close();

            return "";
        }

        /****
         * for PJLINK common command
         * ****/
        public static async Task<string> PJLinkSendCommand(string ip, byte[] cmdBytes, int port = 4352)
        {
            // Follows the PJLink handshake: after a 1 s connect it reads the projector's greeting
            // and sends the command only when the greeting contains "PJLINK 0", meaning no
            // authentication. Any other greeting, including "PJLINK 1", falls through to an empty
            // result.
            TcpClient client = new TcpClient();

            try
            {
                var timeout = Task.Delay(1000);
                var task = await Task.WhenAny(client.ConnectAsync(ip, port), timeout);

                if (task == timeout)
                {
                    client.Close();
                    return "";
                }
            }
            catch (SocketException e)
            {
                Util.Log(ip + " " + e.Message);
                client.Close();
                return "";
            }

            try
            {
                NetworkStream stream = client.GetStream();

                // Buffers are sized from the socket's ReceiveBufferSize and start zeroed, so
                // unread space decodes to NUL characters.
                byte[] recvConnectBytes = new byte[client.ReceiveBufferSize];
                var task2 = await Task.WhenAny(stream.ReadAsync(recvConnectBytes, 0, client.ReceiveBufferSize), Task.Delay(1000));

                string retVal = Encoding.ASCII.GetString(recvConnectBytes).Trim();

                if (retVal.IndexOf("PJLINK 0") >= 0)
                {
                    var task3 = await Task.WhenAny(stream.WriteAsync(cmdBytes, 0, cmdBytes.Length), Task.Delay(1000));

                    byte[] recvBytes = new byte[client.ReceiveBufferSize];
                    var task4 = await Task.WhenAny(stream.ReadAsync(recvBytes, 0, client.ReceiveBufferSize), Task.Delay(1000));

                    client.Close();

                    // Strips the NUL padding, then the carriage return that ends a PJLink reply;
                    // for example, %1POWR=1 followed by CR and zero bytes becomes %1POWR=1.
                    return Encoding.ASCII.GetString(recvBytes).Trim(new char[] { (char)0x00 }).Trim(new char[] { (char)0x0D });
                }
            }
            catch (Exception e) // for NGC case: WSAEFAULT (10014): Bad address
            {
                Util.Log(ip + " " + e.Message);
            }

            // Reached after an exception or a greeting without PJLINK 0, and the caller gets an
            // empty string.
            client.Close();

            return "";
        }


    }
}
