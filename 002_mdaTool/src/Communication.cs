/*
 * Sends and receives data over TCP and UDP. Low-level helpers read and write on an already
 * connected TcpClient: messages until an OK or FAILED reply, whole files, and stream-to-stream
 * chunks. SendCommand and DirectSendCommand open a short-lived connection per call through the
 * private Send overloads, write one command, wait a bounded time for up to 256 units of reply and
 * then close. PJLinkSendCommand does the same after checking the greeting, and WakeOnLAN
 * broadcasts a magic packet. Most failures are logged and reported as false, an empty string or an
 * empty array instead of being thrown.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace mdaTool
{
    class Communication
    {
        /// <summary>
        /// Reads until the accumulated text equals exactly "OK" or "FAILED", or until ReadAsync
        /// returns 0 when the peer closes; any other text keeps the loop waiting for more data.
        /// Each chunk is decoded on its own as UTF-8 and appended. On an exception the text
        /// gathered so far is returned; if the stream is not readable the result is empty.
        /// </summary>
        public static async Task<String> ReceiveMsgAsync(TcpClient tmpTcpClient)
        {
            String receiveMsg = String.Empty;
            NetworkStream ns = tmpTcpClient.GetStream();
            try
            {
                Util.Log(String.Format("tmpTcpClient.Available is {0} ns.CanRead is {1} ns.DataAvailable is {2} , tmpTcpClient.ReceiveBufferSize is {3}",
                    tmpTcpClient.Available, ns.CanRead, ns.DataAvailable, tmpTcpClient.ReceiveBufferSize));

                if (ns.CanRead)
                {
                    int numberOfBytesRead;
                    byte[] receiveBytes;
                    do
                    {
                        // A new buffer of ReceiveBufferSize bytes is allocated on every pass, and
                        // only the numberOfBytesRead bytes are decoded.
                        receiveBytes = new byte[tmpTcpClient.ReceiveBufferSize];
                        numberOfBytesRead = await ns.ReadAsync(receiveBytes, 0, tmpTcpClient.ReceiveBufferSize);
                        receiveMsg += Encoding.UTF8.GetString(receiveBytes, 0, numberOfBytesRead);
                        Util.Log(String.Format("numberOfBytesRead is {0}", numberOfBytesRead));
                    } while (receiveMsg != "OK" && receiveMsg != "FAILED" && numberOfBytesRead > 0);

                    Util.Log("Exit ReceiveMsgA loop");
                }
            }
            catch (Exception e)
            {
                Util.Log("ReceiveMsgAsync Exception: " + e.Message);
            }
            return receiveMsg;

        }
        /// <summary>
        /// Copies everything the peer sends into fileStream in 10240-byte reads until the peer
        /// closes the connection and a read returns 0. Returns true only when that end is reached
        /// without an exception; fileStream is written but not flushed or closed here, so the
        /// caller owns it.
        /// </summary>
        public static async Task<bool> ReceiveFileAsync(TcpClient tmpTcpClient, FileStream fileStream)
        {
            var result = false;
            NetworkStream ns = tmpTcpClient.GetStream();

            try
            {
                Util.Log(String.Format("ReceiveFileAsync tmpTcpClient.Available is {0} ns.CanRead is {1} ns.DataAvailable is {2} , tmpTcpClient.ReceiveBufferSize is {3}",
                    tmpTcpClient.Available, ns.CanRead, ns.DataAvailable, tmpTcpClient.ReceiveBufferSize));

                if (ns.CanRead)
                {
                    int numberOfBytesRead;
                    var receiveBytes = new byte[10240];
                    do
                    {
                        numberOfBytesRead = await ns.ReadAsync(receiveBytes, 0, receiveBytes.Length);
                        Util.Log(String.Format("numberOfBytesRead is {0}", numberOfBytesRead));
                        fileStream.Write(receiveBytes, 0, numberOfBytesRead);
                    } while (numberOfBytesRead > 0);

                    result = true;
                    Util.Log("Exit ReceiveFileAsync loop");
                }
            }
            catch (Exception e)
            {
                Util.Log("ReceiveFileAsync exception : " + e.Message);
            }

            return result;
        }

        /// <summary>
        /// Encodes with the system default code page and writes the bytes with no length prefix or
        /// terminator, so the receiver must know where the message ends; returns true once the
        /// write has completed.
        /// </summary>
        public static async Task<bool> SendMsgAsync(string msg, TcpClient tmpTcpClient)
        {
            var isSuccess = false;

            try
            {
                var ns = tmpTcpClient.GetStream();
                Byte[] sendBytes = Encoding.Default.GetBytes(msg);
                if (ns.CanWrite)
                {
                    await ns.WriteAsync(sendBytes, 0, sendBytes.Length);
                    isSuccess = true;
                }
            }
            catch (Exception e)
            {
                Util.Log("SendMsgAsync : " + e.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Reads the file into one buffer sized to source.Length and sends the bytes that read
        /// returned, then rewinds the source so the caller can reuse it.
        /// </summary>
        public static async Task<bool> SendFileAsync(FileStream source, TcpClient tmpTcpClient)
        {
            var isSuccess = false;
            NetworkStream ns = tmpTcpClient.GetStream();

            try
            {
                if (ns.CanWrite && source.CanRead)
                {
                    var bytes = new Byte[source.Length];
                    var count = await source.ReadAsync(bytes, 0, bytes.Length);
                    // The rewind happens before the network write, so the source is back at
                    // position 0 even if Write throws.
                    source.Seek(0, SeekOrigin.Begin);
                    ns.Write(bytes, 0, count);
                    isSuccess = true;
                }
                Util.Log("SendFile OK!");
            }
            catch (Exception e)
            {
                Util.Log("SendFileAsync : " + e.Message);
            }

            return isSuccess;
        }

        /// <summary>
        /// Moves one chunk of at most count bytes from source to target. Returns the number of
        /// bytes read, 0 when source is at its end, or -1 when either stream cannot be used or an
        /// exception occurs. For example, count 4096 with 1000 bytes left reads, writes and returns
        /// 1000. Unlike the other members, this is an instance method.
        /// </summary>
        public async Task<int> SendFileDataAsync(Stream source, Stream target, int count)
        {
            int rCount = -1;

            try
            {
                if (target.CanWrite && source.CanRead)
                {
                    var buff = new Byte[count];

                    rCount = await source.ReadAsync(buff, 0, count);
                    await target.WriteAsync(buff, 0, rCount);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SendFileDataAsync has " + e.Message);
            }

            return rCount;
        }

        /// <summary>
        /// 送出指令到指定IP以及port,回傳字串
        /// </summary>
        /// <param name="ip">IP</param>
        /// <param name="Command">指令字串</param>
        /// <param name="port">port</param>
        public static async Task<String> SendCommand(String ip, String Command, Int32 port)
        {
            Util.Log("Send Command[" + Command + "]  to " + ip);
            UnicodeEncoding encoding = new UnicodeEncoding();

            // Round-tripping through UTF-16 turns Command into a char array for the char-based
            // Send, which writes it as one text line.
            return await Send(ip, encoding.GetChars(encoding.GetBytes(Command)), port);
        }

        /// <summary>
        /// 送出指令到指定IP以及port,輸出回來的是字串
        /// </summary>
        /// <param name="Command">指定指令的byte array</param>
        /// <param name="port">port</param>
        public static async Task<string> SendCommand(string ip, byte[] Command, int port)
        {
            var result = await Send(ip, Command, port);
            // An empty array means the connection failed; otherwise all 256 reply bytes,
            // zero-padded past what arrived, go to RS232.Convert2ASCII.
            return result.Length == 0 ? "" : RS232.Convert2ASCII(result);
        }

        /// <summary>
        /// 送出DP電控指令, 輸出回來的是byte array
        /// </summary>
        /// <param name="Command">指定指令的byte array</param>
        public static async Task<byte[]> SendCommand(string ip, byte[] Command)
        {
            // Uses the fixed port 4660 and returns the raw 256-byte reply buffer, or an empty
            // array when connecting fails.
            return await Send(ip, Command, 4660);
        }

        /// <summary>
        /// 送出直接指令到指定IP以及port,輸出回來的是String
        /// </summary>
        /// <param name="Command">指令字串</param>
        /// <param name="port">port</param>
        public static async Task<string> DirectSendCommand(string ip, string Command, Int32 port)
        {
            // Only an 18-character command is accepted. Characters 6 to 15 are read as five
            // two-digit hex values, and the remaining characters are ignored.
            if (Command.Length == 18)
            {
                byte[] buf = new byte[9] { 0x38, 0x30, 0x31, 0x73, 0x00, 0x30, 0x30, 0x30, 0x0d };
                char[] HeadBuff = Command.ToCharArray(6, 2);
                char[] BankBuff = Command.ToCharArray(8, 2);
                char[] ChannelBuff = Command.ToCharArray(10, 2);
                char[] ContentType1Buff = Command.ToCharArray(12, 2);
                char[] ContentType2Buff = Command.ToCharArray(14, 2);

                String head = new String(HeadBuff);
                String bank = new String(BankBuff);
                String channel = new String(ChannelBuff);
                String ct1 = new String(ContentType1Buff);
                String ct2 = new String(ContentType2Buff);

                // Each pair fills one byte of buf at positions 3 to 7; for example "1A" becomes
                // 26, and two hex digits can never exceed 255. A non-hex pair throws
                // FormatException, which is not caught here.
                byte byte_03 = Convert.ToByte(Convert.ToInt32(head, 16));
                buf[3] = byte_03;
                byte byte_04 = Convert.ToByte(Convert.ToInt32(bank, 16));
                buf[4] = byte_04;
                byte byte_05 = Convert.ToByte(Convert.ToInt32(channel, 16));
                buf[5] = byte_05;
                byte byte_06 = Convert.ToByte(Convert.ToInt32(ct1, 16));
                buf[6] = byte_06;
                byte byte_07 = Convert.ToByte(Convert.ToInt32(ct2, 16));
                buf[7] = byte_07;

                return await SendCommand(ip, buf, port);
            }
            return "Command Length is not matched";

        }

        /// <summary>
        /// Connects with a 1-second limit and returns an empty string on timeout or
        /// SocketException. The command goes out as a text line through a StreamWriter with
        /// AutoFlush, then the reply is awaited for up to 3 seconds. Whether or not it arrives, the
        /// connection is closed and the 256-char buffer, with unread slots still '\0', is
        /// converted.
        /// </summary>
        private static async Task<String> Send(String ip, Char[] cmdChars, Int32 port)
        {
            TcpClient client = new TcpClient();

            try
            {
                Task timeout = Task.Delay(1000);
                if (await Task.WhenAny(client.ConnectAsync(ip, port), timeout) == timeout)
                {
                    Util.Log("Send ip : " + ip + " timeout");
                    client.Close();
                    return "";
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                client.Close();
                return "";
            }

            try
            {
                NetworkStream stream = client.GetStream();
                StreamWriter writer = new StreamWriter(stream);
                StreamReader reader = new StreamReader(stream);
                writer.AutoFlush = true;

                await writer.WriteLineAsync(cmdChars, 0, cmdChars.Length);
                Char[] recvChars = new Char[256];
                await Task.WhenAny(reader.ReadAsync(recvChars, 0, 256), Task.Delay(3000));
                client.Close();
                // Encoding.ASCII turns any non-ASCII character into '?' before the conversion.
                return RS232.Convert2ASCII(Encoding.ASCII.GetBytes(recvChars));
            }
            catch (Exception e)
            {
                Util.Log("Send Exception : " + e.Message);
                client.Close();
                return "";
            }
        }

        /// <summary>
        /// Follows the same connect and timeout rules as the char-based overload, but the bytes are
        /// written raw with no line ending and the whole 256-byte buffer is returned as is. Any
        /// failure yields the zero-length array.
        /// </summary>
        private static async Task<byte[]> Send(String ip, byte[] cmdChars, Int32 port)
        {
            byte[] null_list = new byte[0];

            TcpClient client = new TcpClient();

            try
            {
                Task timeout = Task.Delay(1000);
                if (await Task.WhenAny(client.ConnectAsync(ip, port), timeout) == timeout)
                {
                    client.Close();
                    return null_list;
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                client.Close();
                return null_list;
            }

            try
            {
                NetworkStream stream = client.GetStream();

                await stream.WriteAsync(cmdChars, 0, cmdChars.Length);
                byte[] recvChars = new byte[256];
                await Task.WhenAny(stream.ReadAsync(recvChars, 0, 256), Task.Delay(3000));
                client.Close();
                return recvChars;
            }
            catch
            {
                client.Close();
                return null_list;
            }
        }

        public static async Task<String> PJLinkSendCommand(String ip, byte[] cmdBytes)
        {
            TcpClient client = new TcpClient();

            try
            {
                Task timeout = Task.Delay(1000);
                if (await Task.WhenAny(client.ConnectAsync(ip, 4352), timeout) == timeout)
                {
                    client.Close();
                    return "";
                }
            }
            catch (System.Net.Sockets.SocketException)
            {
                client.Close();
                return "";
            }

            try
            {
                NetworkStream stream = client.GetStream();
                byte[] recvConnectBytes = new byte[client.ReceiveBufferSize];
                await Task.WhenAny(stream.ReadAsync(recvConnectBytes, 0, client.ReceiveBufferSize), Task.Delay(1000));
                // Trim removes whitespace only, so the zero padding after the greeting stays;
                // IndexOf still finds the marker within it.
                String connectStr = (System.Text.Encoding.ASCII.GetString(recvConnectBytes)).Trim();

                //check connectStr contains "PJLINK 0"
                if (connectStr.IndexOf("PJLINK 0") >= 0 || connectStr.IndexOf("pjlink 0") >= 0)
                {
                    // In PJLink a greeting of PJLINK 0 means no authentication is required. Any
                    // other greeting, including an authentication challenge, skips the command and
                    // ends with an empty string.
                    await stream.WriteAsync(cmdBytes, 0, cmdBytes.Length);
                    byte[] recvBytes = new byte[client.ReceiveBufferSize];
                    await Task.WhenAny(stream.ReadAsync(recvBytes, 0, client.ReceiveBufferSize), Task.Delay(1000));
                    client.Close();

                    // Trailing zero padding is trimmed first and then the carriage return, so a
                    // reply "X\r" followed by zeros comes back as "X".
                    return (System.Text.Encoding.ASCII.GetString(recvBytes)).Trim('\0').Trim('\r');
                }
            }
            catch
            {
            }

            client.Close();
            return "";
        }

        /*wake-on-lam*/
        public static async Task<Int32> WakeOnLAN(string macAddress, string ipAddress)
        {
            /// WOL packet is sent over UDP to the subnet broadcast address (x.x.x.255) on port 40000.
            using UdpClient client = new UdpClient { EnableBroadcast = true };

            String[] macDigits = null;

            // The packet is 102 bytes: 6 bytes of 0xFF followed by 16 copies of the 6-byte MAC (6
            // + 16 × 6).
            Byte[] datagram = new byte[102];

            for (int i = 0; i <= 5; i++)
            {
                datagram[i] = 0xff;
            }

            // The MAC is split on '-' if it contains one, otherwise on ':'. Anything other than
            // six parts throws ArgumentException before the try, while a part that is not hex
            // throws inside it and ends as a 0 return.
            if (macAddress.Contains("-"))
            {
                macDigits = macAddress.Split('-');
            }
            else
            {
                macDigits = macAddress.Split(':');
            }
            if (macDigits.Length != 6)
            {
                throw new ArgumentException("Incorrect MAC address supplied!");
            }
            try
            {
                int start = 6;
                // fill rest of packet with MAC multiplied by 16

                for (int i = 0; i < 16; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // Copy i starts at byte 6 + 6i, so copy 0 fills bytes 6 to 11 and copy 15
                        // fills bytes 96 to 101.
                        datagram[start + i * 6 + j] = (Byte)Convert.ToInt32(macDigits[j], 16);
                    }
                }
                /*
                * Here we need to change 255 to be the broadcast addr of the Subnet.
                * I don't know of a better way to do this.
                */
                String strIP = "";
                // Keeps everything up to and including the last dot and replaces the final part,
                // so an address a.b.c.d becomes a.b.c.255 whatever the subnet mask.
                while (ipAddress.IndexOf(".") > -1)
                {
                    strIP += ipAddress.Substring(0, ipAddress.IndexOf(".") + 1);
                    ipAddress = ipAddress.Substring(ipAddress.IndexOf(".") + 1);
                }
                strIP += "255";

                // Returns the number of bytes sent, 102 on success; any exception yields 0.
                return await client.SendAsync(datagram, datagram.Length, strIP, 40000);
            }
            catch
            {
            }

            return 0;
        }
    }
}
