/*
 * Looks up a text and its help text by integer row.
 */
using System;
namespace FileHandler
{
    public interface ITextProvider
    {
        string GetText(Int32 row);
        string GetHelpText(Int32 row);
    }
}
