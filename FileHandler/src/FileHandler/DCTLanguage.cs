namespace FileHandler
{
    public class DCTLanguage
    {
        /// <summary>
        /// HelpTextFile is not set here and stays null until it is assigned separately.
        /// </summary>
        public DCTLanguage(int number, VDBFile textFile)
        {
            Number = number;
            TextFile = textFile;
        }

        /// <summary>
        /// The language number
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// The file with the translations
        /// </summary>
        public VDBFile TextFile { get; set; }
        
        /// <summary>
        /// The file with the help texts translations
        /// </summary>
        public VDBFile HelpTextFile { get; set; }
    }
}
