/*
 * Sends one command to a device at an IPv4 address over TCP port 8000 and returns its reply as
 * text, using asynchronous socket calls made to behave synchronously. SendCommand drives the whole
 * exchange in order: connect, then send, then receive. Each stage starts with a Begin call whose
 * callback sets a ManualResetEvent, and SendCommand waits up to ten seconds on that event. The
 * events live in three 300-slot arrays indexed by the last octet of the address. A stage that does
 * not finish in time closes the socket and returns an error string instead of a reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace QuaneVex
{
    public class RS232TOLAN
    {
        /// <summary>
        /// The fixed TCP port for every connection SendCommand opens; it is public and static, so
        /// changing it affects all instances.
        /// </summary>
        public static int PORT_ZALLARO = 8000;

        /// <summary>
        /// Slots are indexed by the last octet of the target address (0 to 255), so 300 entries
        /// cover every IPv4 address; addresses ending in the same octet share a slot.
        /// </summary>
        private ManualResetEvent[] connectDone = new ManualResetEvent[300];
        private ManualResetEvent[] sendDone = new ManualResetEvent[300];
        private ManualResetEvent[] receiveDone = new ManualResetEvent[300];
        private String response = String.Empty;

        /// <summary>
        /// Status text, rewritten at each connection stage or set to an exception's text in
        /// ConnectCallback, for a caller to read.
        /// </summary>
        public string curMsg = "";

        public string IP = "";

        #region Command List
        /// <summary>
        /// Fixed request frames; of these, SendCommand sends only ZALLARO_MODELNAME.
        /// </summary>
        private static byte[] ZALLARO_POWERON = new byte[8] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x6f, 0x6e, 0x23 };
        private static byte[] ZALLARO_POWEROFF = new byte[9] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x6f, 0x66, 0x66, 0x23 };
        private static byte[] ZALLARO_MODELNAME = new byte[13] { 0x2a, 0x6d, 0x6f, 0x64, 0x65, 0x6c, 0x6e, 0x61, 0x6d, 0x65, 0x3d, 0x3f, 0x23 };
        private static byte[] ZALLARO_BLANKON = new byte[10] { 0x2a, 0x62, 0x6c, 0x61, 0x6e, 0x6b, 0x3d, 0x6f, 0x6e, 0x23 };
        private static byte[] ZALLARO_BLANKOFF = new byte[11] { 0x2a, 0x62, 0x6c, 0x61, 0x6e, 0x6b, 0x3d, 0x6f, 0x66, 0x66, 0x23 };
        private static byte[] ZALLARO_POWERSTATUS = new byte[7] { 0x2a, 0x70, 0x6f, 0x77, 0x3d, 0x3f, 0x23 };

        #endregion // Command List

        public RS232TOLAN()
        {
        }

        /// <summary>
        /// Runs when BeginConnect completes. If EndConnect throws, the event stays unset and curMsg
        /// holds the exception text, so SendCommand's ten-second wait fails with CONNECT ERROR.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                StateObject so = (StateObject)ar.AsyncState;
                Socket client = so.workSocket;
                int intdex = so.index;

                // Complete the connection.
                client.EndConnect(ar);

                // Signal that the connection has been made.
                connectDone[intdex].Set();
                curMsg = "Connect to server success...";
            }
            catch (Exception e)
            {
                curMsg = e.ToString();
            }
        }

        /// <summary>
        /// Starts an asynchronous send of the whole array and returns at once; completion is
        /// reported only through SendCallback setting sendDone for this index.
        /// </summary>
        private void DataSend(Socket client, Byte[] TransferData, int intdex)
        {
            try
            {
                StateObject so = new StateObject();
                so.workSocket = client;
                so.index = intdex;
                // Begin sending the data to the remote device.
                client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), so);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

        }

        /// <summary>
        /// Completes the send and releases SendCommand's wait; if EndSend throws, the event stays
        /// unset and the wait times out as SEND ERROR.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                StateObject so = (StateObject)ar.AsyncState;
                Socket client = so.workSocket;
                int intdex = so.index;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);

                // Signal that all bytes have been sent.
                sendDone[intdex].Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns the receive buffer before any data has arrived; its contents are meaningful only
        /// after receiveDone for this index is signalled.
        /// </summary>
        private byte[] DataReceive(Socket client, int index)
        {
            StateObject so = new StateObject();
            so.workSocket = client;
            so.index = index;

            // Zeroing gives Convert2ASCII its terminator, because bytes after the reply stay 0x00.
            for (int i = 0; i < StateObject.BufferSize; i++)
            {
                so.buffer[i] = 0x00;
            }
            try
            {
                // Begin receiving the data from the remote device.
                client.BeginReceive(so.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReceiveCallback), so);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return so.buffer;
        }

        /// <summary>
        /// A zero-byte read still sets the event and leaves the buffer all zeros, so SendCommand
        /// then returns an empty string.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject so = (StateObject)ar.AsyncState;
                Socket client = so.workSocket;
                int intdex = so.index;

                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                receiveDone[intdex].Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());

            }
        }

        /// <summary>
        /// Collects characters up to the first zero byte or BufferSize characters, whichever comes
        /// first; for example, the bytes for 'O', 'K' followed by 0x00 give "OK".
        /// </summary>
        public String Convert2ASCII(byte[] byteArray)
        {
            String strResult = "";
            Char[] CharArray = Encoding.ASCII.GetChars(byteArray);

            int i = 0;
            while (CharArray[i] != 0x00)
            {
                strResult = strResult + CharArray[i].ToString();
                i++;

                if (i > StateObject.BufferSize - 1)
                    break;
            }
            return strResult;
        }

        public string SendCommand(string StrIP, int Command)
        {
            IPAddress ipAddress = IPAddress.Parse(StrIP);

            string sub = "";
            string ttt = StrIP;
            while (ttt.IndexOf(".") > -1)
            {
                sub = sub + ttt.Substring(0, ttt.IndexOf(".") + 1);
                ttt = ttt.Substring(ttt.IndexOf(".") + 1);
            }
            int index = System.Convert.ToInt16(ttt);
            // Fresh unsignalled events replace any that an earlier call left in this slot.
            connectDone[index] = new ManualResetEvent(false);
            sendDone[index] = new ManualResetEvent(false);
            receiveDone[index] = new ManualResetEvent(false);

            IPEndPoint remoteEP = new IPEndPoint(ipAddress, PORT_ZALLARO);

            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            curMsg = "Connect to Projector ...";


            connectDone[index].Reset();

            StateObject so = new StateObject();
            so.workSocket = client;
            so.index = index;

            client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), so);

            // Ten-second limit on connecting; on timeout the socket is closed and no send is
            // attempted.
            if (connectDone[index].WaitOne(new TimeSpan(0, 0, 0, 10)) == false)
            {
                client.Close();
                return "CONNECT ERROR.";
            }

            curMsg = "Ask Projector into download mode...";

            sendDone[index].Reset();
            //Send the ModelName Command
            if (Command == (int)ENUM_CJOB4RS232_WORK_TYPE.ENUM_CJOB4RS232_TYPE_MODELNAME)
            {
                DataSend(client, ZALLARO_MODELNAME, index);
            }
            if (sendDone[index].WaitOne(new TimeSpan(0, 0, 0, 10)) == false)
            {
                //error process;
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

            receiveDone[index].Reset();
            // ReceiveCallback's completed read fills this buffer, and it is read only after the
            // wait below succeeds.
            byte[] ReceiveBuffer = DataReceive(client,index);
            if (receiveDone[index].WaitOne(new TimeSpan(0, 0, 0, 10)) == false) 
            {
                //error process;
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
            
            // close the socket
            try
            {
                client.Shutdown(SocketShutdown.Both);
                client.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return Convert2ASCII(ReceiveBuffer);
        }
    }
}
