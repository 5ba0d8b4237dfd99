/*
 * Turns a value into display text, with its owner supplied, under a named converter.
 */
namespace MultiMonitor.VM.Core
{
    public interface IBaseValueConverter<TType, TOwner>
    {
        string Name { get; }
        string Present(TType value, TOwner owner);
    }
}
