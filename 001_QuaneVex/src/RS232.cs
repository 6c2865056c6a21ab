/*
 * Sends fixed byte commands to a networked device over TCP and returns its reply as text. The
 * synchronous SendCommand picks a byte array by command number and connects. It then runs
 * BeginConnect, BeginSend and BeginReceive in turn, blocking on a static ManualResetEvent that
 * each callback sets, and returns an error string if a stage times out. CommandSwitch runs that
 * call on a background thread, and progress or exception text is published through the static
 * curMsg. AyncSendCommand is a separate task-based path that writes one text line to port 8000 and
 * reads one reply.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace QuaneVex
{
    public class RS232

    {
        /// <summary>
        /// SendCommand builds its endpoint from PORT_ZALLARO, so changing this value redirects
        /// every command sent through CommandSwitch.
        /// </summary>
        public static int PORT_ZALLARO = 8000;
        public static int PORT_NEC = 7142;
        public static int PORT_EPSON = 3629;
        public static int PORT_OPTOMA = 23;
        public static int PORT_PJLINK = 4352;
        /// <summary>
        /// Captures the address and command so runMe can match the parameterless ThreadStart
        /// signature and still call SendCommand.
        /// </summary>
        private class threadRS232
        {
            private IPAddress IPAddress;
            private int Command;
            public threadRS232(IPAddress ipAddress, int Command)
            {
                this.IPAddress = ipAddress;
                this.Command = Command;
            }
            public void runMe()
            {
                SendCommand(this.IPAddress, this.Command);
            }
        }
        
        /// <summary>
        /// Holds only the thread from the latest CommandSwitch call; each call overwrites it.
        /// </summary>
        public static Thread RS232Thread;
        /// <summary>
        /// SendCommand writes these arrays to the socket unchanged, one per
        /// ENUM_CJOB4RS232_WORK_TYPE case.
        /// </summary>
        static byte[] ZALLARO_POWERON = { 0x2A, 0x70, 0x6F, 0x77, 0x3D, 0x6F, 0x6E, 0x23 };
        static byte[] ZALLARO_POWEROFF = { 0x2A, 0x70, 0x6F, 0x77, 0x3D, 0x6F, 0x66, 0x66, 0x23 };
        static byte[] ZALLARO_MODELNAME = { 0x2A, 0x6D, 0x6F, 0x64, 0x65, 0x6C, 0x6E, 0x61, 0x6D, 0x65, 0x3D, 0x3F, 0x23 };
        static byte[] ZALLARO_BLANKON = { 0x2A, 0x62, 0x6C, 0x61, 0x6E, 0x6B, 0x3D, 0x6F, 0x6E, 0x23 };
        static byte[] ZALLARO_BLANKOFF = { 0x2A, 0x62, 0x6C, 0x61, 0x6E, 0x6B, 0x3D, 0x6F, 0x66, 0x66, 0x23 };
        static byte[] ZALLARO_POWERSTATUS = { 0x2A, 0x70, 0x6F, 0x77, 0x3D, 0x3F, 0x23 };



        static byte[] NEC_POWERON = { 0x02, 0x00, 0x00, 0x00, 0x00, 0x02 };
        static byte[] NEC_POWEROFF = { 0x02, 0x01, 0x00, 0x00, 0x00, 0x03 };
        static byte[] NEC_BLANKON = { 0x03, 0xB1, 0x00, 0x00, 0x2, 0x07, 0x03, 0xC0, };
        static byte[] NEC_BLANKOFF = { 0x03, 0xB1, 0x00, 0x00, 0x2, 0x07, 0x00, 0xBD,  };

        static byte[] OPTOMA_POWERON = { 0x7E, 0x30, 0x30, 0x30, 0x30, 0x20, 0x31, 0xD };
        static byte[] OPTOMA_POWEROFF = { 0x7E, 0x30, 0x30, 0x30, 0x30, 0x20, 0x30, 0xD};
        static byte[] PJLINK_POWERON = { 0x25, 0x31, 0x50, 0x4F, 0x57, 0x52, 0x20, 0x31, 0xD };
        static byte[] PJLINK_POWEROFF = { 0x25, 0x31, 0x50, 0x4F, 0x57, 0x52, 0x20, 0x30, 0xD };

        /// <summary>
        /// These events are static and shared by every call, so SendCommand runs one call at a time
        /// or one call's signal could release another call's wait.
        /// </summary>
        private static ManualResetEvent connectDone = new ManualResetEvent(false);
        private static ManualResetEvent sendDone = new ManualResetEvent(false);
        private static ManualResetEvent receiveDone = new ManualResetEvent(false);

        /// <summary>
        /// Shared progress or error text, written by SendCommand and ConnectCallback from whichever
        /// thread runs them.
        /// </summary>
        public static string curMsg = "";
        public static string IP = "";

        // The response from the remote device.
        private static String response = String.Empty;


        /// <summary>
        /// Sets connectDone only after EndConnect succeeds; on failure the event stays unset, so
        /// SendCommand times out after 3 seconds and returns "CONNECT ERROR.".
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)(ar.AsyncState);
                Socket Client = state.workSocket;
                Client.EndConnect(ar);
                connectDone.Set();

                curMsg = "Connect to server success...";

            }
            catch (Exception e)
            {
                curMsg = e.ToString();
            }
        }

        private static void DataSend(Socket client, byte[] TransferData)
        {
            try
            {
               // The StateObject only carries the socket through to SendCallback.
               StateObject state=new StateObject();
               state.workSocket = client;

               // Begin sending the data to the remote device.
               client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), state);            
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        
        /// <summary>
        /// If EndSend throws, sendDone is never set and SendCommand reports "SEND ERROR." after its
        /// 3-second wait.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);

                // Signal that all bytes have been sent.
                sendDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Starts an asynchronous read of up to 256 bytes into the state buffer and returns that
        /// buffer at once. It is still being filled, so it may be read only after receiveDone is
        /// signalled.
        /// </summary>
        private static byte[] DataReceive(Socket client)
        {
                StateObject state = new StateObject();
                state.workSocket = client;
                // Zeroing the buffer makes every byte past the received data zero, which is where
                // Convert2ASCII stops.
                for (int i=0;i<256;i++)
                {
                    state.buffer[i] = 0;                    
                }
               
                // Begin receiving the data from the remote device.
                try
                {
                    client.BeginReceive(state.buffer, 0, 256, 0,
                        new AsyncCallback(ReceiveCallback), state);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
                return state.buffer;
        }

        /// <summary>
        /// The received bytes are already in the caller's buffer, so this method only has to
        /// complete the read and signal.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                receiveDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Copies characters until the first zero or until 256 have been taken. For example, a
        /// buffer holding five nonzero bytes followed by zeros yields a five-character string.
        /// </summary>
        public static string Convert2ASCII(byte[] byteArray)
        {
            string strReceive = "";
            char[] receiveChar = System.Text.Encoding.ASCII.GetChars(byteArray);
            int k = 0;
            while (receiveChar[k] != 0)
            {
                strReceive += receiveChar[k].ToString();
                k += 1;
                if (k > 255) break;
            }

            return strReceive;
        }

        /// <summary>
        /// Synchronized on a static method locks on the type, so concurrent CommandSwitch threads
        /// queue here one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string SendCommand(IPAddress ipAddress, int Command)
        {
            // Establish the remote endpoint for the socket.
            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, PORT_ZALLARO);
            // Create a TCP/IP socket.
            Socket Client = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.Tcp);
            curMsg = "Connect to Projector ...";
            // Connect to the remote ip address.
            connectDone.Reset();
            StateObject state = new StateObject();
            state.workSocket = Client;
            Client.BeginConnect(ipEndPoint,new AsyncCallback(ConnectCallback), state);
            
            if (!connectDone.WaitOne(new TimeSpan(0, 0, 0, 3)))  // wait for up to 3 seconds to connect.
            {                 
                 Client.Close();
                 return "CONNECT ERROR.";
            };

            curMsg = "Ask Projector into download mode...";

            sendDone.Reset();            
            // A command number with no case sends nothing, so sendDone is never set and the call
            // returns "SEND ERROR." after 3 seconds.
            switch (Command)
            {
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_MODELNAME:
                    DataSend(Client, ZALLARO_MODELNAME);
                    break;
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERON:
                    DataSend(Client, ZALLARO_POWERON);
                    break;
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWEROFF:
                    DataSend(Client, ZALLARO_POWEROFF);
                    break;
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_BLANKON:
                    DataSend(Client, ZALLARO_BLANKON);
                    break;
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_BLANKOFF:
                    DataSend(Client, ZALLARO_BLANKOFF);
                    break;
                case (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_POWERSTATUS:
                    DataSend(Client, ZALLARO_POWERSTATUS);
                    break;
            }
            // Each failure path shuts down and closes the socket before returning, so no
            // connection outlives the call.
            if (!sendDone.WaitOne(new TimeSpan(0, 0, 0, 3)))  // wait for up to 3 seconds to send.
            {
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Close();
                }
                catch (Exception e) { Console.WriteLine(e.ToString()); }
                return "SEND ERROR.";
            };
            
            receiveDone.Reset();        
            //Receive the response from the remote device.
            byte[] receiveBuffer=DataReceive(Client);

            // The receive stage allows 5 seconds, longer than the 3 seconds given to connect and
            // send.
            if (!receiveDone.WaitOne(new TimeSpan(0, 0, 0, 5)))  // wait for up to 5 seconds to receive.
            {
                try
                {
                    Client.Shutdown(SocketShutdown.Both);
                    Client.Close();
                }
                catch (Exception e) { Console.WriteLine(e.ToString()); }
                return "RECEIVE ERROR.";
            };
            
            try
            {
                Client.Shutdown(SocketShutdown.Both);
                Client.Close();
            }
            catch (Exception e) { Console.WriteLine(e.ToString()); }
            // The buffer is converted only after receiveDone fired and the socket closed, so its
            // contents no longer change.
            return Convert2ASCII(receiveBuffer);
        }
       
        public static string SendCommand(Socket ClientSock, IPEndPoint ipEnd, string Command)
        {
            curMsg = "Connect to Projector ...";
            return curMsg;           
        }

        /// <summary>
        /// Connect failures surface only as SocketException and produce an empty string; this path
        /// neither touches curMsg nor uses the shared events.
        /// </summary>
        public static async Task<string> AyncSendCommand(IPAddress ip,string Command)
        {
            TcpClient tcpClient = new TcpClient();
            try
            {
                await tcpClient.ConnectAsync(ip, 8000);
            }
            catch (SocketException)
            {
                tcpClient.Close();
                return ("");
            }

            UnicodeEncoding uniEncoding = new UnicodeEncoding();
            // Encoding to UTF-16 and decoding back gives the same characters as Command.
            char[] charOut = uniEncoding.GetChars(uniEncoding.GetBytes(Command));

            char[] charIn;
            using (NetworkStream networkStream = tcpClient.GetStream())
            {
                using (StreamWriter streamWriter = new StreamWriter(networkStream))
                {
                    using (StreamReader sr = new StreamReader(networkStream))
                    {
                        charIn = new char[256];
                        streamWriter.AutoFlush = true;
                        // WriteLineAsync appends a line terminator, and AutoFlush pushes the text
                        // onto the stream immediately.
                        await streamWriter.WriteLineAsync(charOut, 0, charOut.Length);
                        // A single ReadAsync may return fewer than 256 characters. The rest of
                        // charIn stays '\0', which ends the string in Convert2ASCII.
                        await sr.ReadAsync(charIn, 0, 256);
                    }
                }
            }
            tcpClient.Close();

            // Encoding.ASCII turns any non-ASCII reply character into '?' before conversion.
            return Convert2ASCII(Encoding.ASCII.GetBytes(charIn));
        }

        /// <summary>
        /// Returns at once and discards SendCommand's result string, so callers see outcomes only
        /// through curMsg.
        /// </summary>
        public static void CommandSwitch(IPAddress ipAddress, int Command)
        {
            threadRS232 thread1;
            thread1 = new threadRS232(ipAddress, Command);
            RS232Thread = new Thread(thread1.runMe);
            // As a background thread it does not keep the process alive if the application exits
            // mid-command.
            RS232Thread.IsBackground = true;
            RS232Thread.Start();
        }


    }
}
