namespace ObmeLix.Core.Database
{
    /// <summary>
    /// One property value of an indexed file, as SQLConnect.ConvertSQLDataValue converts it for
    /// the index tables.
    /// </summary>
    public class PropData
    {
    }
}
