/*
 * Holds one audit entry: the table, row id and column it refers to, a creation epoch time, a
 * string value and a customer id. The constructor starts the Attempts counter at zero.
 */
namespace Norrivio.Chargers.BackendCommon
{
    public struct AuditData
    {
        public string TableName;
        public long Id;
        public string ColumnName;
        public long CreationDateEpochtime;
        public string Value;
        public long CustomerId;
        public int Attempts;

        public AuditData(string tableName, long id, string columnName, long creationDateEpochtime, string value, long customerId)
        {
            TableName = tableName;
            Id = id;
            ColumnName = columnName;
            CreationDateEpochtime = creationDateEpochtime;
            Value = value;
            CustomerId = customerId;
            // Attempts is not taken from the caller, so each new entry starts with a zero count.
            Attempts = 0;
        }
    }
}
