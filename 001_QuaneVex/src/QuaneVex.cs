/*
 * Pushes a firmware image file to a projector over TCP on port 8080, using framed requests and
 * replies: each frame starts with 4B AC, carries a two-byte big-endian length and a two-byte
 * command, and ends with C8. SendFile drives one projector in a fixed order: connect, enter
 * download mode, send flash parameters looked up in FlashDeviceParameters.txt, send the image size
 * and checksum, send the image in numbered chunks, then send the end command. Each exchange starts
 * an async send or receive and then blocks on that projector's ManualResetEvent slot, chosen by
 * Projector.Index, which the callbacks set. CheckReceiveData turns each reply into 0, 1 or -1.
 * Progress and errors reach a window found by its title through PostMessage, with Projector.Rows
 * as wParam.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace QuaneVex
{
	class QuaneVex
	{
        /// <summary>
        /// TCP port used for every projector connection in SendFile.
        /// </summary>
        const int Port = 8080;
        /// <summary>
        /// Chunk size budget for the image transfer. SendFile reads MaxTransferSize - 12 = 61428
        /// image bytes per chunk and adds 10 bytes of framing, so a full chunk frame is 61438
        /// bytes.
        /// </summary>
        const int MaxTransferSize = 61440;
        /// <summary>
        /// Fixed 8-byte request frames: header 4B AC, length 00 04, a two-byte command at bytes
        /// 4-5, two further bytes, and the C8 trailer at index 7. Index 7 is length 4 + 3, the
        /// position CheckReceiveData checks for the trailer.
        /// </summary>
        static byte[] InitialTransfer = {0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0A, 0x01, 0xC8};
        static byte[] GetFlashData = { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0xE0, 0x01, 0xC8 };
        static byte[] GetFWVersion = { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0B, 0x01, 0xC8 };
        static byte[] ProbeTest = { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0C, 0x01, 0xC8 };
        static byte[] TransferEnd = { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0D, 0x01, 0xC8 };

        public FormMain Form1;

        /// <summary>
        /// One status string shared by every projector slot, so the last writer wins. It is
        /// overwritten at each step of SendFile and by ConnectCallback.
        /// </summary>
        public static string curMsg = "";
        /// <summary>
        /// One event per projector slot, indexed by Projector.Index, so indexes must lie in 0..299.
        /// SendFile creates the three events for its index before any exchange. Every step resets
        /// its event before starting the async call and then waits on it.
        /// </summary>
        static ManualResetEvent[] connectDone =
            new ManualResetEvent[300] ; 
        static ManualResetEvent[] sendDone =
            new ManualResetEvent[300] ; 
        static ManualResetEvent[] receiveDone =
            new ManualResetEvent[300] ; 


        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Returns IntPtr.Zero when no window has the given title. Several posts in SendFile are
        /// skipped in that case.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        /// <summary>
        /// Queues the message and returns without waiting. For this reason the text sent with
        /// message 10008 is a separately allocated unmanaged copy rather than a pointer into a
        /// managed string.
        /// </summary>
        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Starts an async send of the whole array and returns at once. SendCallback sets
        /// sendDone[index] when the send completes, so the caller must Reset that event before this
        /// call and wait on it afterwards.
        /// </summary>
        private static void DataSend(Socket client, byte[] TransferData, int index)
        {
            StateObject SendState = new StateObject();
            SendState.workSocket = client;
            SendState.index = index;
            client.BeginSend(TransferData, 0, TransferData.Length, 0, new AsyncCallback(SendCallback), SendState );
        }

        /// <summary>
        /// Completes a send started by DataSend. An exception here is only written to the console
        /// and the event is left unset, so the waiting caller runs into its 300-second timeout.
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                StateObject MyState = (StateObject)ar.AsyncState;
                Socket client = MyState.workSocket;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                int Index = MyState.index;
                sendDone[Index].Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Starts an async receive of up to 256 bytes into a new StateObject buffer and returns
        /// that buffer at once, before any data has arrived. Callers must wait on
        /// receiveDone[index] before reading it. A failure to start is only logged, and the wait
        /// then times out.
        /// </summary>
        private static byte[] DataReceive(Socket client, int index)
        {
            StateObject ReceiveState = new StateObject();
            ReceiveState.workSocket = client;
            ReceiveState.index = index;
            try
            {
                client.BeginReceive(ReceiveState.buffer, 0, 256, 0, new AsyncCallback(ReceiveCallback), ReceiveState);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return ReceiveState.buffer;
        }

        /// <summary>
        /// Completes a receive and sets receiveDone for the slot. The byte count is not passed on,
        /// so CheckReceiveData finds the frame end from the length field instead.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                StateObject MyState = (StateObject)ar.AsyncState;
                Socket client = MyState.workSocket;

                int received = client.EndReceive(ar);
                int Index = MyState.index;
                receiveDone[Index].Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns 0 for an OK reply and 1 for an NG reply. A bad header or trailer returns -1, and
        /// an unknown command returns 0. Command 0x00E0 always returns 1, and GetFlashInfo takes
        /// that 1 as the sign that flash data arrived.
        /// </summary>
        public static int CheckReceiveData(byte[] ClientSock)
        {
            int err = 0;
            // Position of the trailer: the length counts the bytes after the length field, so it
            // ends at length + 3. Example: 4B AC 00 04 00 0D 00 C8 gives 4 + 3 = 7, and byte 7 is
            // C8.
            int size= ClientSock[2] * 256 + ClientSock[3] + 3;
            if (ClientSock[0] != 0x4b || ClientSock[1] != 0xAC || ClientSock[size] != 0xC8 )
            {
                //Command formt error.
                return -1;
            }

            // The command is bytes 4-5 read big-endian, so 00 0A becomes 10 and 00 F1 becomes 241.
            int cmd = ClientSock[4] * 256 + ClientSock[5];
            switch (cmd)
            {
                case 10:        //0x000A , Start transfer command
                    //Response OK:4B AC 00 0A 00 00 C8 ( I'm ready) 
                    //Error : 4B AC 00 0A 00 31 PP C8 (I'm busy) , PP: 01 Parameter error.
                    if (ClientSock[6] != 0 || ClientSock[7] != 0)
                    {
                        err = 1;
                    }
                    break;
                case 224:       //0x00E0 Get flash data
                    //OK : 4B AC 00 10 00 E0 0000 SSSS HSSSS MM DD D2 D1 D0 31 PP C8
                    //NG : 4B AC 00 04 00 E0 Result C8
                    err = 1;
                    break;
                case 225:       //0x00E1 flash data transfer
                    //OK : 4B AC 00 06 00 E1 0000 C8
                    //NG : 4B AC 00 06 00 E1 0001 C8
                    if (ClientSock[6] != 0 || ClientSock[7] != 0)
                    {
                        err = 1;
                    }
                    break;
                case 226:       //0x00E2 flash data transfer
                    //OK : 4B AC 00 06 00 E1 0000 C8
                    //NG : 4B AC 00 06 00 E1 0001 C8
                    if (ClientSock[6] != 0 || ClientSock[7] != 0)
                    {
                        err = 1;
                    }
                    break;
                case 13:        //0x000D , Transfer complete
                    //Response : 4B AC 00 04 00 0D Result C8 
                    if (ClientSock[6] != 0 )
                    {
                        err = 1;
                    }
                    break;
                // Chunk replies carry the two-byte page number at bytes 6-7, so their result code
                // sits at bytes 8-9.
                case 241:        //0x00F1 Send flash content
                    //Response OK: 4B AC 00 07 00 F1 page 0000 C8 
                    //Response NG: 4B AC 00 07 00 F1 page 0001 C8 
                    if (ClientSock[8] != 0 || ClientSock[9] != 0)
                    {
                        err = 1;
                    }
                    break;
                case 242:        //0x00F2 IMG Verify
                    //Response OK: 4B AC 00 08 00 F2 page 0000 C8 
                    //Response NG: 4B AC 00 08 00 F2 page 0001 C8 
                    if (ClientSock[6] != 0 || ClientSock[7] != 0)
                    {
                        err = 1;
                    }
                    break;
            }
            return err;
        }
        
        //Get flash data
        private static byte[] GetFlashInfo(Socket ClientSock , ProjectorObject Projector)
        {
            curMsg = "Ask Projector for flash information...";
            byte[] ReturnData = null;
            sendDone[Projector.Index].Reset();
            DataSend(ClientSock, GetFlashData, Projector.Index);
            if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return ReturnData;
            }

            // Receive the response from the remote device.
            receiveDone[Projector.Index].Reset();
            byte[] ClientSock2 = DataReceive(ClientSock, Projector.Index);
            if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return ReturnData;
            }

            if (1 == CheckReceiveData(ClientSock2))
            {
                ReturnData = new byte[4];
                ReturnData[0] = ClientSock2[6];
                ReturnData[1] = ClientSock2[7];
                ReturnData[2] = ClientSock2[8];
                ReturnData[3] = ClientSock2[9];
            }
            return ReturnData;
        }

        //Set flash data
        public static int SetFlashInfo(int BootloaderSize, Socket ClientSock , IntPtr lptr , ProjectorObject Projector)
        {
            byte[] FlashInfo = GetFlashInfo(ClientSock , Projector);
            if (FlashInfo == null)
            {
                return -1;
            }

            byte[] ReturnData=new byte[16] ;
            Array.Clear(ReturnData, 0, 16);
            ReturnData[0] = 0x4b;
            ReturnData[1] = 0xAC;
            ReturnData[2] = 0x00;
            // Length 0x0C = 12 puts the trailer at index 12 + 3 = 15, the last byte of the 16-byte
            // frame.
            ReturnData[3] = 0x0C;
            ReturnData[4] = 0x00;
            ReturnData[5] = 0xE1;

            // The bootloader size goes into bytes 6-7 big-endian. Example: 320 becomes 01 40. A
            // value of 65536 or more makes Convert.ToByte throw, and the exception reaches
            // SendFile's catch.
            int tempsize = BootloaderSize / 256;
            ReturnData[6] = Convert.ToByte(tempsize);
            tempsize = BootloaderSize % 256;
            ReturnData[7] = Convert.ToByte(tempsize);

            // Mode is "0x" followed by FlashInfo[0] and FlashInfo[1] as two hex digits each,
            // padded with a leading zero. Example: 01 and 2A give "0x012A". It must match the text
            // in the parameter file exactly.
            String Mode = "";
            if (FlashInfo[0] < 0x10)
            {
                Mode = "0x0" + string.Format("{0:X}", FlashInfo[0]);
                if (FlashInfo[1] < 0x10)
                {
                    Mode = Mode + "0" + string.Format("{0:X}", FlashInfo[1]);
                }
                else
                {
                    Mode = Mode + string.Format("{0:X}", FlashInfo[1]);
                }
            }
            else
            {
                Mode = "0x" + string.Format("{0:X}", FlashInfo[0]);
                if (FlashInfo[1] < 0x10)
                {
                    Mode = Mode + "0" + string.Format("{0:X}", FlashInfo[1]);
                }
                else
                {
                    Mode = Mode + string.Format("{0:X}", FlashInfo[1]);
                }
            }

            // Device_ID is built the same way from FlashInfo[2] and FlashInfo[3]. Example: 00 and
            // 20 give "0x0020".
            string Device_ID = "";
            if (FlashInfo[2] < 0x10)
            {
                Device_ID = "0x0" + string.Format("{0:X}", FlashInfo[2]);
                if (FlashInfo[3] < 0x10)
                {
                    Device_ID = Device_ID + "0" + string.Format("{0:X}", FlashInfo[3]);
                }
                else
                {
                    Device_ID = Device_ID + string.Format("{0:X}", FlashInfo[3]);
                }
            }
            else
            {
                Device_ID = "0x" + string.Format("{0:X}", FlashInfo[2]);
                if (FlashInfo[3] < 0x10)
                {
                    Device_ID = Device_ID + "0" + string.Format("{0:X}", FlashInfo[3]);
                }
                else
                {
                    Device_ID = Device_ID + string.Format("{0:X}", FlashInfo[3]);
                }

            }

            if (lptr != IntPtr.Zero)
            {
                IntPtr wparam = new IntPtr(Projector.Rows);
                // The window frees this copy of the text once it has read it.
                IntPtr lparam = Marshal.StringToHGlobalUni("MfgID: " + Device_ID + " / DevID: " + Mode);
                int Temp1 = 10008;
                PostMessage(lptr, Temp1, wparam, lparam);
            }

            int tempflashsize = 0;
            string sLine;
            // The parameter file is resolved against the current directory, not the executable's
            // folder. Its absence throws FileNotFoundException out to SendFile's catch.
            StreamReader streamReader = new StreamReader(Environment.CurrentDirectory + "\\FlashDeviceParameters.txt");
            while ((sLine = streamReader.ReadLine()) != null)
            {
                // Each qualifying line is a comma-separated record. Field 2 must equal Device_ID
                // and field 5 must equal Mode, both trimmed. Field 7 is then read as a decimal
                // flash size. Field 7 is only read when another comma follows it, so the line
                // needs at least eight fields. The first matching line wins.
                if ((sLine.Length > 0) && (sLine.IndexOf(",") > -1))
                {
                    sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                    if (sLine.IndexOf(",") > -1)
                    {
                        if (sLine.Substring(0, sLine.IndexOf(",")).Trim() == Device_ID )
                        {
                            sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                            if (sLine.IndexOf(",") > -1)
                            {
                                sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                if (sLine.IndexOf(",") > -1)
                                {
                                    sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                    if (sLine.IndexOf(",") > -1)
                                    {
                                        if (sLine.Substring(0, sLine.IndexOf(",")).Trim() == Mode )
                                        {
                                            sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                            if (sLine.IndexOf(",") > -1)
                                            {
                                                sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                                if (sLine.IndexOf(",") > -1)
                                                {
                                                    // A field 7 that is not a decimal integer makes
                                                    // Convert.ToInt32 throw, which aborts the whole
                                                    // update through SendFile's catch.
                                                    tempflashsize = Convert.ToInt32(sLine.Substring(0, sLine.IndexOf(",")).Trim());
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            streamReader.Close();

            // A size of 0 means no line matched, and also covers a matching line whose size field
            // is 0.
            if (tempflashsize == 0)
            {
                if (lptr != IntPtr.Zero)
                {
                    IntPtr wparam = new IntPtr(Projector.Rows);
                    IntPtr lparam = Marshal.StringToHGlobalUni("Read projector flash size error !!");
                    int Temp1 = 10008 ;
                    PostMessage(lptr, Temp1, wparam, lparam);
                }
                return -2;
            }

            if (lptr != IntPtr.Zero)
            {
                IntPtr wparam = new IntPtr(Projector.Rows);
                IntPtr lparam = Marshal.StringToHGlobalUni("Projector Flash Size : " + tempflashsize + " Mb.");
                int Temp1 = 10008;
                PostMessage(lptr, Temp1, wparam, lparam);
            }

            // The flash size goes into bytes 8-9 big-endian, so it must stay below 65536.
            tempsize = tempflashsize / 256;
            ReturnData[8] = Convert.ToByte(tempsize);
            tempsize = tempflashsize % 256;
            ReturnData[9] = Convert.ToByte(tempsize);

            // The raw flash-info bytes are echoed back in the same order they arrived.
            ReturnData[10] = FlashInfo[0];
            ReturnData[11] = FlashInfo[1];
            ReturnData[12] = FlashInfo[2];
            ReturnData[13] = FlashInfo[3];

            // Checksum over the eight payload bytes 6-13, sum modulo 256.
            ReturnData[14] = GetCheckSUM(ReturnData, 6, 8) ;
            ReturnData[15] = 0xC8;

            curMsg = "Transfer flash data to Projector...";
            sendDone[Projector.Index].Reset();
            DataSend(ClientSock, ReturnData, Projector.Index);
            if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -3;
            }

            // Receive the response from the remote device.
            receiveDone[Projector.Index].Reset();
            byte[] ClientSock2 = DataReceive(ClientSock, Projector.Index);
            if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -4;
            }

            return CheckReceiveData(ClientSock2);
        }

        /// <summary>
        /// Sends a 15-byte 0x00E2 frame holding the image length in bytes 6-9 and a 32-bit byte sum
        /// in bytes 10-13, then returns CheckReceiveData of the reply. The sum starts after the
        /// first BootloaderSize KiB of the file. Failure codes: -1 when the length needs more than
        /// 8 hex digits, -2 for an empty sum string, -3 on a send timeout, -4 on a receive timeout.
        /// A missing file throws to the caller.
        /// </summary>
        public static int SetIMGInfo(int BootloaderSize, String IMGPath, Socket ClientSock, IntPtr lptr , ProjectorObject Projector)
        {
            byte[] ReturnData = new byte[15];
            Array.Clear(ReturnData, 0, 15);
            ReturnData[0] = 0x4b;
            ReturnData[1] = 0xAC;
            ReturnData[2] = 0x00;
            // Length 0x0B = 11 puts the trailer at index 14.
            ReturnData[3] = 0x0B;
            ReturnData[4] = 0x00;
            ReturnData[5] = 0xE2;

            var fileStream = File.OpenRead(IMGPath);
            long sdata1 = fileStream.Length;
            // The length is written as hex and then split into byte pairs from the right, giving a
            // big-endian 32-bit value. Example: 0x12345 becomes "12345", which yields 00 01 23 45.
            // A length of 4 GiB or more needs 9 hex digits and is rejected.
            String data2 = sdata1.ToString("X");
            if (data2.Length <= 0 || data2.Length >= 9)
            {
                fileStream.Close();
                return -1;
            }

            int checklen = data2.Length;
            switch (checklen)
            {
                // Odd digit counts leave a one-digit leading group. Convert.ToByte with base 16
                // accepts it, so "1" becomes 0x01.
                case 1:
                case 2:
                    ReturnData[6] = 0x00;
                    ReturnData[7] = 0x00;
                    ReturnData[8] = 0x00;
                    ReturnData[9] = Convert.ToByte(data2.Substring(0, data2.Length), 16);
                    break;
                case 3:
                case 4:
                    ReturnData[6] = 0x00;
                    ReturnData[7] = 0x00;
                    ReturnData[8] = Convert.ToByte(data2.Substring(0, data2.Length - 2), 16);
                    ReturnData[9] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                case 5:
                case 6:
                    ReturnData[6] = 0x00;
                    ReturnData[7] = Convert.ToByte(data2.Substring(0, data2.Length - 4), 16);
                    ReturnData[8] = Convert.ToByte(data2.Substring(data2.Length - 4, 2), 16);
                    ReturnData[9] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                case 7:
                case 8:
                    ReturnData[6] = Convert.ToByte(data2.Substring(0, data2.Length - 6), 16);
                    ReturnData[7] = Convert.ToByte(data2.Substring(data2.Length - 6, 2), 16);
                    ReturnData[8] = Convert.ToByte(data2.Substring(data2.Length - 4, 2), 16);
                    ReturnData[9] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                default:
                    ReturnData[6] = 0x00;
                    ReturnData[7] = 0x00;
                    ReturnData[8] = 0x00;
                    ReturnData[9] = 0x00;
                    break;
            }

            var binaryReader = new BinaryReader(fileStream);
            // Reads the whole image into memory. Convert.ToInt32 throws when the length is over
            // int.MaxValue, although the check above allows up to 4 GiB.
            int numBytes = Convert.ToInt32(fileStream.Length);
            byte[] fArray = binaryReader.ReadBytes(numBytes);

            long sdata2 = 0;
            // Skips the bootloader region. Example: BootloaderSize 64 starts the sum at byte
            // 65536. When the file is shorter than that, the sum stays 0 and encodes as 00 00 00
            // 00.
            for (long i = (long)BootloaderSize * 1024 ; i < fArray.Length; i++)
                sdata2 += fArray[i];

            data2 = "";

            data2 = sdata2.ToString("X");
            if (data2.Length <= 0)
            {
                binaryReader.Close();
                fileStream.Close();
                return -2;
            }

            checklen = data2.Length;
            // Same right-to-left split as the length. The default case handles sums wider than 8
            // hex digits by keeping only the low 8 digits, so the low 32 bits.
            switch (checklen)
            {
                case 1:
                case 2:
                    ReturnData[10] = 0x00;
                    ReturnData[11] = 0x00;
                    ReturnData[12] = 0x00;
                    ReturnData[13] = Convert.ToByte(data2.Substring(0, data2.Length), 16);
                    break;
                case 3:
                case 4:
                    ReturnData[10] = 0x00;
                    ReturnData[11] = 0x00;
                    ReturnData[12] = Convert.ToByte(data2.Substring(0, data2.Length - 2), 16);
                    ReturnData[13] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                case 5:
                case 6:
                    ReturnData[10] = 0x00;
                    ReturnData[11] = Convert.ToByte(data2.Substring(0, data2.Length - 4), 16);
                    ReturnData[12] = Convert.ToByte(data2.Substring(data2.Length - 4, 2), 16);
                    ReturnData[13] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                case 7:
                case 8:
                    ReturnData[10] = Convert.ToByte(data2.Substring(0, data2.Length - 6), 16);
                    ReturnData[11] = Convert.ToByte(data2.Substring(data2.Length - 6, 2), 16);
                    ReturnData[12] = Convert.ToByte(data2.Substring(data2.Length - 4, 2), 16);
                    ReturnData[13] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
                default:
                    ReturnData[10] = Convert.ToByte(data2.Substring(data2.Length - 8, 2), 16);
                    ReturnData[11] = Convert.ToByte(data2.Substring(data2.Length - 6, 2), 16);
                    ReturnData[12] = Convert.ToByte(data2.Substring(data2.Length - 4, 2), 16);
                    ReturnData[13] = Convert.ToByte(data2.Substring(data2.Length - 2, 2), 16);
                    break;
            }


            if (lptr != IntPtr.Zero)
            {
                IntPtr wparam = new IntPtr(Projector.Rows);
                // The posted size and checksum are in decimal, while the frame holds them in
                // binary.
                IntPtr lparam = Marshal.StringToHGlobalUni("IMGSize : " + sdata1.ToString() + " / Checksum : " + sdata2.ToString() + ".");
                int Temp1 = 10008 ;
                PostMessage(lptr, Temp1, wparam, lparam);
            }

            if (lptr != IntPtr.Zero)
            {
                IntPtr wparam = new IntPtr(Projector.Rows);
                IntPtr lparam = Marshal.StringToHGlobalUni("Earse Flash memory.......");
                int Temp1 = 10008 ;
                PostMessage(lptr, Temp1, wparam, lparam);
            }

            // Both streams are closed before the network exchange, so the file is not held open
            // during the 300-second waits.
            binaryReader.Close();
            fileStream.Close();



            ReturnData[14] = 0xC8;
            curMsg = "Transfer flash data to Projector...";
            sendDone[Projector.Index].Reset();
            DataSend(ClientSock, ReturnData, Projector.Index);
            if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -3;
            }

            // Receive the response from the remote device.
            receiveDone[Projector.Index].Reset();
            byte[] ClientSock2 = DataReceive(ClientSock, Projector.Index);
            if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -4;
            }

            return CheckReceiveData(ClientSock2);

        }


        //mode check response
        public static int FWUpgradeMode(Socket ClientSock , ProjectorObject Projector)
        {
            curMsg = "Ask Projector into download mode...";
            sendDone[Projector.Index].Reset();
            DataSend(ClientSock, InitialTransfer, Projector.Index);
            if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -1;
            }

            // Receive the response from the remote device.
            receiveDone[Projector.Index].Reset();
            byte[] ClientSock2 = DataReceive(ClientSock, Projector.Index);
            if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -2;
            }

            return CheckReceiveData(ClientSock2);
        }

        /// <summary>
        /// Sends TransferEnd (command 0x000D) after the last chunk. Codes follow FWUpgradeMode: -1
        /// for a send timeout or a malformed reply, -2 for a receive timeout, 1 when reply byte 6
        /// is non-zero.
        /// </summary>
        public static int TransferComplete(Socket ClientSock , ProjectorObject Projector)
        {
            sendDone[Projector.Index].Reset();
            DataSend(ClientSock, TransferEnd, Projector.Index);
            if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -1 ;
            }


            // Receive the response from the remote device.
            receiveDone[Projector.Index].Reset();
            byte[] ClientSock2 = DataReceive(ClientSock, Projector.Index);
            if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
            {
                return -2;
            }

            return CheckReceiveData(ClientSock2);
                
        }

        /// <summary>
        /// Adds Length bytes starting at Start, keeping only the low 8 bits after each addition,
        /// which gives the sum modulo 256. Example: 0x80 + 0x90 = 0x110, which masks to 0x10. A
        /// Length of 0 returns 0.
        /// </summary>
        public static Byte GetCheckSUM(Byte[] ArrayData, int Start, int Length)
        {
            int ssum = 0;
            for (int i = 0; i < Length; i++)
            {
                ssum = ssum + ArrayData[Start + i];
                ssum = ssum & 0xFF;
            }
            return Convert.ToByte(ssum);
        }

		/// <summary>
		/// Runs the whole update for one projector on the calling thread and blocks on each step.
		/// Every exit posts a window message and closes the socket.
		/// </summary>
		public static void SendFile(String fileName, ProjectorObject Projector, int BootloaderSize)
		{
            // Every message below is posted to this handle, with Projector.Rows as wParam. lParam
            // is usually Projector.Index, but it is the chunk count for 10005 and a percentage for
            // 10006.
            IntPtr lptr = FindWindow(null, "ZallaRo Easy Firmware Updater");
            // These three events are replaced on each call, so SendFile must run before any
            // exchange helper uses this index.
            connectDone[Projector.Index] = new ManualResetEvent (false);
            sendDone[Projector.Index] = new ManualResetEvent(false);
            receiveDone[Projector.Index] = new ManualResetEvent(false);
            Socket ClientSock = null;

			try
			{
                IntPtr wparam = new IntPtr(Projector.Rows);
                IntPtr lparam = new IntPtr(Projector.Index);
                int Temp1 = 10001 ;
                PostMessage(lptr, Temp1, wparam, lparam);

                // Projector.ipAddress must be an IPv4 address, because the socket is created for
                // AddressFamily.InterNetwork.
                IPEndPoint remoteEP = new IPEndPoint(Projector.ipAddress, Port); 

                ClientSock = new Socket(AddressFamily.InterNetwork,SocketType.Stream, ProtocolType.Tcp ); 
 
                StateObject ConnectState = new StateObject();
                ConnectState.workSocket = ClientSock;
                ConnectState.index = Projector.Index;

                curMsg = "Connect to server ...";

                connectDone[Projector.Index].Reset();
				// BeginConnect returns at once, and ConnectCallback sets connectDone only after
				// EndConnect succeeds.
				ClientSock.BeginConnect( remoteEP, 
					new AsyncCallback(ConnectCallback), ConnectState); 
				// The connect wait is 10 seconds. A failed connect also ends here, because
				// ConnectCallback only signals on success.
				if(!connectDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 10)))
				{
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10014 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                    ClientSock.Close();
                    return;
				}



                // Splits the path into its directory part, ending with '/', and its last segment.
                // Example: "C:\fw\a.img" becomes "C:/fw/" and "a.img". Later calls join the two
                // again, so the file is opened with forward slashes.
                string PathName = "";
                fileName = fileName.Replace("\\", "/");
                while (fileName.IndexOf("/") > -1)
                {
                    PathName = PathName + fileName.Substring(0, fileName.IndexOf("/")+1);
                    fileName = fileName.Substring(fileName.IndexOf("/") + 1);
                }

                // The protocol order matters: download mode first, then flash info, then image
                // info, then the chunks, then the end command. Each step returns early after
                // shutting down and closing the socket.
                int iret = FWUpgradeMode(ClientSock, Projector);
                if (iret != 0)
                {
                    curMsg = "Projector can't switch into download mode.";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10009 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);

					try
					{
						ClientSock.Shutdown( SocketShutdown.Both ); 
						ClientSock.Close(); 
						ClientSock = null; 
					}
					catch (Exception e3)
					{ 
						Console.WriteLine( e3.ToString() ); 
					} 
					return ;

                }

                if (lptr != IntPtr.Zero)
                {
                    curMsg = "Projector reboot & into download mode...";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10002 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                }

                // SetFlashInfo's result picks the message: -1 (flash info unread) posts 10011, -2
                // (no size in the parameter file) posts 10012, and anything else non-zero posts
                // 10010.
                iret = SetFlashInfo(BootloaderSize, ClientSock, lptr, Projector);
                if (iret != 0)
                {
                    curMsg = "Setting flash data error!!";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 0 ;

                    // Other non-zero values, such as 1 for an NG reply, post the flash setting error.
                    switch (iret)
                    {
                        case -1:
                            Temp2 = 10011;
                            PostMessage(lptr, Temp2, wparam1, lparam1);
                            break;
                        case -2:
                            Temp2 = 10012;
                            PostMessage(lptr, Temp2, wparam1, lparam1);
                            break;
                        case -4:
                        case -3:
                        default:
                            Temp2 = 10010;
                            PostMessage(lptr, Temp2, wparam1, lparam1);
                            break;
                    }
                    try
                    {
                        ClientSock.Shutdown(SocketShutdown.Both);
                        ClientSock.Close();
                        ClientSock = null;
                    }
                    catch (Exception e3)
                    {
                        Console.WriteLine(e3.ToString());
                    }
                    return;
                }

                if (lptr != IntPtr.Zero)
                {
                    curMsg = "Transfer Flash information to ATOP...";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10003 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                }

                // The image is opened again by path here and for every chunk, so the file must
                // stay in place and unchanged during the whole transfer.
                iret = SetIMGInfo(BootloaderSize, PathName + fileName, ClientSock, lptr, Projector);
                if (iret != 0)
                {
                    curMsg = "Setting IMG data error!!";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10013 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);

                    try
                    {
                        ClientSock.Shutdown(SocketShutdown.Both);
                        ClientSock.Close();
                        ClientSock = null;
                    }
                    catch (Exception e3)
                    {
                        Console.WriteLine(e3.ToString());
                    }
                    return;
                }

                if (lptr != IntPtr.Zero)
                {
                    curMsg = "Transfer IMG information to PRJ...";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10004 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                }

                int Times = 0;
                byte[] ClientSock2;
                int FileCount = 0, send = 0;

                // Number of chunks, rounded up. Example: a 100000-byte file at 61428 bytes per
                // chunk gives 2. An empty file gives 0, so the loop is skipped and
                // TransferComplete is sent right away.
                FileCount = GetFilePackageCount(PathName + fileName, MaxTransferSize-12);
                IntPtr wparam2 = new IntPtr(Projector.Rows);
                IntPtr lparam2 = new IntPtr(FileCount);
                int Temp3 = 10005 ;
                PostMessage(lptr, Temp3, wparam2, lparam2);
                Times = 0;

                while (Times < FileCount)
                {
                    curMsg = "File sending("+Convert.ToString(Times+1) + " / "+Convert.ToString(FileCount) + ")...";

                    send = 0;
                    iret = 0;
                    byte[] TxData1 = FileRead(PathName + fileName, Times, MaxTransferSize-12);
                    // Chunk frame layout: 4B AC, a two-byte length, command 00 F1, a two-byte page
                    // number, one checksum byte, the data starting at index 9, and C8 at data
                    // length + 9.
                    byte[] TxData2 = new byte[TxData1.Length + 10];
                    Array.Clear(TxData2, 0, TxData1.Length + 10);
                    TxData1.CopyTo(TxData2, 9);
                    TxData2[0] = 0x4b;
                    TxData2[1] = 0xAC;


                    // The length counts the page, command, checksum and trailer bytes plus the
                    // data, so data + 6. Example: 61428 data bytes give 61434 = 0xEFFA, written as
                    // EF FA. The trailer then falls at 61434 + 3, where CheckReceiveData expects
                    // it.
                    int tempdata = (TxData1.Length + 6) / 256;
                    TxData2[2] = Convert.ToByte(tempdata);
                    tempdata = (TxData1.Length + 6) % 256;
                    TxData2[3] = Convert.ToByte(tempdata);

                    TxData2[4] = 0x00;
                    TxData2[5] = 0xF1;
                    // Pages are numbered from 1. More than 65535 chunks would make Convert.ToByte
                    // throw, which ends in the 10015 handler.
                    tempdata = (Times + 1) / 256;
                    TxData2[6] = Convert.ToByte(tempdata);
                    tempdata = (Times + 1) % 256;
                    TxData2[7] = Convert.ToByte(tempdata);
                    // The checksum covers only the chunk data, not the header fields.
                    TxData2[8] = GetCheckSUM(TxData1, 0, TxData1.Length);
                    TxData2[TxData1.Length + 9] = 0xC8;


                    // Resends the same frame up to three times while the reply is malformed (-1)
                    // or NG (1). A send or receive timeout aborts at once without a retry.
                    while (send < 3)
                    {
                        send++;

                        sendDone[Projector.Index].Reset();
                        DataSend(ClientSock, TxData2, Projector.Index);
                        if (!sendDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                        {
                            IntPtr wparam1 = new IntPtr(Projector.Rows);
                            IntPtr lparam1 = new IntPtr(Projector.Index);
                            int Temp2 = 10016 ;
                            PostMessage(lptr, Temp2, wparam1, lparam1);
                            try
                            {
                                ClientSock.Shutdown(SocketShutdown.Both);
                                ClientSock.Close();
                                ClientSock = null;
                            }
                            catch (Exception e3)
                            {
                                Console.WriteLine(e3.ToString());
                            }
                            return;
                        }


                        // Receive the response from the remote device.
                        receiveDone[Projector.Index].Reset();
                        ClientSock2 = DataReceive(ClientSock, Projector.Index);
                        if (!receiveDone[Projector.Index].WaitOne(new TimeSpan(0, 0, 0, 300)))
                        {
                            IntPtr wparam1 = new IntPtr(Projector.Rows);
                            IntPtr lparam1 = new IntPtr(Projector.Index);
                            int Temp2 = 10017 ;
                            PostMessage(lptr, Temp2, wparam1, lparam1);
                            try
                            {
                                ClientSock.Shutdown(SocketShutdown.Both);
                                ClientSock.Close();
                                ClientSock = null;
                            }
                            catch (Exception e3)
                            {
                                Console.WriteLine(e3.ToString());
                            }
                            return;
                        }


                        iret = CheckReceiveData(ClientSock2);
                        if (iret == 0)
                        {
                            break;
                        }
                    }

                    // iret is still non-zero here only after three failed replies in a row.
                    if (iret != 0)
                    {
                        curMsg = "Data Transfer fail @ (" + Convert.ToString(Times+1) + " / " + Convert.ToString(FileCount) + ")...";
                        IntPtr wparam1 = new IntPtr(Projector.Rows);
                        IntPtr lparam1 = new IntPtr(Projector.Index);
                        int Temp2 = 10015 ;
                        PostMessage(lptr, Temp2, wparam1, lparam1);
                        try
                        {
                            ClientSock.Shutdown(SocketShutdown.Both);
                            ClientSock.Close();
                            ClientSock = null;
                        }
                        catch (Exception e3)
                        {
                            Console.WriteLine(e3.ToString());
                        }
                        return;
                    }

                    Times++;
                    if (lptr != IntPtr.Zero)
                    {
                        IntPtr wparam1 = new IntPtr(Projector.Rows);
                        // Progress as an integer percent. Example: after chunk 3 of 8, (3 * 100) /
                        // 8 = 37.
                        Temp1 = (Times * 100) / FileCount;
                        IntPtr lparam1 = new IntPtr(Temp1);
                        int Temp2 = 10006 ;
                        PostMessage(lptr, Temp2, wparam1, lparam1);
                    }

                }

                // The end command goes out only after every chunk has been acknowledged.
                iret = TransferComplete(ClientSock, Projector);
                if (iret != 0)
                {
                    curMsg = "Projector Transfer fail @ Complete section.";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10018 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                    try
                    {
                        ClientSock.Shutdown(SocketShutdown.Both);
                        ClientSock.Close();
                        ClientSock = null;
                    }
                    catch (Exception e3)
                    {
                        Console.WriteLine(e3.ToString());
                    }
                    return;
                }

                // When lptr is zero, the success message is not posted.
                if (lptr != IntPtr.Zero)
                {
                    curMsg = "Firmware Transfer success.";
                    IntPtr wparam1 = new IntPtr(Projector.Rows);
                    IntPtr lparam1 = new IntPtr(Projector.Index);
                    int Temp2 = 10007 ;
                    PostMessage(lptr, Temp2, wparam1, lparam1);
                }

                try
                {
                    ClientSock.Shutdown(SocketShutdown.Both);
                    ClientSock.Close();
                    ClientSock = null;
                }
                catch (Exception e3)
                {
                    Console.WriteLine(e3.ToString());
                } 
                return;
            }
			catch (Exception)
			{
                IntPtr wparam1 = new IntPtr(Projector.Rows);
                IntPtr lparam1 = new IntPtr(Projector.Index);
                int Temp2 = 10015;
                PostMessage(lptr, Temp2, wparam1, lparam1);
                if (ClientSock != null)
                {
                    ClientSock.Close();
                }
				return;
            }
		}

        /// <summary>
        /// On success, signals connectDone for the slot and updates curMsg. On failure, the
        /// exception is swallowed and the event stays unset.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                StateObject MyState = (StateObject)ar.AsyncState;
                Socket client = MyState.workSocket;
                int Index = MyState.index;

                // Complete the connection.
                client.EndConnect(ar);

                // Signal that the connection has been made.
                connectDone[Index].Set();
                curMsg = "Connect to server success...";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds s1 and s2 from four fixed bytes the way SetFlashInfo builds Mode and Device_ID.
        /// Here 22 7E gives "0x227E" and 00 20 gives "0x0020". It then runs the same parameter-file
        /// lookup and writes the size into bytes 8-9 of a local array.
        /// </summary>
        public static void testtest()
        {
            int filecount = 32;
            byte[] Bootloadersize = { 0x22, 0x7E, 0x00, 0x20 };
            byte[] ReturnData = new byte[16];

            int tempdata = filecount / 256;
            ReturnData[0] = Convert.ToByte(tempdata);
            tempdata = filecount % 256;
            ReturnData[1] = Convert.ToByte(tempdata);

            String s1 = "";
            if (Bootloadersize[0] < 0x10)
            {
                s1 = "0x0" + string.Format("{0:X}", Bootloadersize[0]);
                if (Bootloadersize[1] < 0x10)
                {
                    s1 = s1 + "0" + string.Format("{0:X}", Bootloadersize[1]);
                }
                else
                {
                    s1 = s1 + string.Format("{0:X}", Bootloadersize[1]);
                }
            }
            else
            {
                s1 = "0x" + string.Format("{0:X}", Bootloadersize[0]);
                if (Bootloadersize[1] < 0x10)
                {
                    s1 = s1 + "0" + string.Format("{0:X}", Bootloadersize[1]);
                }
                else
                {
                    s1 = s1 + string.Format("{0:X}", Bootloadersize[1]);
                }
            }

            string s2 = "";
            if (Bootloadersize[2] < 0x10)
            {
                s2 = "0x0" + string.Format("{0:X}", Bootloadersize[2]);
                if (Bootloadersize[3] < 0x10)
                {
                    s2 = s2 + "0" + string.Format("{0:X}", Bootloadersize[3]);
                }
                else
                {
                    s2 = s2 + string.Format("{0:X}", Bootloadersize[3]);
                }
            }
            else
            {
                s2 = "0x" + string.Format("{0:X}", Bootloadersize[2]);
                if (Bootloadersize[3] < 0x10)
                {
                    s2 = s2 + "0" + string.Format("{0:X}", Bootloadersize[3]);
                }
                else
                {
                    s2 = s2 + string.Format("{0:X}", Bootloadersize[3]);
                }
            }

            int tempflashsize = 0;

            string sLine;
            StreamReader streamReader = new StreamReader(Environment.CurrentDirectory + "\\FlashDeviceParameters.txt");
            while ((sLine = streamReader.ReadLine()) != null)
            {
                if ((sLine.Length > 0) && (sLine.IndexOf(",") > -1))
                {
                    sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                    if (sLine.IndexOf(",") > -1)
                    {
                        if (sLine.Substring(0, sLine.IndexOf(",")).Trim() == s2)
                        {
                            sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                            if (sLine.IndexOf(",") > -1)
                            {
                                sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                if (sLine.IndexOf(",") > -1)
                                {
                                    sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                    if (sLine.IndexOf(",") > -1)
                                    {
                                        if (sLine.Substring(0, sLine.IndexOf(",")).Trim() == s1)
                                        {
                                            sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                            if (sLine.IndexOf(",") > -1)
                                            {
                                                sLine = sLine.Substring(sLine.IndexOf(",") + 1);
                                                if (sLine.IndexOf(",") > -1)
                                                {
                                                    tempflashsize = Convert.ToInt32(sLine.Substring(0, sLine.IndexOf(",")).Trim());
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            streamReader.Close();


            tempdata = tempflashsize / 256;
            ReturnData[8] = Convert.ToByte(tempdata);
            tempdata = tempflashsize % 256;
            ReturnData[9] = Convert.ToByte(tempdata);
        }

        /// <summary>
        /// Opens the file only to read its length, and closes it right away through using.
        /// </summary>
        private static long GetFileSize(String path)
        {
            long ReturnSize = 0;
            using (var fileStream = File.OpenRead(path))
            {
                ReturnSize = fileStream.Length;
            }
            return ReturnSize;
        }

        /// <summary>
        /// Ceiling division of the file length by packageSize. Example: 122856 bytes at 61428 per
        /// package gives exactly 2, and 122857 gives 3. packageSize must be non-zero.
        /// </summary>
        private static int GetFilePackageCount(String path, long packageSize)
        {
            int ReturnPackages = 0;
            long fileLength = 0;
            using (var fileStream = File.OpenRead(path))
            {
                fileLength = fileStream.Length;
                if (fileLength % packageSize > 0)
                {
                    ReturnPackages = Convert.ToInt32(fileLength / packageSize) + 1;
                }
                else
                {
                    ReturnPackages = Convert.ToInt32(fileLength / packageSize);
                }
            }
            return ReturnPackages;
        }

        /// <summary>
        /// Returns chunk index of the file. The last chunk is shortened to what remains. Example:
        /// for a 100000-byte file and size 61428, index 1 starts at 61428 and returns 38572 bytes.
        /// index * size is computed as long, so offsets past 2 GB do not overflow.
        /// </summary>
        private static byte[] FileRead(String path, int index, long size)
        {
            byte[] readData = null;
            long sizeSum = index * size + size;
            
            using (var fileStream = File.OpenRead(path))
            {
                if (sizeSum > fileStream.Length)
                {
                    readData = new byte[fileStream.Length - index * size];
                }
                else
                {
                    readData = new byte[size];
                }

                fileStream.Seek(index * size, SeekOrigin.Begin);
                fileStream.Read(readData, 0, readData.Length);
            }
            return readData;
        }

        /// <summary>
        /// Writes receiveSize bytes of data at offset index * packageSize. File.OpenWrite creates
        /// the file if needed and does not truncate it, so chunks can be written in any order and
        /// bytes past the last write are kept.
        /// </summary>
        private static void FileWrite(String path, int index , long packageSize, int receiveSize , byte[] data)
        {
            using (var fileStream = File.OpenWrite(path))
            {
                fileStream.Seek(index * packageSize, SeekOrigin.Begin);
                fileStream.Write(data, 0, receiveSize);
                fileStream.Flush();
            }
        }
    }
}
