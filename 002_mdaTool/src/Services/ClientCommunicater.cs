using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace mdaTool.Services
{
    /// <summary>
    /// The link to the client agent on a smart device: one JSON message (JsonFactory.MsgToClient)
    /// per connection, answered by "OK" or "FAILED".
    /// </summary>
    class ClientCommunicater
    {
        public const int PORT_CLIENT_AGENT = 5566;

        /// <summary>
        /// Returns the agent's reply; "" when the agent cannot be reached within 1 s, "FAILED" when
        /// the message cannot be sent.
        /// </summary>
        public static async Task<string> TranslateMsgToClient(string ip, string command, JObject message)
        {
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    Task timeout = Task.Delay(1000);
                    if (await Task.WhenAny(client.ConnectAsync(ip, PORT_CLIENT_AGENT), timeout) == timeout)
                    {
                        Util.Log("TranslateMsgToClient ip : " + ip + " timeout");
                        return "";
                    }
                    if (!client.Connected)
                    {
                        return "";
                    }
                }
                catch (SocketException e)
                {
                    Util.Log("TranslateMsgToClient ip : " + ip + " " + e.Message);
                    return "";
                }

                string msg = new JsonFactory().MsgToClient(command, message);
                if (!await Communication.SendMsgAsync(msg, client))
                {
                    return "FAILED";
                }
                return await Communication.ReceiveMsgAsync(client);
            }
        }
    }
}
