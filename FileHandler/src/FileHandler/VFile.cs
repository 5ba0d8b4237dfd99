/*
 * Anything that can be written out as a byte array.
 */
namespace FileHandler
{
    public  interface VFile
    {
        byte[] GetAsBinary();
    }
}
