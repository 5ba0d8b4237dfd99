/*
 * Memory kinds, numbered explicitly: RAM is 0 and Flash is 1.
 */
namespace Acquisition
{
    public enum MemoryKind
    {
        RAM = 0,
        Flash = 1
    }
}
