/*
 * Tests the zip64 end of central directory locator reader on a 20-byte buffer, reading the
 * signature first as Program's record walk does.
 */
using System.IO;
using Xunit;
using ZipReader.ZipHeaders;

namespace ZipReader.Tests
{
    public class Zip64EndOfCentralDirectoryLocatorTests
    {
        [Fact]
        public void ReadsTheBodyAfterTheSignature()
        {
            // A 4-byte signature, then 16 bytes of body: a 4-byte field, an 8-byte field and
            // another 4-byte field.
            byte[] locator =
            {
                0x50, 0x4B, 0x06, 0x07,
                0x01, 0x00, 0x00, 0x00,
                0x10, 0x32, 0x54, 0x76, 0x98, 0xBA, 0xDC, 0x0E,
                0x02, 0x00, 0x00, 0x00,
            };
            using (BinaryReader br = new BinaryReader(new MemoryStream(locator)))
            {
                Assert.Equal(Zip64EndOfCentralDirectoryLocator.Signature, br.ReadUInt32());

                string output = ConsoleOutput.Capture(() => new Zip64EndOfCentralDirectoryLocator().ReadFromFile(br));

                // Position 20 shows the whole body was read.
                Assert.Equal(20, br.BaseStream.Position);
                // Each printed line gives the field's offset, its raw bytes and its value.
                Assert.Contains("00000004 : 01 00 00 00 : number of the disk with the start of the zip64 end of central directory 1", output);
                Assert.Contains("00000008 : 10 32 54 76 98 BA DC 0E : relative offset of the zip64 end of central directory record EDCBA9876543210", output);
                Assert.Contains("00000010 : 02 00 00 00 : total number of disks 2", output);
            }
        }
    }
}
