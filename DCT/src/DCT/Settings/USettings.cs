namespace DCT.Settings
{
    /// <summary>
    /// The serial connection choices whose int values the communication options store.
    /// </summary>
    public static class USettings
    {
        public enum WWSerialConnectionDriveType
        {
            C_D = 0
        }

        public enum WWBaudRate
        {
            b19200 = 19200
        }
    }
}
