namespace Utils.Core.IO.Monitoring
{
    public class DatabaseLookup : IDatabaseLookup
    {
        public DatabaseLookup(int version)
        {
            Version = version;
        }

        public int Version { get; private set; }
    }
}
