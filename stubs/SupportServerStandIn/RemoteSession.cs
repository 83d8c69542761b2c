// Part of the stand-in for the remote support server: one WebSocket session on this machine,
// spoken over a TcpListener since Mono's HttpListener does not take WebSockets. Just the
// opening handshake and unfragmented frames of up to 64 KiB, as a support session needs.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace SupportServerStandIn
{
    public class RemoteSession
    {
        private const string acceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
        private readonly TcpClient client;
        private readonly Stream stream;

        /// <summary>
        /// Waits for one program to connect and completes its WebSocket handshake.
        /// </summary>
        public RemoteSession(TcpListener listener)
        {
            client = listener.AcceptTcpClient();
            stream = client.GetStream();
            string key = null;
            string line;
            while ((line = readLine()).Length > 0)
            {
                if (line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase))
                {
                    key = line.Substring(line.IndexOf(':') + 1).Trim();
                }
            }
            string accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + acceptGuid)));
            byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            stream.Write(response, 0, response.Length);
        }

        /// <summary>
        /// The payload of the next text or binary message, or null once the program closes.
        /// </summary>
        public byte[] Receive()
        {
            while (true)
            {
                byte[] head = readBytes(2);
                if (head == null)
                {
                    return null;
                }
                int opcode = head[0] & 0x0F;
                long length = head[1] & 0x7F;
                if (length == 126)
                {
                    byte[] extended = readBytes(2);
                    length = (extended[0] << 8) | extended[1];
                }
                byte[] mask = (head[1] & 0x80) != 0 ? readBytes(4) : new byte[4];
                byte[] payload = readBytes((int)length);
                if (payload == null || opcode == 8)
                {
                    return null;
                }
                for (int i = 0; i < payload.Length; i++)
                {
                    payload[i] ^= mask[i % 4];
                }
                if (opcode == 1 || opcode == 2)
                {
                    return payload;
                }
            }
        }

        public void SendBinary(byte[] payload)
        {
            MemoryStream frame = new MemoryStream();
            frame.WriteByte(0x82);
            if (payload.Length < 126)
            {
                frame.WriteByte((byte)payload.Length);
            }
            else
            {
                frame.WriteByte(126);
                frame.WriteByte((byte)(payload.Length >> 8));
                frame.WriteByte((byte)payload.Length);
            }
            frame.Write(payload, 0, payload.Length);
            stream.Write(frame.ToArray(), 0, (int)frame.Length);
        }

        /// <summary>
        /// Sends one request PDU and gives the reply PDU, or null once the program closes.
        /// </summary>
        public byte[] Exchange(byte[] request)
        {
            SendBinary(request);
            return Receive();
        }

        public void Close()
        {
            client.Close();
        }

        private string readLine()
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return line.ToString();
        }

        private byte[] readBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
