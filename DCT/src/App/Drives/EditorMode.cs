/*
 * Defines four editor modes with explicit values zero to three.
 */
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;

namespace App.Drives
{
    public enum EditorMode
    {
        /// <summary>
        /// Being zero, NotUsed is the default for unset values.
        /// </summary>
        NotUsed = 0,

        ID = 1,

        IDAndBit = 2,

        Constant = 3
    }
}
