namespace Recording.Models
{
    /// <summary>
    /// Facts about a whole recording.
    /// </summary>
    public class GeneralInfo : UpdateItem
    {
        /// <summary>
        /// Start of the recording, see TimeStampConverter.
        /// </summary>
        public uint StartTime { get; set; }
    }
}
