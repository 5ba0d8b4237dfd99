namespace Mboot
{
    /// <summary>
    /// Base of a bootloader session over a port.
    /// </summary>
    public abstract class BaseSession
    {
    }
}
