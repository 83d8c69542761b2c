// Stand-in for the NModbus4 package, which no package registry here serves: Modbus RTU framing
// over a serial port. It sends one request frame and reads back and checks the reply.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Modbus.Utility;

namespace Modbus.IO
{
    public class ModbusSerialTransport
    {
        private readonly SerialPort m_port;

        public ModbusSerialTransport(SerialPort port)
        {
            m_port = port;
        }

        /// <summary>
        /// Milliseconds to wait for each part of a reply; past it the read throws TimeoutException.
        /// </summary>
        public int ReadTimeout
        {
            get { return m_port.ReadTimeout; }
            set { m_port.ReadTimeout = value; }
        }

        /// <summary>
        /// Sends slave + pdu + CRC and returns the reply's PDU (function code first). A reply with
        /// a bad CRC, from another slave or for another function throws IOException, and so does a
        /// Modbus exception reply.
        /// </summary>
        public byte[] SendRequest(byte slave, byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slave;
            Buffer.BlockCopy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = ModbusUtility.CalculateCrc(frame, pdu.Length + 1);
            frame[frame.Length - 2] = (byte)(crc & 0xFF);
            frame[frame.Length - 1] = (byte)(crc >> 8);

            m_port.DiscardInBuffer();
            m_port.Write(frame, 0, frame.Length);

            byte function = pdu[0];
            List<byte> received = new List<byte>(ReadBytes(2));
            if (received[1] == (function | 0x80))
            {
                received.AddRange(ReadBytes(1));
            }
            else if (function == 3 || function == 4)
            {
                received.AddRange(ReadBytes(1));
                received.AddRange(ReadBytes(received[2]));
            }
            else
            {
                received.AddRange(ReadBytes(4));
            }
            received.AddRange(ReadBytes(2));
            byte[] reply = received.ToArray();

            int body = reply.Length - 2;
            ushort got = (ushort)(reply[body] | (reply[body + 1] << 8));
            if (got != ModbusUtility.CalculateCrc(reply, body))
            {
                throw new IOException("Modbus reply has a bad CRC");
            }
            if (reply[0] != slave)
            {
                throw new IOException("Modbus reply from slave " + reply[0] + " instead of " + slave);
            }
            if (reply[1] == (function | 0x80))
            {
                throw new IOException("Modbus exception " + reply[2] + " for function " + function);
            }
            if (reply[1] != function)
            {
                throw new IOException("Modbus reply for function " + reply[1] + " instead of " + function);
            }

            byte[] replyPdu = new byte[body - 1];
            Buffer.BlockCopy(reply, 1, replyPdu, 0, replyPdu.Length);
            return replyPdu;
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
            {
                read += m_port.Read(buffer, read, count - read);
            }
            return buffer;
        }
    }
}
