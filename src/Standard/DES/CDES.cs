using System;
using System.Security.Cryptography;
using System.Text;

namespace CALROREX.Standard.DES
{
    /// <summary>
    /// Einfache Verschluesselung von Kennwoertern, e.g. the database password in Server.ini: DES
    /// in CBC mode with PKCS7 padding, stored as a hex string (upper or lower case). The text is
    /// Windows-1252.
    /// </summary>
    public class CDES
    {
        private static readonly byte[] s_Key = { 0x4B, 0x2E, 0x91, 0xD3, 0x68, 0xA7, 0x1C, 0xF5 };
        private static readonly byte[] s_IV = { 0x73, 0x05, 0xBA, 0x3F, 0xE2, 0x59, 0x8D, 0x16 };

        /// <summary>
        /// Gives "" for input that is not a whole number of hex-encoded DES blocks or whose
        /// padding is wrong.
        /// </summary>
        public string DecodeToString(string sEncoded)
        {
            if (string.IsNullOrEmpty(sEncoded) || sEncoded.Length % 16 != 0)
                return "";

            byte[] data = new byte[sEncoded.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                int nHigh = HexValue(sEncoded[2 * i]), nLow = HexValue(sEncoded[2 * i + 1]);
                if (nHigh < 0 || nLow < 0)
                    return "";
                data[i] = (byte)((nHigh << 4) | nLow);
            }

            try
            {
                using (System.Security.Cryptography.DES des = System.Security.Cryptography.DES.Create())
                {
                    des.Mode = CipherMode.CBC;
                    des.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform decryptor = des.CreateDecryptor(s_Key, s_IV))
                    {
                        byte[] plain = decryptor.TransformFinalBlock(data, 0, data.Length);
                        return Encoding.GetEncoding(1252).GetString(plain);
                    }
                }
            }
            catch (CryptographicException)
            {
                return "";
            }
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            return -1;
        }
    }
}
