namespace CALROREX.Database.DBDefs
{
    /// <summary>
    /// Field types as the library sees them, independent of the server's column codes.
    /// </summary>
    public enum eSQLType
    {
        Unknown = 0,
        Boolean,
        Byte,
        Int16,
        Int32,
        Int64,
        Double,
        Currency,
        String,
        Memo,
        Blob,
        Date,
        Time,
        DateTime,
        TimeStamp,
        Guid
    }
}
