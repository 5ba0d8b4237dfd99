/*
 * A serializable record of four public string fields that carries one data-table value.
 */
namespace FileHandler.DCTArchiveFile.DTO
{
    using System;

    [Serializable]
    public class DataTableValue
    {
        public string Type;
        public string Address;
        public string Value;
        public string VarName;
    }
}
