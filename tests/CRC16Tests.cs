/*
 * 0x31C3 is the standard XModem check value for "123456789". The padding shows that only
 * index..index+len is hashed.
 */
using System.Text;
using Xunit;

namespace MP_IMAGE_TOOL.Tests
{
    public class CRC16Tests
    {
        [Fact]
        public void GivesTheXModemCheckValueOverTheRangeFromIndex()
        {
            byte[] buf = Encoding.ASCII.GetBytes("xx123456789y");
            Assert.Equal(0x31C3, CRC16.CRC16_ccitt(buf, 2, 9));
        }
    }
}
