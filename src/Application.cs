/*
 * Fixed constants shared across the tool, plus the version string that AppSettings.Initialize
 * sets.
 */
namespace DASHConfig
{
    internal static class Application
    {
        public const string Name = "DASHConfig";
        public const string TraceListener = "DASHConfigListener";
        public const int nMaxRetryCounts = 3;

        public static string Version { get; set; }
    }
}
