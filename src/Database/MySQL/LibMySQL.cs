/*
 * Declares the native calls into the MySQL client library and converts between .NET strings and
 * Windows-1252 bytes. Queries and escaped values are sent as bytes made by ToBytes, and text
 * coming back is read through FromBytes or FromPtr. This matches the latin1 connection character
 * set that the mysql_init wrapper sets. The wrappers adapt native widths: lengths pass as UIntPtr,
 * client flags as a pointer-sized unsigned value, and CLongSize gives the width of unsigned long
 * entries. Escaping works both with and without a connection handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Aufrufe der MySQL-Client-Bibliothek (libMySQL.dll).
    /// Text crosses as Windows-1252 bytes, as the ANSI marshaller hands it over on Windows; the
    /// connection character set is latin1, which MySQL defines as cp1252. The byte[] overloads
    /// map bytes 1:1. C's unsigned long is pointer-sized on Linux, 32 bits on Windows.
    /// </summary>
    internal static class LibMySQL
    {
        const string DLL = "libMySQL.dll";

        /// <summary>
        /// Werte wie in mysql.h (enum mysql_option)
        /// </summary>
        public enum eMysqlOptions
        {
            /// <summary>
            /// The values are numbered implicitly from 0 in declaration order, so the order must
            /// match the native enum; inserting a member shifts every later value.
            /// </summary>
            MYSQL_OPT_CONNECT_TIMEOUT,
            MYSQL_OPT_COMPRESS,
            MYSQL_OPT_NAMED_PIPE,
            MYSQL_INIT_COMMAND,
            MYSQL_READ_DEFAULT_FILE,
            MYSQL_READ_DEFAULT_GROUP,
            MYSQL_SET_CHARSET_DIR,
            MYSQL_SET_CHARSET_NAME,
            MYSQL_OPT_LOCAL_INFILE,
            MYSQL_OPT_PROTOCOL,
            MYSQL_SHARED_MEMORY_BASE_NAME,
            MYSQL_OPT_READ_TIMEOUT,
            MYSQL_OPT_WRITE_TIMEOUT,
            MYSQL_OPT_USE_RESULT,
            MYSQL_OPT_USE_REMOTE_CONNECTION,
            MYSQL_OPT_USE_EMBEDDED_CONNECTION,
            MYSQL_OPT_GUESS_CONNECTION,
            MYSQL_SET_CLIENT_IP,
            MYSQL_SECURE_AUTH,
            MYSQL_REPORT_DATA_TRUNCATION,
            MYSQL_OPT_RECONNECT,
            MYSQL_OPT_SSL_VERIFY_SERVER_CERT
        }

        /// <summary>
        /// Bytes of one C unsigned long, e.g. in the array of mysql_fetch_lengths.
        /// </summary>
        internal static readonly int CLongSize = Environment.OSVersion.Platform == PlatformID.Win32NT ? 4 : IntPtr.Size;

        #region Windows-1252
        // 0x80..0x9F of Windows-1252; the five unassigned codes map to themselves.
        const string Cp1252High = "\u20AC\u0081\u201A\u0192\u201E\u2026\u2020\u2021\u02C6\u2030\u0160\u2039\u0152\u008D\u017D\u008F" +
                                  "\u0090\u2018\u2019\u201C\u201D\u2022\u2013\u2014\u02DC\u2122\u0161\u203A\u0153\u009D\u017E\u0178";

        /// <summary>
        /// Text to Windows-1252 bytes. U+0080..U+009F stay 1:1, so bytes that came from a byte[]
        /// overload go back unchanged; characters outside the code page become '?'.
        /// </summary>
        internal static byte[] ToBytes(string s, int length)
        {
            // Converts exactly the first length chars of s, so length must not exceed s.Length;
            // one char always becomes one byte.
            byte[] b = new byte[length];
            for (int i = 0; i < length; i++)
            {
                char c = s[i];
                // A char below 0x100, including U+0080..U+009F, becomes the byte of the same
                // value, e.g. U+00FC becomes 0xFC.
                if (c < 0x100)
                    b[i] = (byte)c;
                else
                {
                    // Any other char is looked up in the table, and its position idx gives byte
                    // 0x80 + idx; a char not found becomes '?' (0x3F).
                    int idx = Cp1252High.IndexOf(c);
                    b[i] = (byte)(idx >= 0 ? 0x80 + idx : '?');
                }
            }
            return b;
        }

        internal static string FromBytes(byte[] b, int length, bool bOneToOne)
        {
            char[] c = new char[length];
            for (int i = 0; i < length; i++)
                c[i] = (bOneToOne || b[i] < 0x80 || b[i] >= 0xA0) ? (char)b[i] : Cp1252High[b[i] - 0x80];
            return new string(c);
        }

        internal static string FromPtr(IntPtr p, int length)
        {
            byte[] b = new byte[length];
            // Copies the given number of bytes, so this form does not stop at zero bytes inside
            // the data.
            Marshal.Copy(p, b, 0, length);
            return FromBytes(b, length, false);
        }

        internal static string FromPtr(IntPtr p)
        {
            int n = 0;
            // Counts bytes up to the terminating zero, so p must point to a zero-terminated
            // string.
            while (Marshal.ReadByte(p, n) != 0)
                n++;
            return FromPtr(p, n);
        }
        #endregion

        #region Verbindung
        [DllImport(DLL, EntryPoint = "mysql_init")]
        static extern IntPtr mysql_init_(IntPtr mysql);

        /// <summary>
        /// Sets the connection character set to latin1 right away, so text and escaped blobs
        /// round-trip as Windows-1252 bytes.
        /// </summary>
        public static IntPtr mysql_init(IntPtr mysql)
        {
            // The character set option is set on the new handle before any connect call uses it;
            // it is skipped when no handle is returned.
            IntPtr h = mysql_init_(mysql);
            if (h != IntPtr.Zero)
                mysql_options(h, eMysqlOptions.MYSQL_SET_CHARSET_NAME, "latin1");
            return h;
        }

        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern int mysql_options(IntPtr mysql, eMysqlOptions option, string arg);

        [DllImport(DLL, EntryPoint = "mysql_real_connect", CharSet = CharSet.Ansi)]
        static extern IntPtr mysql_real_connect_(IntPtr mysql, string host, string user, string passwd, string db, uint port, string unix_socket, UIntPtr client_flag);

        public static IntPtr mysql_real_connect(IntPtr mysql, string host, string user, string passwd, string db, int port, string unix_socket, int client_flag)
        {
            // The port is passed as unsigned, and the client flags are widened to a pointer-sized
            // unsigned value to match the native parameter.
            return mysql_real_connect_(mysql, host, user, passwd, db, (uint)port, unix_socket, (UIntPtr)(uint)client_flag);
        }

        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern byte mysql_change_user(IntPtr mysql, string user, string passwd, string db);

        [DllImport(DLL)]
        public static extern void mysql_close(IntPtr mysql);

        [DllImport(DLL)]
        public static extern int mysql_ping(IntPtr mysql);

        [DllImport(DLL)]
        public static extern int mysql_thread_id(IntPtr mysql);

        [DllImport(DLL)]
        public static extern uint mysql_thread_safe();

        [DllImport(DLL)]
        public static extern void mysql_server_end();

        [DllImport(DLL)]
        public static extern uint mysql_get_client_version();

        [DllImport(DLL)]
        public static extern IntPtr mysql_get_client_info();

        [DllImport(DLL)]
        public static extern IntPtr mysql_get_server_info(IntPtr mysql);

        [DllImport(DLL)]
        public static extern IntPtr mysql_get_host_info(IntPtr mysql);

        [DllImport(DLL)]
        public static extern IntPtr mysql_info(IntPtr mysql);

        [DllImport(DLL)]
        public static extern IntPtr mysql_stat(IntPtr mysql);

        [DllImport(DLL)]
        public static extern int mysql_errno(IntPtr mysql);

        [DllImport(DLL)]
        public static extern IntPtr mysql_error(IntPtr mysql);

        [DllImport(DLL)]
        public static extern long mysql_affected_rows(IntPtr mysql);

        [DllImport(DLL)]
        public static extern long mysql_insert_id(IntPtr mysql);
        #endregion

        #region Abfragen
        [DllImport(DLL, EntryPoint = "mysql_real_query")]
        static extern int mysql_real_query_(IntPtr mysql, byte[] query, UIntPtr length);

        public static int mysql_real_query(IntPtr mysql, string query, int length)
        {
            // Because ToBytes writes one byte per char, the char count equals the byte length
            // passed to the library.
            return mysql_real_query_(mysql, ToBytes(query, length), (UIntPtr)(uint)length);
        }

        [DllImport(DLL)]
        public static extern IntPtr mysql_store_result(IntPtr mysql);

        [DllImport(DLL)]
        public static extern IntPtr mysql_use_result(IntPtr mysql);

        [DllImport(DLL, CharSet = CharSet.Ansi)]
        public static extern IntPtr mysql_list_fields(IntPtr mysql, string table, string wild);

        [DllImport(DLL)]
        public static extern IntPtr mysql_fetch_row(IntPtr result);

        [DllImport(DLL)]
        public static extern IntPtr mysql_fetch_lengths(IntPtr result);

        [DllImport(DLL)]
        public static extern long mysql_num_rows(IntPtr result);

        [DllImport(DLL)]
        public static extern uint mysql_num_fields(IntPtr result);

        [DllImport(DLL)]
        public static extern IntPtr mysql_fetch_field_direct(IntPtr result, uint fieldnr);

        [DllImport(DLL)]
        public static extern void mysql_data_seek(IntPtr result, ulong offset);

        [DllImport(DLL)]
        public static extern void mysql_free_result(IntPtr result);
        #endregion

        #region Escape
        [DllImport(DLL, EntryPoint = "mysql_escape_string")]
        static extern UIntPtr mysql_escape_string_(byte[] to, byte[] from, UIntPtr length);

        [DllImport(DLL, EntryPoint = "mysql_real_escape_string")]
        static extern UIntPtr mysql_real_escape_string_(IntPtr mysql, byte[] to, byte[] from, UIntPtr length);

        /// <summary>
        /// libmariadb sets its default character set here (mysql_init calls it too), so
        /// mysql_escape_string needs it before any connection exists; later calls do nothing.
        /// </summary>
        [DllImport(DLL)]
        static extern int mysql_server_init(int argc, IntPtr argv, IntPtr groups);

        /// <summary>
        /// Escapes from into a 2n+1 byte buffer and fills the caller's builder with the result.
        /// </summary>
        static void Escape(IntPtr mysql, StringBuilder to, byte[] from, bool bOneToOne)
        {
            // In the worst case every byte is escaped to two bytes, plus a terminating zero, e.g.
            // 5 input bytes need an 11-byte buffer.
            byte[] buf = new byte[2 * from.Length + 1];
            UIntPtr n;
            if (mysql == IntPtr.Zero)
            {
                // Without a handle, mysql_escape_string is used, which does not depend on any
                // connection's character set; the else branch escapes according to the given
                // connection.
                mysql_server_init(0, IntPtr.Zero, IntPtr.Zero);
                n = mysql_escape_string_(buf, from, (UIntPtr)(uint)from.Length);
            }
            else
                n = mysql_real_escape_string_(mysql, buf, from, (UIntPtr)(uint)from.Length);
            // The builder is cleared before it is filled, so earlier content is replaced; the
            // returned count excludes the terminating zero.
            to.Length = 0;
            // bOneToOne is true for byte[] input, so each blob byte becomes the char of the same
            // value and ToBytes restores it unchanged.
            to.Append(FromBytes(buf, (int)n.ToUInt32(), bOneToOne));
        }

        public static void mysql_escape_string(StringBuilder to, string from, int length)
        {
            // Only the first length chars are converted and escaped.
            Escape(IntPtr.Zero, to, ToBytes(from, length), false);
        }

        public static void mysql_escape_string(StringBuilder to, StringBuilder from, int length)
        {
            mysql_escape_string(to, from.ToString(), length);
        }

        public static void mysql_escape_string(StringBuilder to, byte[] from, int length)
        {
            // Only the first length bytes are escaped, and bytes 0x80..0x9F are kept one-to-one
            // instead of being mapped through the table.
            Escape(IntPtr.Zero, to, Slice(from, length), true);
        }

        public static void mysql_real_escape_string(IntPtr mysql, StringBuilder to, string from, int length)
        {
            Escape(mysql, to, ToBytes(from, length), false);
        }

        public static void mysql_real_escape_string(IntPtr mysql, StringBuilder to, StringBuilder from, int length)
        {
            mysql_real_escape_string(mysql, to, from.ToString(), length);
        }

        public static void mysql_real_escape_string(IntPtr mysql, StringBuilder to, byte[] from, int length)
        {
            Escape(mysql, to, Slice(from, length), true);
        }

        static byte[] Slice(byte[] from, int length)
        {
            // When length covers the whole array, the same instance is returned without a copy;
            // otherwise a copy of the prefix is made.
            if (length == from.Length)
                return from;
            byte[] b = new byte[length];
            Array.Copy(from, b, length);
            return b;
        }
        #endregion
    }
}
