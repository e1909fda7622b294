using System.Text;

namespace Integration.CarteiraDigital
{
    /// <summary>
    /// CRC16-CCITT checksum that ends an instant-payment payload: polynomial 0x1021, start value
    /// 0xFFFF, over the UTF-8 bytes, written as four upper-case hex digits.
    /// </summary>
    public static class Crc16
    {
        public static string ComputeCRC(string texto)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(texto))
            {
                crc ^= (ushort)(b << 8);
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }

            return crc.ToString("X4");
        }
    }
}
