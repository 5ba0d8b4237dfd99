/*
 * Declares a one-method contract that accepts text passed to Write.
 */
namespace App
{
    public interface ITextSink
    {
        void Write(string text);
    }
}
