/*
 * Tests for ExtraField.ReadExtraField, built from raw extra-field blocks and checked through its
 * public fields and the text it prints. Each block is built by Block, and Read feeds it in with
 * the fixed header name while ConsoleOutput.Capture collects the printed lines. The tests cover
 * zip64 sizes, three timestamp formats, the Unicode path block, the reset of fields between calls,
 * and how blocks after a badly read one are still found.
 */
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace ZipReader.Tests
{
    public class ExtraFieldTests
    {
        // The header name "123456789", whose CRC-32 is 0xCBF43926.
        static readonly byte[] Name = Encoding.ASCII.GetBytes("123456789");

        /// <summary>
        /// Lays out one block as header id, body length and body, each id and length as two bytes;
        /// Block(0x0001, 8 bytes, 8 bytes) gives 20 bytes with a length of 16.
        /// </summary>
        static byte[] Block(ushort headerId, params byte[][] parts)
        {
            byte[] body = parts.SelectMany(part => part).ToArray();
            return BitConverter.GetBytes(headerId).Concat(BitConverter.GetBytes((ushort)body.Length)).Concat(body).ToArray();
        }

        /// <summary>
        /// A 0x7075 block: one version byte, then a CRC that ReadExtraField compares with the CRC
        /// of the header name, then the UTF-8 name.
        /// </summary>
        static byte[] UnicodePath(uint crc, string filename)
        {
            return Block(0x7075, new byte[] { 1 }, BitConverter.GetBytes(crc), Encoding.UTF8.GetBytes(filename));
        }

        /// <summary>
        /// Both sizes get the same value; 0xFFFFFFFF is what the zip64 tests pass so that the zip64
        /// block's 8-byte values are read.
        /// </summary>
        static string Read(ExtraField.ExtraField extraField, byte[] field, bool centralDir, uint sizes = 0, uint offset = 0)
        {
            return ConsoleOutput.Capture(() => extraField.ReadExtraField(field, Name, sizes, sizes, offset, centralDir));
        }

        static long Ticks(int year, int month, int day)
        {
            return new DateTime(year, month, day, 0, 0, 0, DateTimeKind.Utc).Ticks;
        }

        /// <summary>
        /// Seconds since the Unix epoch, narrowed to a 4-byte int as the timestamp blocks store
        /// them.
        /// </summary>
        static byte[] Unix(int year, int month, int day)
        {
            return BitConverter.GetBytes((int)new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero).ToUnixTimeSeconds());
        }

        [Fact]
        public void Zip64InTheCentralDirectoryReadsSizesAndOffset()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            // In the central directory, the values come in the order uncompressed size, compressed
            // size, local header offset.
            byte[] field = Block(0x0001, BitConverter.GetBytes(5000000000UL), BitConverter.GetBytes(4000000000UL), BitConverter.GetBytes(6000000000UL));

            string output = Read(extraField, field, true, 0xFFFFFFFF, 0xFFFFFFFF);

            Assert.True(extraField.isZip64);
            Assert.Equal(5000000000UL, extraField.zip64UnCompressedSize);
            Assert.Equal(4000000000UL, extraField.zip64CompressedSize);
            Assert.Equal(6000000000UL, extraField.zip64RelativeOffsetOfLocalHeader);
            Assert.DoesNotContain("Error reading extra data.", output);
        }

        [Fact]
        public void Zip64InALocalHeaderReadsNoOffset()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            // A local header gets only the two sizes, so the offset stays null even though the
            // offset argument is 0xFFFFFFFF.
            byte[] field = Block(0x0001, BitConverter.GetBytes(5000000000UL), BitConverter.GetBytes(4000000000UL));

            string output = Read(extraField, field, false, 0xFFFFFFFF, 0xFFFFFFFF);

            Assert.Equal(5000000000UL, extraField.zip64UnCompressedSize);
            Assert.Equal(4000000000UL, extraField.zip64CompressedSize);
            Assert.Null(extraField.zip64RelativeOffsetOfLocalHeader);
            Assert.DoesNotContain("Error reading extra data.", output);
        }

        [Fact]
        public void NtfsTimesLandAsUtcTicks()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            // Four reserved bytes, then tag 1 with size 24, which holds three 8-byte FILETIMEs in
            // the order modified, accessed, created. Adding TicksPerDay moves each one by a day,
            // because FILETIME counts in the same 100 ns units as .NET ticks.
            byte[] field = Block(0x000A, new byte[4], BitConverter.GetBytes((short)1), BitConverter.GetBytes((short)24),
                BitConverter.GetBytes(132223104000000000L),
                BitConverter.GetBytes(132223104000000000L + TimeSpan.TicksPerDay),
                BitConverter.GetBytes(132223104000000000L + 2 * TimeSpan.TicksPerDay));

            Read(extraField, field, false);

            Assert.Equal(Ticks(2020, 1, 1), extraField.modifiedTime);
            Assert.Equal(Ticks(2020, 1, 2), extraField.accessedTime);
            Assert.Equal(Ticks(2020, 1, 3), extraField.createdTime);
        }

        [Fact]
        public void ExtendedTimestampReadsAllTimesLocallyAndOnlyModificationCentrally()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            byte[] local = Block(0x5455, new byte[] { 7 }, Unix(2021, 3, 1), Unix(2021, 3, 2), Unix(2021, 3, 3));

            Read(extraField, local, false);

            Assert.Equal(Ticks(2021, 3, 1), extraField.modifiedTime);
            Assert.Equal(Ticks(2021, 3, 2), extraField.accessedTime);
            Assert.Equal(Ticks(2021, 3, 3), extraField.createdTime);

            // Flag 7 still announces all three times, but a central header holds only the
            // modification time. Reusing the object shows that the access and creation times from
            // the local read are cleared.
            byte[] central = Block(0x5455, new byte[] { 7 }, Unix(2022, 4, 1));

            string output = Read(extraField, central, true);

            Assert.Equal(Ticks(2022, 4, 1), extraField.modifiedTime);
            Assert.Null(extraField.accessedTime);
            Assert.Null(extraField.createdTime);
            Assert.DoesNotContain("Error reading extra data.", output);
        }

        [Fact]
        public void UnixTimesReadAccessBeforeModification()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();

            // The 0x5855 body stores the access time first, so the May date ends up in
            // accessedTime.
            Read(extraField, Block(0x5855, Unix(2019, 5, 1), Unix(2019, 6, 1)), true);

            Assert.Equal(Ticks(2019, 5, 1), extraField.accessedTime);
            Assert.Equal(Ticks(2019, 6, 1), extraField.modifiedTime);
        }

        [Fact]
        public void UnicodePathWithAMatchingCrcSetsFilename()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();

            string output = Read(extraField, UnicodePath(0xCBF43926, "grüße.txt"), true);

            Assert.Equal("grüße.txt", extraField.filename);
            Assert.Contains("file name \"grüße.txt\" (Unicode)", output);
            Assert.DoesNotContain("Error reading extra data.", output);
        }

        [Fact]
        public void UnicodePathWithAnotherCrcIsNotRead()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();

            // This CRC is one higher than the header name's CRC, so the path is skipped and the
            // error line is printed.
            string output = Read(extraField, UnicodePath(0xCBF43927, "grüße.txt"), true);

            Assert.Null(extraField.filename);
            Assert.Contains("Error reading extra data.", output);
        }

        [Fact]
        public void ValuesDoNotLeakIntoTheNextEntry()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            // The first call sets filename and both zip64 sizes; the second call's block holds
            // neither, so all three must be null again.
            Read(extraField, UnicodePath(0xCBF43926, "a.txt").Concat(Block(0x0001, new byte[8], new byte[8])).ToArray(), false, 0xFFFFFFFF);
            Assert.Equal("a.txt", extraField.filename);

            Read(extraField, Block(0x5855, Unix(2019, 5, 1), Unix(2019, 6, 1)), false);

            Assert.Null(extraField.filename);
            Assert.Null(extraField.zip64UnCompressedSize);
            Assert.Null(extraField.zip64CompressedSize);
        }

        [Fact]
        public void AShortReadBlockDoesNotShiftTheNextOne()
        {
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();
            // This 0x5855 body is 12 bytes, four more than the two times. The error line is
            // printed, yet the Unicode path after it is still found, which shows the next block
            // starts at the declared length.
            byte[] field = Block(0x5855, Unix(2019, 5, 1), Unix(2019, 6, 1), new byte[] { 0xE8, 0x03, 0xE8, 0x03 })
                .Concat(UnicodePath(0xCBF43926, "grüße.txt")).ToArray();

            string output = Read(extraField, field, false);

            Assert.Contains("Error reading extra data.", output);
            Assert.Equal("grüße.txt", extraField.filename);
        }
    }
}
