/*
 * Signature for handlers that receive an exception and return nothing.
 */
using System;

namespace DeviceScan
{
    public delegate void ThrowExceptionDelegate(Exception exception);
}
