/*
 * Checks that ModbusReader splits a long register read into requests of at most 124 registers and
 * joins the replies back in order. LineRecorder takes the place of the Modbus line. It logs each
 * read as "kind start x len" and fails the test on a length outside 1 to 125. It also gives each
 * register its own address as value, so the joined array shows whether every piece landed in
 * place. ChunkingReader only opens ModbusReader's reads to the test, passing 1 as the first
 * argument and using a fresh SensorModel.
 */
using System.Collections.Generic;
using Common.com485;
using Common.model;
using Xunit;

namespace UserHost.Tests
{
    public class ChunkedReadTests
    {
        /// <summary>
        /// The Modbus calls as they reach the line, each register holding its own address.
        /// </summary>
        private class LineRecorder : ModbusInterface
        {
            public readonly List<string> requests = new List<string>();

            public ushort[] ReadHoldingRegisters(ushort addr, ushort modbusAddr, ushort len) { return answer("holding", modbusAddr, len); }
            public ushort[] ReadInputRegisters(ushort addr, ushort modbusAddr, ushort len) { return answer("input", modbusAddr, len); }
            /// <summary>
            /// Writes do nothing and are not logged; only reads are under test here.
            /// </summary>
            public void WriteSingleRegister(ushort modbusAddr, ushort value) { }
            public void WriteSingleRegister(ushort addr, ushort modbusAddr, ushort value) { }
            public void WriteMultipleRegisters(ushort modbusAddr, ushort[] arr) { }
            public void WriteMultipleRegisters(ushort addr, ushort modbusAddr, ushort[] arr) { }

            private ushort[] answer(string kind, ushort start, ushort len)
            {
                requests.Add(kind + " " + start + " x " + len);
                // A master asks for 1 to 125 registers; a request outside that never ends well.
                Assert.InRange(len, 1, 125);
                ushort[] values = new ushort[len];
                for (int i = 0; i < len; i++)
                    values[i] = (ushort)(start + i);
                return values;
            }
        }

        private class ChunkingReader : ModbusReader
        {
            public ChunkingReader(ModbusInterface line) : base(line, new SensorModel()) { }
            public ushort[] holding(ushort start, ushort len) { return ReadHoldingRegisters(1, start, len); }
            public ushort[] input(ushort start, ushort len) { return ReadInputRegisters(1, start, len); }
        }

        [Fact]
        public void anExactMultipleOf124IsReadInRequestsOf124()
        {
            LineRecorder line = new LineRecorder();
            ChunkingReader reader = new ChunkingReader(line);

            ushort[] holding = reader.holding(1000, 248);
            ushort[] input = reader.input(2000, 300);

            // 248 is exactly 2 × 124, so the reads are two full requests with no empty third. 300
            // gives 124, 124 and the remaining 52, which starts at 2000 + 248 = 2248.
            Assert.Equal(new[] { "holding 1000 x 124", "holding 1124 x 124", "input 2000 x 124", "input 2124 x 124", "input 2248 x 52" }, line.requests);
            for (int i = 0; i < 248; i++)
                Assert.Equal(1000 + i, holding[i]);
            for (int i = 0; i < 300; i++)
                Assert.Equal(2000 + i, input[i]);
        }
    }
}
