/*
 * Mirrors the MySQL column type codes, which fit in one byte: 0x00 to 0x10 for the basic types and
 * 0xf6 to 0xff for the newer and large types.
 */
using System;

namespace CALROREX.Database
{
    namespace MySQL
    {
        public enum eMySQLTypes : uint
        {
            Decimal = 0x00,
            Tiny = 0x01,
            Short = 0x02,
            Long = 0x03,
            Float = 0x04,
            Double = 0x05,
            Null = 0x06,
            Timestamp = 0x07,
            Longlong = 0x08,
            Int24 = 0x09,
            Date = 0x0a,
            Time = 0x0b,
            Datetime = 0x0c,
            Year = 0x0d,
            Newdate = 0x0e,
            Varchar = 0x0f,
            Bit = 0x10,
            Newdecimal = 0xf6,
            Enum = 0xf7,
            Set = 0xf8,
            Tiny_blob = 0xf9,
            Medium_blob = 0xfa,
            Long_blob = 0xfb,
            Blob = 0xfc,
            Var_string = 0xfd,
            String = 0xfe,
            Geometry = 0xff,
            /// <summary>
            /// 999 lies outside the one-byte range, so no real type code can equal it.
            /// </summary>
            Unknown = 999
        }
    }
}
