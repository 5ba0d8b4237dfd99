namespace FileHandler
{
    /// <summary>
    /// IVCGIdentification describes RENLATOR identification data used in micro app headers
    /// </summary>
    public interface IVCGIdentification
	{
        // microapp RENLATOR mandated structure

        string MCode { get; set; }
        /// <summary>
        /// Nullable so that a missing device type can be told apart from zero.
        /// </summary>
        ushort? DeviceType { get; set; }
        /// <summary>
        /// MicroAppId and DefineVDB are raw byte arrays, unlike the string fields beside them.
        /// </summary>
        byte[] MicroAppId { get; set; }
        string ApplicationID { get; set; }
        string ApplicationRevision { get; set; }
        bool ContainsTexts { get; set; }
        string APISWID { get; set; }
        string APISWVersion { get; set; }
        string FB1 { get; set; }
        string FB2 { get; set; }
        string FB3 { get; set; }
        string FB4 { get; set; }
        string FB5 { get; set; }

        // SW Package RENLATOR mandated structure
        string SWPackageID { get; set; }
        string SWPackageVersion { get; set; }
        /// <summary>
        /// DefineVDB is the only byte-array member in the package part; all others are strings.
        /// </summary>
        byte[] DefineVDB { get; set; }
   
        string UUID { get; set; }

	}
}
