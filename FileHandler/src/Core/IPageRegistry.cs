/*
 * Defines a contract that extends ILabelSource with a ConfigSource and int-keyed MessageEntry
 * lookup.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using VFC.CommInterfaces;


namespace Core
{
    public interface IPageRegistry : ILabelSource
    {
       
        ConfigSource Source
        {
            get;
        }

        /// <summary>
        /// The Dictionary type lets callers add or remove entries.
        /// </summary>
        Dictionary<int, MessageEntry> Pages
        {
            get;
        }

       
    }
}
