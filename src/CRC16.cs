namespace MP_IMAGE_TOOL
{
    /// <summary>
    /// The XModem CRC-16: polynomial 0x1021, initial value 0, no reflection and no final xor.
    /// </summary>
    public static class CRC16
    {
        public static ushort CRC16_ccitt(byte[] buf, int index, int len)
        {
            ushort crc = 0;
            for (int i = index; i < index + len; i++)
            {
                crc ^= (ushort)(buf[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
                }
            }
            return crc;
        }
    }
}
