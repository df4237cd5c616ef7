/*
 * Parses one ZIP extra-field byte array block by block, printing each field's bytes and decoded
 * value to the console and storing the values it recognizes in public fields. Each block has a
 * 2-byte header id and a 2-byte data size, and the id selects how the data is read: zip64 sizes,
 * NTFS or Unix timestamps, or a Unicode file name. The caller passes the entry's 32-bit header
 * values, and any equal to 0xFFFFFFFF decide which zip64 values are read. Results are cleared at
 * the start of every call, so they must be read before the next entry is parsed.
 */
using System;
using System.IO;
using System.Text;

namespace ZipReader.ExtraField
{
    public class ExtraField
    {
        /// <summary>
        /// Set when a 0x0001 block is present, even if none of its 64-bit values were read.
        /// </summary>
        public bool isZip64;

        /// <summary>
        /// Times are tick counts from the Utils converters, passed straight to new DateTime(ticks);
        /// they stay null when no block supplied them.
        /// </summary>
        public long? modifiedTime = null;
        public long? accessedTime = null;
        public long? createdTime = null;

        /// <summary>
        /// Each zip64 value is set only when the matching 32-bit header field was 0xFFFFFFFF.
        /// </summary>
        public ulong? zip64UnCompressedSize = null;
        public ulong? zip64CompressedSize = null;
        public ulong? zip64RelativeOffsetOfLocalHeader = null;

        /// <summary>
        /// Filled only from a 0x7075 block whose stored CRC matches the raw header file name.
        /// </summary>
        public string? filename = null;

        /// <summary>
        /// bFilename is the raw header name used for the Unicode-path CRC check, and centralDir
        /// tells whether the caller is reading a central directory entry, which changes what zip64
        /// and 0x5455 blocks contain. The shown code returns true in every case.
        /// </summary>
        public bool ReadExtraField(byte[] extraField, byte[] bFilename, uint UnCompressedSize, uint compressedSize, uint relativeOffsetOfLocalHeader, bool centralDir)
        {
            Console.WriteLine("---- Extra Field Data ------------");

            using (MemoryStream ms = new MemoryStream(extraField, false))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int extraFieldLength = extraField.Length;

                    // Reset per call so that values from a previous entry do not leak into this
                    // one.
                    isZip64 = false;
                    modifiedTime = null;
                    accessedTime = null;
                    createdTime = null;
                    zip64UnCompressedSize = null;
                    zip64CompressedSize = null;
                    zip64RelativeOffsetOfLocalHeader = null;
                    filename = null;

                    // A block needs at least 4 bytes for its id and size: with a 9-byte array
                    // blocks may start at positions 0 to 5, and trailing bytes shorter than a
                    // header are ignored. An empty or 1 to 3 byte array runs no iterations.
                    while (ms.Position <= extraFieldLength - 4)
                    {
                        byte[] extra;
                        ushort headerId;
                        ushort dSize;
                        // The id and size are assigned inside the interpolated strings, so these
                        // print lines also do the parsing and cannot be removed on their own.
                        Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(2))} : type {(headerId = BitConverter.ToUInt16(extra))}");
                        Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(2))} : block length {(dSize = BitConverter.ToUInt16(extra))}");

                        // Start of the block data, used after the switch to jump to the next block
                        // whatever each case read.
                        long extraStartPos = ms.Position;

                        switch (headerId)
                        {
                            // The present values come in the fixed order uncompressed, compressed,
                            // offset, each only if its header field overflowed, so the three
                            // checks must keep this order. If only compressedSize is 0xFFFFFFFF,
                            // the first 8 data bytes are the compressed size. The offset is read
                            // only for central directory entries.
                            case 0x0001:
                                isZip64 = true;
                                if (UnCompressedSize == 0xFFFFFFFF)
                                {
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : zip64 uncompressed size {(zip64UnCompressedSize = BitConverter.ToUInt64(extra))}");
                                }
                                if (compressedSize == 0xFFFFFFFF)
                                {
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : zip64 compressed size {(zip64CompressedSize = BitConverter.ToUInt64(extra))}");
                                }
                                if (centralDir && relativeOffsetOfLocalHeader == 0xFFFFFFFF)
                                {
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : zip64 relative offset of local header {(zip64RelativeOffsetOfLocalHeader = BitConverter.ToUInt64(extra))}");
                                }
                                break;
                            case 0x0007:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            // Layout is 4 reserved bytes followed by tag and size pairs. Only a
                            // first attribute with tag 1 and size 24 is decoded, as three 8-byte
                            // NTFS times; any other attribute is skipped by the repositioning
                            // after the switch.
                            case 0x000A:
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : reserved for future use {BitConverter.ToInt32(extra)}");
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(2))} : NTFS attrubite tag value 1 {BitConverter.ToInt16(extra)}");
                                Int16 tag1 = BitConverter.ToInt16(extra);
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(2))} : size of attribute {BitConverter.ToInt16(extra)}");
                                Int32 t1Size = BitConverter.ToInt16(extra);
                                if (tag1 == 1 && t1Size == 24)
                                {
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : 64-bit NTFS file last modififcation time {(modifiedTime = Utils.UtcTicksFromNtfsDateTime(BitConverter.ToInt64(extra)))}");
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : 64-bit NTFS file last access time {(accessedTime = Utils.UtcTicksFromNtfsDateTime(BitConverter.ToInt64(extra)))}");
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(8))} : 64-bit NTFS file creation time {(createdTime = Utils.UtcTicksFromNtfsDateTime(BitConverter.ToInt64(extra)))}");
                                    // These casts rely on the three times having just been
                                    // assigned above.
                                    Console.WriteLine("modtime = " + new DateTime((long)modifiedTime).ToString());
                                    Console.WriteLine("Acctime = " + new DateTime((long)accessedTime).ToString());
                                    Console.WriteLine("Cretime = " + new DateTime((long)createdTime).ToString());
                                }
                                break;
                            case 0x4453:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            case 0x4B46:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            // The flags byte says which times follow: bit 0 modification, bit 1
                            // access, bit 2 creation, each a 4-byte Unix time in that order. In a
                            // local header with flags 0x07 the data is 1 + 3 × 4 = 13 bytes.
                            case 0x5455:
                                byte flags;
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(1))} : flags {(flags = extra[0]):X2}");
                                if ((flags & 0b_0000_0001) == 1)
                                {
                                    Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : modification time {(modifiedTime = Utils.UtcTicksFromUnixDateTime(BitConverter.ToInt32(extra)))}");
                                    Console.WriteLine("Umodtime = " + new DateTime((long)modifiedTime).ToString());
                                }
                                // For a central directory entry only the modification time is
                                // read, and any other bytes are passed over by the repositioning
                                // after the switch.
                                if (centralDir == false)
                                {
                                    if ((flags & 0b_0000_0010) == 2)
                                    {
                                        Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : accessed time {(accessedTime = Utils.UtcTicksFromUnixDateTime(BitConverter.ToInt32(extra)))}");
                                        Console.WriteLine("Uacctime = " + new DateTime((long)accessedTime).ToString());
                                    }
                                    if ((flags & 0b_0000_0100) == 4)
                                    {
                                        Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : creation time {(createdTime = Utils.UtcTicksFromUnixDateTime(BitConverter.ToInt32(extra)))}");
                                        Console.WriteLine("Ucretime = " + new DateTime((long)createdTime).ToString());
                                    }
                                }
                                break;
                            // This block holds the access time before the modification time, the
                            // reverse of 0x5455.
                            case 0x5855:
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : accessed time {(accessedTime = Utils.UtcTicksFromUnixDateTime(BitConverter.ToInt32(extra)))}");
                                Console.WriteLine("Uacctime = " + new DateTime((long)accessedTime).ToString());
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : modification time {(modifiedTime = Utils.UtcTicksFromUnixDateTime(BitConverter.ToInt32(extra)))}");
                                Console.WriteLine("Umodtime = " + new DateTime((long)modifiedTime).ToString());
                                break;
                            // Data is a 1-byte version, the 4-byte CRC-32 of the header file name
                            // bytes, then the UTF-8 name filling the rest of the block.
                            case 0x7075:
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(1))} : version {extra[0]:X2}");
                                Console.WriteLine($"{Utils.Str(br)} : {Utils.Str(extra = br.ReadBytes(4))} : filename crc {BitConverter.ToUInt32(extra):x8}");
                                uint storedCrc = BitConverter.ToUInt32(extra);

                                CRC crc = new CRC();
                                crc.SlurpBlock(bFilename, 0, bFilename.Length);
                                uint filenameCrc = crc.Crc32ResultU;

                                // On a mismatch the name bytes are left unread, filename stays
                                // null, and the block is skipped by the repositioning below.
                                if (storedCrc == filenameCrc)
                                {
                                    // The 5 bytes are the version and CRC already read, so a
                                    // 17-byte block holds a 12-byte name.
                                    int size = dSize - 5;
                                    Console.Write(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(size)) + " : file name ");
                                    filename = Encoding.UTF8.GetString(extra);
                                    Console.WriteLine( "\"" + filename + "\" (Unicode)");
                                }
                                break;
                            case 0x7855:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            case 0x7875:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            case 0xE57A:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                            // The listed unused ids and any unknown id are handled alike: their
                            // dSize data bytes are read and printed without decoding.
                            default:
                                Console.WriteLine(Utils.Str(br) + " : " + Utils.Str(extra = br.ReadBytes(dSize)) + " : Unused");
                                break;
                        }
                        // A short or long read is reported, and reading goes on from the end of
                        // the block so that the following blocks are not shifted.
                        if (ms.Position != (extraStartPos + dSize))
                        {
                            Console.WriteLine("Error reading extra data.");
                            ms.Position = extraStartPos + dSize;
                        }
                    }
                    Console.WriteLine("----------------------------------");

                    // Bad block sizes only produce console messages, so the result is true for
                    // every input.
                    return true;
                }
            }
        }
    }
}
