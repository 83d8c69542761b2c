using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Common;
using Common.com485;
using Common.model;
using SupportServerStandIn;
using UserMeta;
using Xunit;

namespace UserHost.Tests
{
    public class RemoteSupportTests
    {
        /// <summary>
        /// Routes to a RegisterTable the same way ReaderHarness does; the last constructor
        /// argument, 4711, is the first thing the session sends.
        /// </summary>
        private class SlaveHarness : WebSocketModbusSlave
        {
            private readonly RegisterTable table;

            public SlaveHarness(RegisterTable table)
                : base("harness", 9600, new SensorModel(), 1, UserFields.modbusMap, UserFields.logicalMap, UserFields.sortingMap, 4711)
            {
                this.table = table;
            }

            public void serve() { serveRemoteSession(); }

            protected override ushort[] ReadHoldingRegisters(ushort address, ushort modbusAddr, ushort len) { return table.read("holding", modbusAddr, len); }
            protected override ushort[] ReadInputRegisters(ushort address, ushort modbusAddr, ushort len) { return table.read("input", modbusAddr, len); }
            protected override void WriteSingleRegister(ushort modbusAddr, ushort modbusReg, ushort value) { table.write(modbusReg, new ushort[] { value }); }
            protected override void WriteMultipleRegisters(ushort modbusAddr, ushort modbusReg, ushort[] arr) { table.write(modbusReg, arr); }
        }

        [Fact]
        public void theSessionAnswersRequestsFromTheDetectorAndRefusalsWithAnException()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string saved = UserSettings.Default.RemoteSupportServer;
            UserSettings.Default.RemoteSupportServer = "ws://localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            RegisterTable table = RegisterTable.detector("F100.02A", 1);
            SlaveHarness slave = new SlaveHarness(table);
            Thread session = new Thread(slave.serve);
            try
            {
                session.Start();
                RemoteSession remote = new RemoteSession(listener);

                Assert.Equal("4711", Encoding.ASCII.GetString(remote.Receive()));
                Assert.True(WebSocketModbusSlave.isConnectedToRemote());
                // Function 3, start 100, count 2: the reply is byte count 4, then registers 100
                // and 101, high byte first, holding 5 and 0.
                Assert.Equal(new byte[] { 3, 4, 0, 5, 0, 0 }, remote.Exchange(new byte[] { 3, 0, 100, 0, 2 }));
                // Function 4 at 0x0503, which is 1283, reads one register holding 23.
                Assert.Equal(new byte[] { 4, 2, 0, 23 }, remote.Exchange(new byte[] { 4, 0x05, 0x03, 0, 1 }));
                // Function 16 writes 7 and 8 to registers 101 and 102; the reply echoes the start
                // and the count.
                Assert.Equal(new byte[] { 16, 0, 101, 0, 2 }, remote.Exchange(new byte[] { 16, 0, 101, 0, 2, 4, 0, 7, 0, 8 }));
                Assert.Equal(7, table.registers[101]);
                Assert.Equal(8, table.registers[102]);
                Assert.Equal(new byte[] { 6, 0, 100, 0, 9 }, remote.Exchange(new byte[] { 6, 0, 100, 0, 9 }));
                Assert.Equal(9, table.registers[100]);
                // Register 200 is not in the table, so its read throws. The reply is the function
                // code with its high bit set, 0x83, followed by exception code 4.
                Assert.Equal(new byte[] { 0x83, 4 }, remote.Exchange(new byte[] { 3, 0, 200, 0, 1 }));
                // Function 5 is not served, so the reply is 0x85 with exception code 1.
                Assert.Equal(new byte[] { 0x85, 1 }, remote.Exchange(new byte[] { 5, 0, 100, 0xFF, 0 }));

                slave.close();
                // close ends serveRemoteSession within five seconds and clears the static
                // connected flag.
                Assert.True(session.Join(5000));
                Assert.False(WebSocketModbusSlave.isConnectedToRemote());
                remote.Close();
            }
            finally
            {
                UserSettings.Default.RemoteSupportServer = saved;
                listener.Stop();
            }
        }
    }
}
