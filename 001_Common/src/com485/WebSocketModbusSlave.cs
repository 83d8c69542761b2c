using System;
using System.Collections;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Common.model;

namespace Common.com485
{
    /// <summary>
    /// A ModbusReader that also serves a remote support session. Beside the serial connection it
    /// opens a WebSocket to the support server in the user settings, sends the session password,
    /// then answers each binary message, a Modbus request PDU, by doing it on the detector.
    /// </summary>
    public class WebSocketModbusSlave : ModbusReader
    {
        private const byte illegalFunction = 1;
        private const byte deviceFailure = 4;

        private static ClientWebSocket s_remote;

        private readonly int m_password;
        // Made with the reader, so a close that comes before the session starts ends it too.
        private readonly ClientWebSocket m_socket = new ClientWebSocket();

        public WebSocketModbusSlave(String com, int baudRate, SensorModel model, ushort addr, Hashtable fieldMap, Hashtable logicalMap, Hashtable sortingMap, int password)
            : base(com, baudRate, model, addr, fieldMap, logicalMap, sortingMap)
        {
            m_password = password;
        }

        /// <summary>
        /// True while the socket of the latest session is open.
        /// </summary>
        public static bool isConnectedToRemote()
        {
            ClientWebSocket remote = s_remote;
            return remote != null && remote.State == WebSocketState.Open;
        }

        /// <summary>
        /// Serves the session on a thread of its own while the serial connection lasts.
        /// </summary>
        public override void connect()
        {
            Thread session = new Thread(serveRemoteSession);
            session.IsBackground = true;
            session.Start();
            base.connect();
            closeRemote();
        }

        public override void close()
        {
            closeRemote();
            base.close();
        }

        protected void serveRemoteSession()
        {
            try
            {
                s_remote = m_socket;
                m_socket.ConnectAsync(new Uri(UserSettings.Default.RemoteSupportServer), CancellationToken.None).Wait();
                send(Encoding.ASCII.GetBytes(m_password.ToString()), WebSocketMessageType.Text);

                byte[] buffer = new byte[512];
                while (m_socket.State == WebSocketState.Open)
                {
                    int length = 0;
                    WebSocketReceiveResult result;
                    do
                    {
                        result = m_socket.ReceiveAsync(new ArraySegment<byte>(buffer, length, buffer.Length - length), CancellationToken.None).Result;
                        length += result.Count;
                    } while (!result.EndOfMessage && length < buffer.Length);

                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        break;
                    }
                    if (result.MessageType == WebSocketMessageType.Binary)
                    {
                        byte[] request = new byte[length];
                        Buffer.BlockCopy(buffer, 0, request, 0, length);
                        send(answer(request), WebSocketMessageType.Binary);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
            closeRemote();
        }

        /// <summary>
        /// Does one request PDU (function 3, 4, 6 or 16) on the detector at the connection's
        /// address and gives the reply PDU; a failed call gives a Modbus exception reply.
        /// </summary>
        private byte[] answer(byte[] request)
        {
            byte function = request[0];
            try
            {
                ushort start = (ushort)((request[1] << 8) | request[2]);
                ushort value = (ushort)((request[3] << 8) | request[4]);
                switch (function)
                {
                    case 3:
                    case 4:
                        ushort[] registers = function == 3 ? ReadHoldingRegisters(m_addr, start, value) : ReadInputRegisters(m_addr, start, value);
                        byte[] reply = new byte[2 + registers.Length * 2];
                        reply[0] = function;
                        reply[1] = (byte)(registers.Length * 2);
                        for (int i = 0; i < registers.Length; i++)
                        {
                            reply[2 + i * 2] = (byte)(registers[i] >> 8);
                            reply[3 + i * 2] = (byte)registers[i];
                        }
                        return reply;
                    case 6:
                        WriteSingleRegister(m_addr, start, value);
                        break;
                    case 16:
                        ushort[] values = new ushort[value];
                        for (int i = 0; i < values.Length; i++)
                        {
                            values[i] = (ushort)((request[6 + i * 2] << 8) | request[7 + i * 2]);
                        }
                        WriteMultipleRegisters(m_addr, start, values);
                        break;
                    default:
                        return new byte[] { (byte)(function | 0x80), illegalFunction };
                }
                byte[] echo = new byte[5];
                Buffer.BlockCopy(request, 0, echo, 0, 5);
                return echo;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return new byte[] { (byte)(function | 0x80), deviceFailure };
            }
        }

        private void send(byte[] message, WebSocketMessageType type)
        {
            m_socket.SendAsync(new ArraySegment<byte>(message), type, true, CancellationToken.None).Wait();
        }

        private void closeRemote()
        {
            m_socket.Abort();
            m_socket.Dispose();
        }
    }
}
