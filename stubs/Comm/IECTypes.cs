// Stand-in for the maker's communication framework: CommUtils.IECDataTypes (the IEC 61131 type
// codes a drive reports for its values) and CommUtils.Language. The numbering is this stand-in's:
// base types 1..21 (STRING and WSTRING sized by their value), 800+n (801..899) an explicit string
// of n characters, one byte each; any other positive code is a drive-defined special (structure) type.
namespace CommUtils
{
    public enum IECDataTypes
    {
        BOOL = 1,
        SINT8 = 2,
        SINT16 = 3,
        SINT32 = 4,
        SINT64 = 5,
        UINT8 = 6,
        UINT16 = 7,
        UINT32 = 8,
        UINT64 = 9,
        REAL = 10,
        LREAL = 11,
        TIME = 12,
        DATE = 13,
        TIME_OF_DAY = 14,
        DATE_AND_TIME = 15,
        STRING = 16,
        BYTE = 17,
        WORD = 18,
        DWORD = 19,
        LWORD = 20,
        WSTRING = 21
    }

    /// <summary>Languages of the drive's text tables.</summary>
    public enum Language
    {
        Unknown = 0,
        English = 1,
        Finnish = 2,
        Swedish = 3,
        German = 4,
        French = 5,
        Spanish = 6,
        Italian = 7,
        Chinese = 8
    }
}
