namespace Utils.Core.IO.Monitoring
{
    /// <summary>
    /// A recording in a trend database. DatabaseID is -1 until it is stored.
    /// </summary>
    public class Database : IDatabase
    {
        public Database()
            : this(-1, null)
        {
        }

        public Database(long databaseId, string connectionString)
        {
            DatabaseID = databaseId;
            ConnectionString = connectionString;
            Description = string.Empty;
        }

        public long DatabaseID { get; set; }

        public string Description { get; set; }

        public string ConnectionString { get; private set; }
    }
}
