/*
 * Wraps one MYSQL_RES handle from the native client library for a mysql_connection and turns its
 * rows into .NET values. StoreResult, UseResult or ListFields pass a new handle to SetResult.
 * SetResult frees any previous handle and copies each column's name, length, flags and mapped type
 * out of the native field structs into m_fields. FetchRow, MoveTo and GetRowData then move the
 * current row pointer and its lengths array. GetColData reads the current row's column bytes and
 * converts them with StringToObject. FreeResult sets every handle back to zero, so Dispose, the
 * finalizer and SetResult can all call it in any order.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using CALROREX.Database.DBDefs;
using CALROREX.Standard.CALROREXDateTime;

namespace CALROREX.Database.MySQL
{
   /// <summary>
   /// mySQL-Resultat
   /// Beschreibung: Die Klasse mysql_result haelt das Resultat (MYSQL_RES) einer Abfrage auf einer mysql_connection
   /// </summary>
   class mysql_result : IDisposable
   {
      /// <summary>
      /// Only its m_mysql handle is read, and only when a result is requested.
      /// </summary>
      mysql_connection m_connection;
      IntPtr m_result = IntPtr.Zero;
      /// <summary>
      /// Current row from mysql_fetch_row (an array of column pointers) and its per-column lengths.
      /// Both are zero before the first fetch, after the last row and after FreeResult, and IsEOF
      /// tests only m_row.
      /// </summary>
      IntPtr m_row = IntPtr.Zero;
      IntPtr m_lengths = IntPtr.Zero;
      /// <summary>
      /// Empty rather than null when there is no result, so FieldCount reads 0 without a null
      /// check.
      /// </summary>
      MYSQL_FIELD[] m_fields = new MYSQL_FIELD[0];

      public mysql_result(mysql_connection connection)
      {
         m_connection = connection;
      }

      /// <summary>
      /// Frees the native handle if Dispose never ran. FreeResult calls nothing native once
      /// m_result is already zero.
      /// </summary>
      ~mysql_result()
      {
         FreeResult();
      }

      public void Dispose()
      {
         FreeResult();
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Liest das ganze Resultat in den Client-Speicher (mysql_store_result) und steht danach
      /// auf der ersten Zeile
      /// </summary>
      public void StoreResult()
      {
         // Fetching here means a stored result starts on row 0, and an empty result is EOF at
         // once. A caller that calls FetchRow again skips that first row.
         SetResult(LibMySQL.mysql_store_result(m_connection.m_mysql));
         FetchRow();
      }

      /// <summary>
      /// Liest die Zeilen einzeln vom Server (mysql_use_result)
      /// </summary>
      public void UseResult()
      {
         // Unlike StoreResult, no row is fetched here, so IsEOF stays true until the first
         // FetchRow.
         SetResult(LibMySQL.mysql_use_result(m_connection.m_mysql));
      }

      /// <summary>
      /// Felder einer Tabelle (mysql_list_fields), gibt die Anzahl Felder zurueck
      /// </summary>
      public long ListFields(string table)
      {
         // The null wildcard asks for all columns. The result holds field descriptions, so
         // FieldCount, not RecordCount, carries the answer.
         SetResult(LibMySQL.mysql_list_fields(m_connection.m_mysql, table, null));
         return FieldCount;
      }

      /// <summary>
      /// A statement without rows gives no result and leaves FieldCount 0.
      /// </summary>
      void SetResult(IntPtr result)
      {
         // Freeing first keeps the old handle from leaking and empties m_fields, so a zero result
         // leaves FieldCount at 0.
         FreeResult();
         m_result = result;
         if (m_result == IntPtr.Zero)
            return;

         m_fields = new MYSQL_FIELD[LibMySQL.mysql_num_fields(m_result)];
         // MYSQL_FIELD: 7 pointers, length and max_length (unsigned long), 7 lengths (unsigned
         // int), then flags, decimals, charsetnr and type.
         int nFlagsOffset = 7 * IntPtr.Size + 2 * LibMySQL.CLongSize + 7 * 4;
         for (int i = 0; i < m_fields.Length; i++)
         {
            IntPtr f = LibMySQL.mysql_fetch_field_direct(m_result, (uint)i);
            MYSQL_FIELD field = new MYSQL_FIELD();
            // The name pointer is the first member, so it is read at offset 0.
            field.Name = LibMySQL.FromPtr(Marshal.ReadIntPtr(f));
            // length comes right after the seven pointers. It is read at C long width and stored
            // as uint.
            field.Size = (uint)ReadCLong(f, 7 * IntPtr.Size);
            field.Flags = (eFieldAttr)Marshal.ReadInt32(f, nFlagsOffset);
            // type lies 12 bytes past flags, after the three 4-byte fields flags, decimals and
            // charsetnr. Flags go to ChangeFieldType together with the raw type.
            field.Type = MyDB.ChangeFieldType((eMySQLTypes)Marshal.ReadInt32(f, nFlagsOffset + 12), field.Flags);
            m_fields[i] = field;
         }
      }

      static long ReadCLong(IntPtr p, int offset)
      {
         // The uint cast zero-extends a 4-byte value, so a length above int.MaxValue stays
         // positive when widened to long.
         return LibMySQL.CLongSize == 8 ? Marshal.ReadInt64(p, offset) : (uint)Marshal.ReadInt32(p, offset);
      }

      public void FreeResult()
      {
         // mysql_free_result runs only for a live handle. Zeroing every field afterwards makes a
         // second call harmless.
         if (m_result != IntPtr.Zero)
            LibMySQL.mysql_free_result(m_result);

         m_result = IntPtr.Zero;
         m_row = IntPtr.Zero;
         m_lengths = IntPtr.Zero;
         m_fields = new MYSQL_FIELD[0];
      }

      /// <summary>
      /// Naechste Zeile; false am Ende oder ohne Resultat
      /// </summary>
      public bool FetchRow()
      {
         if (m_result == IntPtr.Zero)
            return false;

         // At the end of the result mysql_fetch_row returns zero. Lengths are fetched only for a
         // real row, so m_row and m_lengths are zero together.
         m_row = LibMySQL.mysql_fetch_row(m_result);
         m_lengths = (m_row == IntPtr.Zero) ? IntPtr.Zero : LibMySQL.mysql_fetch_lengths(m_result);
         return m_row != IntPtr.Zero;
      }

      public void MoveTo(long row)
      {
         if (m_result == IntPtr.Zero)
            throw new CMySQLException(CMySQLException.eError.MemberNotValid, "mysql_result.m_result", "Es gibt kein Resultat");

         // mysql_data_seek works on a stored result. The following FetchRow makes row the current
         // row, or sets IsEOF when row is past the end.
         LibMySQL.mysql_data_seek(m_result, (ulong)row);
         FetchRow();
      }

      public long RecordCount
      {
         get { return (m_result == IntPtr.Zero) ? 0 : LibMySQL.mysql_num_rows(m_result); }
      }

      public int FieldCount
      {
         get { return m_fields.Length; }
      }

      public bool IsEOF
      {
         get { return m_row == IntPtr.Zero; }
      }

      public MYSQL_FIELD FetchField(int FieldIndex)
      {
         if (FieldIndex < 0 || FieldIndex >= FieldCount)
            throw new CMySQLException(CMySQLException.eError.FieldIndexOutOfRange, FieldIndex, FieldCount);

         return m_fields[FieldIndex];
      }

      public int GetFieldIndex(string FieldName)
      {
         for (int i = 0; i < m_fields.Length; i++)
         {
            // Names compare case-insensitively, so "name" finds NAME. The first match wins when
            // names repeat.
            if (string.Compare(m_fields[i].Name, FieldName, true) == 0)
               return i;
         }
         return -1;
      }

      public int GetColDataLength(int FieldIndex)
      {
         // Called only for its range check, which throws CMySQLException for a bad index before
         // the lengths array is read.
         FetchField(FieldIndex);
         if (m_lengths == IntPtr.Zero)
            return 0;

         // The lengths array holds one C long per column, so with CLongSize 8, column 2 is read at
         // byte 16.
         return (int)ReadCLong(m_lengths, FieldIndex * LibMySQL.CLongSize);
      }

      /// <summary>
      /// Wert der aktuellen Zeile: null fuer SQL-NULL, byte[] fuer Blobs, sonst StringToObject
      /// </summary>
      public object GetColData(int FieldIndex)
      {
         // Taking the length first also validates FieldIndex, so a bad index throws even when no
         // row is current.
         int nLength = GetColDataLength(FieldIndex);
         if (m_row == IntPtr.Zero)
            return null;

         IntPtr data = Marshal.ReadIntPtr(m_row, FieldIndex * IntPtr.Size);
         // A zero column pointer is SQL NULL. This differs from an empty string, which has a real
         // pointer and length 0.
         if (data == IntPtr.Zero)
            return null;

         if (m_fields[FieldIndex].Type == eSQLType.Blob)
         {
            // Blob bytes are copied by length because they may contain zero bytes. The native
            // buffer belongs to the result and stays valid only until the next fetch or free.
            byte[] buffer = new byte[nLength];
            Marshal.Copy(data, buffer, 0, nLength);
            return buffer;
         }

         // Every other type is read as text of exactly nLength bytes and then parsed.
         return StringToObject(LibMySQL.FromPtr(data, nLength), m_fields[FieldIndex].Type);
      }

      public object[] GetRowData(long row)
      {
         // After MoveTo past the last row, m_row is zero, so every value comes back null.
         MoveTo(row);
         object[] values = new object[FieldCount];
         for (int i = 0; i < values.Length; i++)
            values[i] = GetColData(i);
         return values;
      }

      /// <summary>
      /// Wandelt den Text des Servers in den Wert des Feld-Typs. MySQL's zero dates give an
      /// empty CDateTime.
      /// </summary>
      public static object StringToObject(string Text, eSQLType Type)
      {
         // Invariant culture matches the server's dot decimal separator, e.g. 12.50, whatever the
         // local settings.
         CultureInfo ci = CultureInfo.InvariantCulture;
         switch (Type)
         {
            case eSQLType.Byte:
               // Parsed as long and then narrowed unchecked, so out-of-range text wraps instead of
               // throwing: "300" as Byte gives 44. Non-numeric text still throws from Parse.
               return unchecked((byte)long.Parse(Text, ci));
            case eSQLType.Int16:
               return unchecked((short)long.Parse(Text, ci));
            case eSQLType.Int32:
               return unchecked((int)long.Parse(Text, ci));
            case eSQLType.Int64:
               return long.Parse(Text, ci);
            case eSQLType.Double:
               return double.Parse(Text, ci);
            case eSQLType.Currency:
               return decimal.Parse(Text, ci);
            case eSQLType.Date:
            case eSQLType.Time:
            case eSQLType.DateTime:
            case eSQLType.TimeStamp:
               CDateTime date;
               // A zero date such as 0000-00-00 matches the MySQL pattern but fails the year check
               // in Build, so TryParse returns false here.
               if (!CDateTime.TryParse(Text, out date))
                  date = new CDateTime();
               return date;
            case eSQLType.Blob:
               // Reached only on a direct call, since GetColData copies blob bytes itself before
               // conversion.
               return LibMySQL.ToBytes(Text, Text.Length);
            default:
               return Text;
         }
      }
   }
}
