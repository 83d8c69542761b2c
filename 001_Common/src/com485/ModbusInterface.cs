namespace Common.com485
{
    /// <summary>
    /// The Modbus calls a reader makes on the line. The forms without a slave address use the
    /// address the implementation was made for.
    /// </summary>
    public interface ModbusInterface
    {
        void WriteSingleRegister(ushort modbusAddr, ushort value);

        void WriteSingleRegister(ushort addr, ushort modbusAddr, ushort value);

        void WriteMultipleRegisters(ushort modbusAddr, ushort[] arr);

        void WriteMultipleRegisters(ushort addr, ushort modbusAddr, ushort[] arr);

        ushort[] ReadHoldingRegisters(ushort addr, ushort modbusAddr, ushort len);

        ushort[] ReadInputRegisters(ushort addr, ushort modbusAddr, ushort len);
    }
}
