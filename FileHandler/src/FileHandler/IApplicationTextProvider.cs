/*
 * Adds a language link file and integer-keyed languages to row-based text lookup.
 */
using System;
using System.Collections.Generic;

namespace FileHandler
{
    public interface IApplicationTextProvider : ITextProvider
    {    
        VDBFile LanguageLinkFile { get ; }
        Dictionary<Int32, DCTLanguage> DCTLanguages { get; }
    }   
}
