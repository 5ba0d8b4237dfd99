/*
 * Defines a one-method contract for receiving string messages, with missing-documentation warnings
 * suppressed around it.
 */
#pragma warning disable 1591

namespace App
{
    public interface IMessageHandler
    {
        void Handle(string message);
    }
}

#pragma warning restore 1591
