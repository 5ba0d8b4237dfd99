/*
 * Defines an attribute taking one string argument that its constructor discards.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Resources;
using App;

namespace App
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
