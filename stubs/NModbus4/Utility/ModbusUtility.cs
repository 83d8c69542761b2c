// Stand-in for the NModbus4 package, which no package registry here serves: the CRC-16 that
// Modbus RTU frames end with. Written from what ModbusReader.ModbusImpl needs, nothing more.
namespace Modbus.Utility
{
    public static class ModbusUtility
    {
        /// <summary>
        /// CRC-16/MODBUS (polynomial 0xA001 reflected, start 0xFFFF) of the first count bytes.
        /// The frame carries it low byte first.
        /// </summary>
        public static ushort CalculateCrc(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    bool lsb = (crc & 1) != 0;
                    crc >>= 1;
                    if (lsb)
                    {
                        crc ^= 0xA001;
                    }
                }
            }
            return crc;
        }
    }
}
