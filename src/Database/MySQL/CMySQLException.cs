/*
 * Exception thrown by the MySQL classes; its message is the error name followed by the details
 * joined with " | ".
 */
using System;

namespace CALROREX.Database.MySQL
{
    /// <summary>
    /// Fehler der MySQL-Klassen; die Meldung nennt den Fehler und die uebergebenen Details.
    /// </summary>
    public class CMySQLException : Exception
    {
        public enum eError
        {
            MemberNotValid,
            MemberNotInitialized,
            ParameterInvalid,
            ValueInvalid,
            ResultUnexpected,
            ExecuteQueryFailed,
            TransactionFailed,
            ModifyRecordFailed,
            AppendRecordFailed,
            FieldNameNotFound,
            FieldIndexOutOfRange,
            SwitchCaseNotSpecified
        }

        /// <summary>
        /// For example, (FieldNameNotFound, "NAME", "kunde") gives the message "FieldNameNotFound:
        /// NAME | kunde", and a null details array gives "FieldNameNotFound: ".
        /// </summary>
        public CMySQLException(eError error, params object[] details)
            : base(error.ToString() + ": " + string.Join(" | ", details ?? new object[0]))
        {
        }
    }
}
