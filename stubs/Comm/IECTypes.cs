// Stand-in for the maker's communication framework: CommUtils.IECDataTypes (the IEC 61131 type
// codes a drive reports for its values) and CommUtils.Language. The numbering is this stand-in's:
// base types 1..19, STRING+n (0..99) a string of n bytes, WSTRING+n a wide string of n characters;
// any other positive code is a drive-defined special (structure) type.
namespace CommUtils
{
    public enum IECDataTypes
    {
        BOOL = 1,
        SINT8 = 2,
        SINT16 = 3,
        SINT32 = 4,
        UINT8 = 5,
        UINT16 = 6,
        UINT32 = 7,
        REAL = 8,
        LREAL = 9,
        TIME = 10,
        DATE = 11,
        TIME_OF_DAY = 12,
        DATE_AND_TIME = 13,
        SINT64 = 14,
        UINT64 = 15,
        BYTE = 16,
        WORD = 17,
        DWORD = 18,
        LWORD = 19,
        STRING = 100,
        WSTRING = 200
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
