using System;
using System.IO;
using System.Text;
using ZipReader.ZipHeaders;
using static ZipReader.Utils;

namespace ZipReader.Example
{
    class Program
    {
        const uint LocalFileHeaderSignature = 0x04034b50;
        const uint CentralDirectoryHeaderSignature = 0x02014b50;
        const uint Zip64EndOfCentralDirectoryRecordSignature = 0x06064b50;

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: dotnet run --project example -- FILE.zip");
                return;
            }

            // One ExtraField for all entries, as its fields are reset on each call.
            ExtraField.ExtraField extraField = new ExtraField.ExtraField();

            using (BinaryReader br = new BinaryReader(File.OpenRead(args[0])))
            {
                // Records are walked in file order by their 4-byte signatures; the end of central
                // directory record, or anything else, ends the walk.
                while (br.BaseStream.Position <= br.BaseStream.Length - 4)
                {
                    string position = Str(br);
                    byte[] signature = br.ReadBytes(4);
                    uint id = BitConverter.ToUInt32(signature);

                    if (id == LocalFileHeaderSignature || id == CentralDirectoryHeaderSignature)
                    {
                        bool centralDir = id == CentralDirectoryHeaderSignature;
                        // Versions, flags, method, time, date and CRC-32; a central directory
                        // header also holds the version made by.
                        br.ReadBytes(centralDir ? 16 : 14);
                        uint compressedSize = br.ReadUInt32();
                        uint uncompressedSize = br.ReadUInt32();
                        ushort nameLength = br.ReadUInt16();
                        ushort extraLength = br.ReadUInt16();
                        ushort commentLength = 0;
                        uint relativeOffsetOfLocalHeader = 0;
                        if (centralDir)
                        {
                            commentLength = br.ReadUInt16();
                            // Disk number start, internal and external attributes.
                            br.ReadBytes(8);
                            relativeOffsetOfLocalHeader = br.ReadUInt32();
                        }
                        byte[] name = br.ReadBytes(nameLength);

                        extraField.ReadExtraField(br.ReadBytes(extraLength), name, uncompressedSize, compressedSize, relativeOffsetOfLocalHeader, centralDir);
                        Console.WriteLine($"{position} : {Str(signature)} : {(centralDir ? "central directory header" : "local file header")} \"{extraField.filename ?? Encoding.UTF8.GetString(name)}\"");

                        // A local header is followed by its compressed data, a central directory
                        // header by its comment.
                        long skip = centralDir ? commentLength : compressedSize == 0xFFFFFFFF ? (long)extraField.zip64CompressedSize!.Value : compressedSize;
                        br.BaseStream.Seek(skip, SeekOrigin.Current);
                    }
                    else if (id == Zip64EndOfCentralDirectoryRecordSignature)
                    {
                        br.BaseStream.Seek((long)br.ReadUInt64(), SeekOrigin.Current);
                    }
                    else if (id == Zip64EndOfCentralDirectoryLocator.Signature)
                    {
                        new Zip64EndOfCentralDirectoryLocator().ReadFromFile(br);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }
    }
}
