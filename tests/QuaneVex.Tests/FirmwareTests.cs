/*
 * Tests the firmware upload of the updater aliased as Updater against a fake projector on loopback
 * port 8080, plus its reply check and checksum helpers. Frame builds replies in the layout the
 * fake parses: bytes 0x4B 0xAC, a big-endian 16-bit length, a 16-bit command, the payload and a
 * closing 0xC8. The fake reads frames with ReadExactly, records and answers them until the 0x0D
 * frame. The theory then checks the recorded frames against the image file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;
using Updater = QuaneVex.QuaneVex;

namespace QuaneVex.Tests
{
    public class FirmwareTests
    {
        static byte[] Frame(int cmd, params byte[] payload)
        {
            // The length counts the payload plus the two command bytes and the trailer. A two-byte
            // payload gives length 5, header bytes 0x00 0x05 and nine bytes in all.
            int length = payload.Length + 3;
            return new byte[] { 0x4B, 0xAC, (byte)(length >> 8), (byte)length, (byte)(cmd >> 8), (byte)cmd }
                .Concat(payload).Concat(new byte[] { 0xC8 }).ToArray();
        }

        /// <summary>
        /// Loops because one Read may return fewer bytes than asked. Returns null when the peer
        /// closes before count bytes arrive, which ends the fake's frame loop.
        /// </summary>
        static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            for (int done = 0, read; done < count; done += read)
            {
                if ((read = stream.Read(data, done, count - done)) == 0)
                {
                    return null;
                }
            }
            return data;
        }

        /// <summary>
        /// Plays the projector on 127.0.0.1:8080: answers every frame OK (the first ngReplies data
        /// packets NG) and returns the frames it received.
        /// </summary>
        static List<byte[]> Projector(TcpListener listener, byte[] flashInfo, int ngReplies)
        {
            List<byte[]> frames = new List<byte[]>();
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                byte[] head;
                while ((head = ReadExactly(stream, 4)) != null)
                {
                    // Bytes 2 and 3 give the length of the rest, so this read brings in the
                    // command, payload and trailer.
                    byte[] frame = head.Concat(ReadExactly(stream, head[2] * 256 + head[3])).ToArray();
                    frames.Add(frame);
                    int cmd = frame[4] * 256 + frame[5];
                    // Data packets get their packet number echoed along with a verdict byte. The
                    // verdict is 1 while ngReplies, checked before it is decremented, is still
                    // positive, so with ngReplies 1 only the first packet gets 1.
                    byte[] reply = cmd == 0xE0 ? Frame(cmd, flashInfo)
                        : cmd == 0x0D ? Frame(cmd, 0)
                        : cmd == 0xF1 ? Frame(cmd, frame[6], frame[7], 0, (byte)(ngReplies-- > 0 ? 1 : 0))
                        : Frame(cmd, 0, 0);
                    stream.Write(reply, 0, reply.Length);
                    // After answering 0x0D the loop ends, so the fake returns and the connection
                    // closes.
                    if (cmd == 0x0D)
                    {
                        break;
                    }
                }
            }
            return frames;
        }

        /// <summary>
        /// Rows give the flash info the fake reports, the number of NG replies, the expected low
        /// byte of the last command and the expected count of data packets. One NG adds one resent
        /// packet, and three NGs end the upload on a data packet.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x22, 0x7E, 0x00, 0x20 }, 0, 0x0D, 2)]
        [InlineData(new byte[] { 0x22, 0x7E, 0x00, 0x20 }, 1, 0x0D, 3)]
        [InlineData(new byte[] { 0x22, 0x7E, 0x00, 0x20 }, 3, 0xF1, 3)]
        [InlineData(new byte[] { 0x12, 0x34, 0x00, 0x99 }, 0, 0xE0, 0)]
        public async Task SendFileUpdatesTheProjector(byte[] flashInfo, int ngReplies, int lastCommand, int packetCount)
        {
            string file = Path.GetTempFileName();
            byte[] image = new byte[100000];
            new Random(1).NextBytes(image);
            File.WriteAllBytes(file, image);
            TcpListener listener = new TcpListener(IPAddress.Loopback, 8080);
            listener.Start();
            try
            {
                // SendFile is called synchronously below, so the fake runs on another thread.
                Task<List<byte[]>> projector = Task.Run(() => Projector(listener, flashInfo, ngReplies));
                ProjectorObject target = new ProjectorObject { Index = 0, Rows = 0, ipAddress = IPAddress.Loopback };
                Updater.SendFile(file, target, 1);

                List<byte[]> frames = await projector;
                Assert.Equal(lastCommand, frames.Last()[5]);
                if (lastCommand == 0xE0)
                {
                    // No line of FlashDeviceParameters.txt matches (-2), so no 0x00E1 frame follows.
                    Assert.Equal(2, frames.Count);
                    return;
                }
                // 0x00E1: bootloader 1 KB, 128 Mb from the parameter file, the flash info, checksum.
                Assert.Equal(new byte[] { 0x00, 0x01, 0x00, 0x80, 0x22, 0x7E, 0x00, 0x20, 0x41, 0xC8 }, frames[2].Skip(6));
                // 0x00E2: size 100000 = 0x186A0, then the sum of the bytes after the first KB.
                long sum = image.Skip(1024).Sum(b => (long)b);
                Assert.Equal(new byte[] { 0x00, 0x01, 0x86, 0xA0 }, frames[3].Skip(6).Take(4));
                // The image has 98976 bytes after the first KB, summing to at most about 25
                // million. The four bytes read as an int therefore equal the long sum.
                Assert.Equal(sum, frames[3][10] << 24 | frames[3][11] << 16 | frames[3][12] << 8 | frames[3][13]);

                List<byte[]> packets = frames.Where(f => f[5] == 0xF1).ToList();
                Assert.Equal(packetCount, packets.Count);
                if (lastCommand == 0x0D)
                {
                    // Packets are grouped by the number in bytes 6-7 and the last copy is taken,
                    // so a packet resent after NG counts once. Its data runs from byte 9 up to the
                    // trailer.
                    byte[] received = packets.GroupBy(p => p[6] * 256 + p[7]).OrderBy(g => g.Key)
                        .SelectMany(g => g.Last().Skip(9).Take(g.Last().Length - 10)).ToArray();
                    Assert.Equal(image, received);
                    // The packets after the NG ones carry 61428 + 38572 = 100000 data bytes. Each
                    // length adds 6 for the packet number, checksum byte, command and trailer.
                    Assert.Equal(new[] { 61428 + 6, 38572 + 6 }, packets.Skip(ngReplies).Select(p => p[2] * 256 + p[3]));
                    Assert.All(packets, p => Assert.Equal(Updater.GetCheckSUM(p, 9, p.Length - 10), p[8]));
                }
            }
            finally
            {
                listener.Stop();
                // The temp image is removed even when the upload or an assertion fails.
                File.Delete(file);
            }
        }

        /// <summary>
        /// For 0x0A, 0xF1 and 0x0D replies, a final payload byte of 0 or 1 gives that value. The
        /// 0x00E0 flash info reply gives 1, and a changed second header byte or trailer gives -1.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x05, 0x00, 0x0A, 0x00, 0x00, 0xC8 }, 0)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x05, 0x00, 0x0A, 0x00, 0x01, 0xC8 }, 1)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x07, 0x00, 0xF1, 0x00, 0x01, 0x00, 0x00, 0xC8 }, 0)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x07, 0x00, 0xF1, 0x00, 0x01, 0x00, 0x01, 0xC8 }, 1)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x04, 0x00, 0x0D, 0x01, 0xC8 }, 1)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x07, 0x00, 0xE0, 0x22, 0x7E, 0x00, 0x20, 0xC8 }, 1)]
        [InlineData(new byte[] { 0x4B, 0xAD, 0x00, 0x05, 0x00, 0x0A, 0x00, 0x00, 0xC8 }, -1)]
        [InlineData(new byte[] { 0x4B, 0xAC, 0x00, 0x05, 0x00, 0x0A, 0x00, 0x00, 0xC9 }, -1)]
        public void CheckReceiveDataReadsTheVerdict(byte[] reply, int expected)
        {
            Assert.Equal(expected, Updater.CheckReceiveData(reply));
        }

        /// <summary>
        /// 0xF0 + 0x20 = 0x110 keeps 0x10. The second row sums only bytes 1-2, 0xFF + 0xFF = 0x1FE,
        /// keeping 0xFE.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xF0, 0x20 }, 0, 2, 0x10)]
        [InlineData(new byte[] { 0x01, 0xFF, 0xFF, 0x05 }, 1, 2, 0xFE)]
        public void GetCheckSUMWrapsAt256(byte[] data, int start, int length, int expected)
        {
            Assert.Equal(expected, Updater.GetCheckSUM(data, start, length));
        }
    }
}
