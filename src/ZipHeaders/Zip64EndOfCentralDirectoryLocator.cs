/*
 * Reads the ZIP64 end of central directory locator fields that follow its signature, printing the
 * disk number, the offset of the zip64 end record and the disk count, without keeping any values;
 * it always returns true.
 */
using System;
using System.IO;
using static ZipReader.Utils;

namespace ZipReader.ZipHeaders
{
    public class Zip64EndOfCentralDirectoryLocator
    {
        public const uint Signature = 0x07064b50;

        public bool ReadFromFile(BinaryReader br)
        {
            byte[] tmp;
            Console.WriteLine($"{Str(br)} : {Str(tmp = br.ReadBytes(4))} : number of the disk with the start of the zip64 end of central directory {BitConverter.ToUInt32(tmp)}" );
            Console.WriteLine($"{Str(br)} : {Str(tmp = br.ReadBytes(8))} : relative offset of the zip64 end of central directory record {BitConverter.ToUInt64(tmp):X}");
            Console.WriteLine($"{Str(br)} : {Str(tmp = br.ReadBytes(4))} : total number of disks {BitConverter.ToUInt32(tmp)}");

            return true;
        }
    }
}
