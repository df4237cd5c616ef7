namespace ZipReader
{
    // The CRC-32 that zip uses: reflected polynomial 0xEDB88320, register starting at 0xFFFFFFFF,
    // result the complement of the register.
    public class CRC
    {
        private uint register = 0xFFFFFFFF;

        public uint Crc32ResultU
        {
            get { return ~register; }
        }

        public void SlurpBlock(byte[] block, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                register ^= block[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    register = (register & 1) != 0 ? (register >> 1) ^ 0xEDB88320 : register >> 1;
                }
            }
        }
    }
}
