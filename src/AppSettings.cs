/*
 * Holds the process-wide options that the command-line switches fill in. Initialize resets them
 * and stores the version number read from the running assembly.
 */
using System;

namespace DASHConfig
{
    internal static class AppSettings
    {
        public static string xmlFileName { get; set; }

        public static bool deleteXMLFile { get; set; }

        public static bool createMIFFile { get; set; }

        public static void Initialize()
        {
            xmlFileName = string.Empty;
            deleteXMLFile = false;
            createMIFFile = false;

            // Set up the version
            Application.Version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
        }
   }
}
