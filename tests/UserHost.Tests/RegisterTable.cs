using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UserHost.Tests
{
    /// <summary>
    /// The registers of a detector in memory, for readers whose protected Modbus calls are
    /// overridden; an address outside the table fails as the detector would refuse it.
    /// </summary>
    public class RegisterTable
    {
        public readonly Dictionary<int, ushort> registers = new Dictionary<int, ushort>();
        public readonly List<string> requests = new List<string>();

        /// <summary>
        /// A flame detector of the given model string and detector type, every register of the
        /// blocks the reader asks for set.
        /// </summary>
        public static RegisterTable detector(string model, ushort detectorType)
        {
            RegisterTable table = new RegisterTable();
            for (int a = 100; a <= 114; a++) table.registers[a] = 0;
            for (int a = 1280; a <= 1301; a++) table.registers[a] = 0;
            table.registers[34] = 0;
            table.registers[100] = 5;
            table.registers[1283] = 23;
            table.registers[1301] = detectorType;
            byte[] ascii = Encoding.ASCII.GetBytes(model.PadRight(8, '\0'));
            for (int i = 0; i < 8; i += 2)
            {
                table.registers[1287 + i / 2] = (ushort)(ascii[i] | (ascii[i + 1] << 8));
            }
            return table;
        }

        public ushort[] read(string kind, ushort start, ushort count)
        {
            requests.Add(kind + " " + start + " x " + count);
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
            {
                if (!registers.TryGetValue(start + i, out values[i]))
                {
                    throw new IOException("Modbus exception 2 for address " + (start + i));
                }
            }
            return values;
        }

        public void write(ushort start, ushort[] values)
        {
            requests.Add("write " + start + " = " + string.Join(" ", values));
            for (int i = 0; i < values.Length; i++)
            {
                registers[start + i] = values[i];
            }
        }
    }
}
