// Stand-in for a detector, a device that is not here: a Modbus RTU slave on standard input and
// output, which socat puts behind a serial port (see start.sh). It holds a register
// table loaded from a text file, answers functions 3 and 4 from it (one table serves both) and
// 6 and 16 by writing into it, answers exception 2 for an address outside the table and 1 for
// another function, and logs each request to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Modbus.Utility;

namespace DetectorStandIn
{
    static class Program
    {
        private static readonly Dictionary<int, ushort> registers = new Dictionary<int, ushort>();
        // Base address of each clock (two registers of seconds since 1970, low word first) and
        // how far it is ahead of this computer's clock, in seconds.
        private static readonly Dictionary<int, long> clocks = new Dictionary<int, long>();
        private static Stream input;
        private static Stream output;

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DetectorStandIn.exe TABLE [SLAVE]");
                return 2;
            }
            byte slave = args.Length > 1 ? byte.Parse(args[1]) : (byte)1;
            load(args[0]);
            Console.Error.WriteLine("detector stand-in: slave " + slave + ", " + registers.Count + " registers from " + args[0]);

            input = Console.OpenStandardInput();
            output = Console.OpenStandardOutput();
            while (true)
            {
                byte[] frame = readFrame();
                if (frame == null)
                {
                    return 0;
                }
                int length = frame.Length - 2;
                ushort crc = ModbusUtility.CalculateCrc(frame, length);
                if (frame[length] != (byte)crc || frame[length + 1] != (byte)(crc >> 8))
                {
                    Console.Error.WriteLine("bad CRC, no reply: " + BitConverter.ToString(frame));
                    continue;
                }
                // Address 0 is a broadcast write in Modbus, which every slave carries out without
                // replying. Here it is dropped like any other address that is not this slave's.
                if (frame[0] != slave)
                {
                    Console.Error.WriteLine("request for slave " + frame[0] + ", not this one: no reply");
                    continue;
                }
                byte[] pdu = new byte[length - 1];
                Buffer.BlockCopy(frame, 1, pdu, 0, pdu.Length);
                reply(slave, answer(pdu));
            }
        }

        /// <summary>
        /// Lines of "address kind values", '#' starting a comment. Kinds: u16 (one or more words,
        /// negative ones as two's complement), u32, f32, ascii (two characters a register, low
        /// byte first), ip (a.b.c.d), clock (this computer's time).
        /// </summary>
        private static void load(string path)
        {
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int address = int.Parse(parts[0]);
                switch (parts[1])
                {
                    case "u16":
                        for (int i = 2; i < parts.Length; i++)
                        {
                            registers[address + i - 2] = (ushort)short.Parse(parts[i]);
                        }
                        break;
                    case "u32":
                        setBytes(address, BitConverter.GetBytes(uint.Parse(parts[2])));
                        break;
                    case "f32":
                        setBytes(address, BitConverter.GetBytes(float.Parse(parts[2], CultureInfo.InvariantCulture)));
                        break;
                    case "ascii":
                        setBytes(address, Encoding.ASCII.GetBytes(parts[2]));
                        break;
                    case "ip":
                        setBytes(address, IPAddress.Parse(parts[2]).GetAddressBytes());
                        break;
                    case "clock":
                        clocks[address] = 0;
                        setBytes(address, new byte[4]);
                        break;
                    default:
                        throw new InvalidDataException("unknown kind in line: " + raw);
                }
            }
        }

        private static void setBytes(int address, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
            {
                registers[address + i / 2] = (ushort)(bytes[i] | (i + 1 < bytes.Length ? bytes[i + 1] << 8 : 0));
            }
        }

        /// <summary>
        /// One request frame, its length known from the function code, or null at end of input.
        /// </summary>
        private static byte[] readFrame()
        {
            List<byte> frame = new List<byte>();
            if (!readInto(frame, 2))
            {
                return null;
            }
            byte function = frame[1];
            // The frame length comes from the function code alone: 8 bytes, or for function 16
            // seven bytes plus the byte count plus the CRC. Modbus RTU ends a frame at a silence
            // of 3.5 characters instead, so here one lost or extra byte misaligns every later
            // frame.
            if (function == 16)
            {
                if (!readInto(frame, 5) || !readInto(frame, frame[6] + 2))
                {
                    return null;
                }
            }
            else if (!readInto(frame, 6))
            {
                return null;
            }
            return frame.ToArray();
        }

        private static bool readInto(List<byte> frame, int count)
        {
            for (int i = 0; i < count; i++)
            {
                int b = input.ReadByte();
                if (b < 0)
                {
                    return false;
                }
                frame.Add((byte)b);
            }
            return true;
        }

        private static byte[] answer(byte[] pdu)
        {
            byte function = pdu[0];
            int start = (pdu[1] << 8) | pdu[2];
            int count = (pdu[3] << 8) | pdu[4];
            switch (function)
            {
                case 3:
                case 4:
                    Console.Error.WriteLine((function == 3 ? "read holding " : "read input ") + start + " x " + count);
                    // The standard has a slave answer a read of 0 or more than 125 registers with
                    // exception 3. Here 0 gets exception 2 through inTable, and a larger count is
                    // served whenever the table covers it.
                    if (!inTable(start, count))
                    {
                        return exception(function, 2);
                    }
                    tickClocks();
                    byte[] data = new byte[2 + count * 2];
                    data[0] = function;
                    data[1] = (byte)(count * 2);
                    for (int i = 0; i < count; i++)
                    {
                        data[2 + i * 2] = (byte)(registers[start + i] >> 8);
                        data[3 + i * 2] = (byte)registers[start + i];
                    }
                    return data;
                case 6:
                    Console.Error.WriteLine("write " + start + " = " + count);
                    if (!inTable(start, 1))
                    {
                        return exception(function, 2);
                    }
                    write(start, new ushort[] { (ushort)count });
                    return pdu;
                case 16:
                    ushort[] values = new ushort[count];
                    for (int i = 0; i < count; i++)
                    {
                        values[i] = (ushort)((pdu[6 + i * 2] << 8) | pdu[7 + i * 2]);
                    }
                    Console.Error.WriteLine("write " + start + " = " + string.Join(" ", values));
                    // Unlike the standard, no check holds the count to 1..123 or compares the byte
                    // count with it, and any gap in the table gives exception 2 rather than 3.
                    if (!inTable(start, count))
                    {
                        return exception(function, 2);
                    }
                    write(start, values);
                    byte[] echo = new byte[5];
                    Buffer.BlockCopy(pdu, 0, echo, 0, 5);
                    return echo;
                default:
                    Console.Error.WriteLine("function " + function + " not served");
                    return exception(function, 1);
            }
        }

        private static bool inTable(int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                if (!registers.ContainsKey(i))
                {
                    Console.Error.WriteLine("  address " + i + " is not in the table: exception 2");
                    return false;
                }
            }
            return count > 0;
        }

        private static void write(int start, ushort[] values)
        {
            tickClocks();
            for (int i = 0; i < values.Length; i++)
            {
                registers[start + i] = values[i];
            }
            foreach (int clock in new List<int>(clocks.Keys))
            {
                if (start <= clock + 1 && clock < start + values.Length)
                {
                    clocks[clock] = (registers[clock] | ((long)registers[clock + 1] << 16)) - now();
                }
            }
        }

        private static void tickClocks()
        {
            foreach (KeyValuePair<int, long> clock in clocks)
            {
                setBytes(clock.Key, BitConverter.GetBytes((uint)(now() + clock.Value)));
            }
        }

        private static long now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        private static byte[] exception(byte function, byte code)
        {
            return new byte[] { (byte)(function | 0x80), code };
        }

        private static void reply(byte slave, byte[] pdu)
        {
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slave;
            Buffer.BlockCopy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = ModbusUtility.CalculateCrc(frame, pdu.Length + 1);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            output.Write(frame, 0, frame.Length);
            output.Flush();
        }
    }
}
