using System;
using System.IO;

namespace ZipReader
{
    public static class Utils
    {
        // The position column: the reader's current offset in its stream.
        public static string Str(BinaryReader br)
        {
            return br.BaseStream.Position.ToString("X8");
        }

        // The raw bytes column: upper-case hex, one space between bytes.
        public static string Str(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }

        // NTFS FILETIME (100 ns units since 1601-01-01 UTC) to .NET UTC ticks.
        public static long UtcTicksFromNtfsDateTime(long ntfsDateTime)
        {
            return DateTime.FromFileTimeUtc(ntfsDateTime).Ticks;
        }

        // Unix seconds since 1970-01-01 UTC to .NET UTC ticks.
        public static long UtcTicksFromUnixDateTime(int unixDateTime)
        {
            return DateTime.UnixEpoch.AddSeconds(unixDateTime).Ticks;
        }
    }
}
