/*
 * Defines a delegate type for callbacks that take one LogEntry and return nothing.
 */
namespace App
{
    public delegate void ReportHandler2(LogEntry report);
}
