// Stand-in for the Cgml library's logger: only the warning call the project makes, written to Trace.
using System.Diagnostics;

namespace Cgml;

internal static class Logger
{
	public static void Warning(string message) => Trace.TraceWarning(message);
}
