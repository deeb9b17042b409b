/*
 * Computes the Modbus CRC-16. Each byte is XORed into the low end of a register that starts at
 * 0xFFFF, followed by eight right shifts that apply 0xA001 whenever the dropped bit is 1. The
 * instance form stores the CRC of a whole array, and both byte forms return it low byte first.
 */
namespace Argo.Checksums
{
    /// <summary>CRC-16/MODBUS (начало 0xFFFF, отраженный полином 0xA001), младший байт первым.</summary>
    public class ModbusCRC16
    {
        private readonly ushort _crc;

        public ModbusCRC16(byte[] data)
        {
            _crc = Calc(data, 0, data.Length);
        }

        public byte[] getResultBytes()
        {
            return new byte[] { (byte)_crc, (byte)(_crc >> 8) };
        }

        public static byte[] Compute(byte[] data, int start, int count)
        {
            ushort crc = Calc(data, start, count);
            return new byte[] { (byte)crc, (byte)(crc >> 8) };
        }

        public static ushort Calc(byte[] data, int start, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int b = 0; b < 8; b++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}
