/*
 * Exposes a variable's name and its numeric IEC type code; GLBVariable implements it.
 */
namespace GalbeVan
{
    public interface Variable
    {
        string VariableName { get; }
        int IECType { get; }
    }
}
