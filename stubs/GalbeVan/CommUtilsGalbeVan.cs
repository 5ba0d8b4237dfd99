// Stand-in for the maker's communication framework (CommUtils): the members the drive model of
// GalbeVan calls that the shared stand-in in stubs/Comm does not declare.
namespace CommUtils
{
    /// <summary>
    /// Special data types of the drives. The explicit string types 801..899 (text of at most
    /// type - 800 characters) share one format, registered under __EXPLICIT_VISIBLE_STRING.
    /// </summary>
    public enum DataTypes
    {
        __EXPLICIT_STRING = 801,
        __EXPLICIT_VISIBLE_STRING = 801,
        __EXPLICIT_UNICODE = 899
    }

    /// <summary>
    /// IDs of the MCA values that have a fixed meaning.
    /// </summary>
    public enum ConstantsDataID : ushort
    {
        MCAPinCode = 1
    }
}
