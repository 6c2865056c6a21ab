/*
 * Redirects the application data folder to a fresh temp folder before any test runs, and provides
 * TCP helpers that act as the device side of a connection. Serve listens at once, reports the
 * bound port and accepts one connection on a background task. Its callback talks through Read,
 * ReadUntil and Write.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The compiler recognizes this attribute by its full name, so declaring it here lets
    /// [ModuleInitializer] on Init take effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace mdaTool.Tests
{
    static class TestEnv
    {
        /// <summary>
        /// Points the application data folder (Util.MdaFolderPath: config.json, the log) at a temp
        /// folder before any test touches it.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var home = Path.Combine(Path.GetTempPath(), "mdaTool.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Environment.SetEnvironmentVariable("APPDATA", home);
        }

        /// <summary>
        /// Accepts one connection on address:port (0 = any free port) and runs serve on it.
        /// </summary>
        public static Task Serve(string address, int port, Func<NetworkStream, Task> serve, out int boundPort)
        {
            var listener = new TcpListener(IPAddress.Parse(address), port);
            listener.Start();
            // With port 0 the system picks a free port, which is only known from the endpoint
            // after Start; because Start runs before returning, the caller can connect
            // immediately.
            boundPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            return Task.Run(async () =>
            {
                try
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    {
                        await serve(client.GetStream());
                    }
                }
                finally
                {
                    // Stopping in finally means a later connection to the same port is refused,
                    // which the no-listener checks rely on.
                    listener.Stop();
                }
            });
        }

        public static async Task<byte[]> Read(NetworkStream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = await stream.ReadAsync(buffer, read, count - read);
                // On a closed stream the loop stops early and the unread tail of the buffer stays
                // zero.
                if (n == 0) break;
                read += n;
            }
            return buffer;
        }

        public static async Task<string> ReadUntil(NetworkStream stream, char end)
        {
            var text = new StringBuilder();
            var one = new byte[1];
            // Reading one byte at a time consumes nothing past the end character, which is kept in
            // the result. A closed stream yields whatever was read so far, possibly empty.
            while (await stream.ReadAsync(one, 0, 1) == 1)
            {
                text.Append((char)one[0]);
                if (one[0] == end) break;
            }
            return text.ToString();
        }

        public static Task Write(NetworkStream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }
    }
}
