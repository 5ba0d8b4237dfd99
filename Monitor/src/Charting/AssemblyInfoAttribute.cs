/*
 * Declares an internal attribute whose constructor takes a string and stores nothing.
 */
using System;

namespace Charting
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str) { }
    }
}
