/*
 * Declares ErrorCollector as both an ILogSink and an IErrorHandler.
 */
namespace App
{
	public class ErrorCollector : ILogSink, IErrorHandler
	{
	}
}
