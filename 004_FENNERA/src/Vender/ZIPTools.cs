/*
 * Computes CRC-32 checksums with the reflected 0xEDB88320 polynomial through a 256-entry lookup
 * table. It also converts between DateTime and the packed MS-DOS date and time format used in ZIP
 * headers.
 */
using System;

namespace FENNERA.Vender
{
    public static class ZipCrc32
    {
        private static uint[] CrcTable;

        static ZipCrc32()
        {
            CrcTable = new uint[256];
            for (int n = 0; n < CrcTable.Length; n++)
            {
                uint c = (uint)n;
                for (int k = 0; k < 8; k++)
                {
                    if ((c & 1) != 0)
                    {
                        c = 0xEDB88320 ^ (c >> 1);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }

                CrcTable[n] = c;
            }

        }

        /// <summary>
        /// No inversion is applied, so the caller provides the starting value and any final XOR;
        /// count must not exceed the buffer length.
        /// </summary>
        public static uint UpdateCRC(uint init, byte[] buffer, int count)
        {
            uint crc_value = init;

            for (uint i = 0; i < count; i++)
            {
                crc_value = CrcTable[(int)(crc_value ^ buffer[i]) & 0xFF] ^ (crc_value >> 8);
            }

            return crc_value;
        }
    }

    public static class ZipDate
    {
        /// <summary>
        /// Seconds are halved to fit five bits, so 59 seconds is stored as 29 and read back as 58.
        /// </summary>
        public static uint DateTimeToDosTime(DateTime dt)
        {
            return (uint)(
              dt.Second / 2 | dt.Minute << 5 | dt.Hour << 11 |
              dt.Day << 16 | dt.Month << 21 | (dt.Year - 1980) << 25);
        }

        public static DateTime? DosTimeToDateTime(uint dt)
        {
            int year = (int)(dt >> 25) + 1980;
            int month = (int)(dt >> 21) & 15;
            int day = (int)(dt >> 16) & 31;
            int hour = (int)(dt >> 11) & 31;
            int minute = (int)(dt >> 5) & 63;
            int second = (int)(dt & 31) * 2;

            // A month or day of zero, or a year field of 2107, returns the current time; other
            // invalid fields such as month 13 make the DateTime constructor throw.
            if (month == 0 || day == 0 || year >= 2107)
            {
                return DateTime.Now;
            }

            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}
