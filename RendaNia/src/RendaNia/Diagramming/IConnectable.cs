/*
 * Exposes a flag saying whether an implementer may currently be connected.
 */
namespace RendaNia.Diagramming
{
    public interface IConnectable
    {
        bool CanConnect { get;}
    }
}
