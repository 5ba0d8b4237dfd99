/*
 * Chooses whether a value is shown in decimal, hexadecimal or binary.
 */
using System;

namespace GalbeVan
{
    public enum ShowValueType { Decimal, Hexadecimal, Binary }
}
