// Stand-in for the NModbus4 package, which no package registry here serves: a Modbus RTU master
// with the calls ModbusReader.ModbusImpl makes (functions 3, 4, 6 and 16).
using System;
using System.IO;
using System.IO.Ports;
using Modbus.IO;

namespace Modbus.Device
{
    /// <summary>
    /// NModbus4's interface also carries the coil and discrete-input calls and is disposable; only
    /// the register calls are here.
    /// </summary>
    public interface IModbusSerialMaster
    {
        ModbusSerialTransport Transport { get; }
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// There are no retries here: where NModbus4's transport retries a failed request, a timeout or
    /// bad reply throws at once. A slave exception reply surfaces as IOException, not as NModbus4's
    /// SlaveException.
    /// </summary>
    public class ModbusSerialMaster : IModbusSerialMaster
    {
        public ModbusSerialTransport Transport { get; private set; }

        private ModbusSerialMaster(ModbusSerialTransport transport)
        {
            Transport = transport;
        }

        /// <summary>
        /// A master speaking RTU over a port the caller has opened.
        /// </summary>
        public static ModbusSerialMaster CreateRtu(SerialPort port)
        {
            return new ModbusSerialMaster(new ModbusSerialTransport(port));
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(3, slaveAddress, startAddress, numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ReadRegisters(4, slaveAddress, startAddress, numberOfPoints);
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            byte[] pdu = { 6, High(registerAddress), Low(registerAddress), High(value), Low(value) };
            byte[] reply = Transport.SendRequest(slaveAddress, pdu);
            if (reply.Length != pdu.Length || reply[1] != pdu[1] || reply[2] != pdu[2] ||
                reply[3] != pdu[3] || reply[4] != pdu[4])
            {
                throw new IOException("Modbus write reply does not echo the request");
            }
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[6 + data.Length * 2];
            pdu[0] = 16;
            pdu[1] = High(startAddress);
            pdu[2] = Low(startAddress);
            pdu[3] = High((ushort)data.Length);
            pdu[4] = Low((ushort)data.Length);
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + i * 2] = High(data[i]);
                pdu[7 + i * 2] = Low(data[i]);
            }
            byte[] reply = Transport.SendRequest(slaveAddress, pdu);
            if (reply.Length != 5 || reply[1] != pdu[1] || reply[2] != pdu[2] ||
                reply[3] != pdu[3] || reply[4] != pdu[4])
            {
                throw new IOException("Modbus write reply does not match the request");
            }
        }

        private ushort[] ReadRegisters(byte function, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] pdu = { function, High(startAddress), Low(startAddress), High(numberOfPoints), Low(numberOfPoints) };
            byte[] reply = Transport.SendRequest(slaveAddress, pdu);
            if (reply[1] != numberOfPoints * 2)
            {
                throw new IOException("Modbus reply holds " + reply[1] + " bytes for " + numberOfPoints + " registers");
            }
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
            {
                registers[i] = (ushort)((reply[2 + i * 2] << 8) | reply[3 + i * 2]);
            }
            return registers;
        }

        private static byte High(ushort value)
        {
            return (byte)(value >> 8);
        }

        private static byte Low(ushort value)
        {
            return (byte)(value & 0xFF);
        }
    }
}
