/*
 * Result codes with explicit numeric values, including 0x18 (24) and -1.
 */
namespace Acquisition
{
    public enum ResultCode
    {
        Code0 = 0,
        Code2 = 2,
        Code3 = 3,
        Code24 = 0x18,
        CodeMinusOne = -1
    }
}
