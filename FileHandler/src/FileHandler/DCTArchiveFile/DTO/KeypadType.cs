/*
 * Keypad kinds numbered from one, so zero matches no member.
 */
namespace FileHandler.DCTArchiveFile.DTO
{
    public enum KeypadType
    {
        SevenSegment = 1,
        Graphical = 2,
        NeverConnected = 3,
        Error = 4
    }
}
