/*
 * Names two kinds of device text: the plain text and its help text.
 */
namespace GalbeVan.DeviceTexts
{
    public enum TextType { Text, HelpText }
}
