// Stand-in for SQL Server: just enough of the TDS protocol (PRELOGIN, LOGIN7, SQL batch) for System.Data.SqlClient.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStandIn
{
    public static class TdsServer
    {
        private static readonly RemitDatabase Database = RemitDatabase.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

        /// <summary>
        /// Listen on 127.0.0.1 and serve each client on its own task
        /// </summary>
        public static void Start(int port)
        {
            // Listens on the loopback address only, so only clients on the same machine can
            // connect.
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (ReadMessage(stream, out byte type, out byte[] body))
                    {
                        // Only the three message types here get an answer. A login is acknowledged
                        // without reading its body, so any credentials pass, unlike SQL Server,
                        // which checks them. Any other message, such as the RPC request SqlClient
                        // sends for parameterized or stored-procedure commands, gets no reply at
                        // all.
                        if (type == 0x12)
                            Send(stream, new byte[] { 0x01, 0x00, 0x0B, 0x00, 0x01, 0x04, 0x00, 0x0C, 0x00, 0x01, 0xFF, 0x02, 0x00 });
                        else if (type == 0x10)
                            Send(stream, Concat(LoginAck(), Done(0, 0)));
                        else if (type == 0x01)
                            Send(stream, RunBatch(Encoding.Unicode.GetString(body.AsSpan(BitConverter.ToInt32(body, 0)))));
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Read packets until the one whose status marks the end of the message
        /// </summary>
        private static bool ReadMessage(Stream stream, out byte type, out byte[] body)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadExactly(stream, header)) { body = null; return false; }
                type = header[0];
                byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                if (!ReadExactly(stream, payload)) { body = null; return false; }
                message.Write(payload);
            } while ((header[1] & 0x01) == 0);
            body = message.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            return stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length;
        }

        /// <summary>
        /// Send a reply in packets of at most 4096 bytes
        /// </summary>
        private static void Send(Stream stream, byte[] data)
        {
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += 4088)
            {
                int size = Math.Min(4088, data.Length - offset);
                byte last = offset + size >= data.Length ? (byte)0x01 : (byte)0x00;
                stream.Write(new byte[] { 0x04, last, (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, packetId++, 0 });
                stream.Write(data, offset, size);
            }
        }

        private static byte[] RunBatch(string sql)
        {
            try
            {
                var (columns, row) = Database.Execute(sql);
                var result = new MemoryStream();
                result.WriteByte(0x81);
                result.Write(BitConverter.GetBytes((ushort)columns.Length));
                foreach (string column in columns)
                {
                    result.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00, 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    result.Write(BVarChar(column));
                }
                result.WriteByte(0xD1);
                foreach (string value in row)
                {
                    byte[] text = value == null ? null : Encoding.Unicode.GetBytes(value);
                    result.Write(BitConverter.GetBytes(text == null ? (ushort)0xFFFF : (ushort)text.Length));
                    if (text != null) result.Write(text);
                }
                result.Write(Done(0x10, 1));
                return result.ToArray();
            }
            catch (Exception ex)
            {
                byte[] message = Encoding.Unicode.GetBytes(ex.Message);
                byte[] error = Concat(BitConverter.GetBytes(2812), new byte[] { 1, 16 }, BitConverter.GetBytes((ushort)ex.Message.Length),
                    message, BVarChar("StandIn"), BVarChar(""), BitConverter.GetBytes(1));
                return Concat(new byte[] { 0xAA }, BitConverter.GetBytes((ushort)error.Length), error, Done(0x02, 0));
            }
        }

        private static byte[] LoginAck()
        {
            byte[] ack = Concat(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 }, BVarChar("SqlServerStandIn"), new byte[] { 1, 0, 0, 0 });
            return Concat(new byte[] { 0xAD }, BitConverter.GetBytes((ushort)ack.Length), ack);
        }

        private static byte[] Done(ushort status, long rowCount)
        {
            return Concat(new byte[] { 0xFD }, BitConverter.GetBytes(status), new byte[] { 0, 0 }, BitConverter.GetBytes(rowCount));
        }

        private static byte[] BVarChar(string value)
        {
            return Concat(new byte[] { (byte)value.Length }, Encoding.Unicode.GetBytes(value));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }
    }
}
