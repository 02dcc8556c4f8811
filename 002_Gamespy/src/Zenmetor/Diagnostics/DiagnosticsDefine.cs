/*
 * Gathers the string names of a logging switch, five logging levels from debug to critical, and an
 * assertion switch; as const values, they are copied into whatever code uses them.
 */
namespace Zenmetor.Diagnostics
{
	public static class DiagnosticsDefine
	{
		public const string LoggingEnabled = "LOGGING_ENABLED";

		// logging level definitions
		public const string LoggingLevelDebug = "LOGGING_LEVEL_DEBUG";
		public const string LoggingLevelInfo = "LOGGING_LEVEL_INFO";
		public const string LoggingLevelWarn = "LOGGING_LEVEL_WARN";
		public const string LoggingLevelError = "LOGGING_LEVEL_ERROR";
		public const string LoggingLevelCritical = "LOGGING_LEVEL_CRITICAL";

		public const string AssertionEnabled = "ASSERTION_ENABLED";
	}
}
