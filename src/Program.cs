/*
 * Entry point of the tool. It reads command-line switches into AppSettings, then checks the XML
 * file, administrator rights and the WMI provider. It then deserializes the XML into
 * DASHTargetSettings and hands the result to a vendor configurator, retrying up to
 * Application.nMaxRetryCounts times. Trace output goes to the console from the start, and also to
 * a file once a -lf: switch has been processed. After argument parsing, every failure becomes an
 * exit code: either the code carried by a DASHConfigException or -100. PostParsingTasks runs on
 * both success and failure paths, to delete the XML file and write a status MIF file when those
 * switches were given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Xml;
using System.Xml.Serialization;

namespace DASHConfig
{
    internal class Program
    {
        /// <summary>
        /// Removes any listener registered under the Application.TraceListener name, then adds one
        /// that writes to standard output, so trace output reaches the console from the first step
        /// of Main.
        /// </summary>
        private static void StartLogToConsole()
        {
            Trace.Listeners.Remove(Application.TraceListener);
            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
        }

        private static void StartLogtoFile(string logFilename)
        {
            Utility.Trace("Starting logging to: " + logFilename);

            // Opens the file in append mode so that successive runs build up in one log.
            // FileShare.ReadWrite lets other processes open the file while this listener holds it.
            TextWriterTraceListener writer = new TextWriterTraceListener(new FileStream(logFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite));

            // Each -lf: switch adds another listener, so repeating the switch logs to several
            // files at once.
            Trace.Listeners.Add(writer);

            Utility.Trace("");
            Utility.Trace("DASHConfig v" + Application.Version + " logging started in: " + System.Environment.MachineName);
        }

        /// <summary>
        /// Runs after success and after any caught failure, using the file name and flags set
        /// during argument parsing. status is the exit code Main is about to return, and statusMsg
        /// is the matching text passed to the MIF writer.
        /// </summary>
        private static void PostParsingTasks(int status, string statusMsg)
        {
            // Cleanup XML file
            if (AppSettings.deleteXMLFile && File.Exists(AppSettings.xmlFileName))
            {
                Utility.Trace("Deleting XML configuration file: " + AppSettings.xmlFileName);
                File.Delete(AppSettings.xmlFileName);
            }

            // Create MIF File
            if (AppSettings.createMIFFile)
            {
                Utility.Trace("Creating MIF file..");
                Utility.CreateSCCMStatusMIFFile(status, statusMsg);
            }
        }

        private static int Main(string[] args)
        {
            // ParseXML replaces this instance, through its ref parameter, with the deserialized
            // settings.
            DASHTargetSettings dtSettingsXML = new DASHTargetSettings();

            StartLogToConsole();

            // Must run before argument parsing, because the switches below overwrite the defaults
            // it sets.
            AppSettings.Initialize();

            try
            {
                if (args.Length == 0)
                {
                    Utility.SeekHelp();
                    return -1;
                }

                // Arguments are handled from left to right. -help and any unrecognised argument
                // end the run at once, without PostParsingTasks, so any switches after them are
                // never seen.
                foreach (string arg in args)
                {
                    if (arg.Equals("-help", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Utility.PrintHelp();
                        return 0;
                    }
                    else if (arg.StartsWith("-v", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Matches any argument that starts with -v. The run stops here only when
                        // this is the sole argument; otherwise parsing continues and provisioning
                        // goes ahead.
                        Utility.PrintVersion();

                        if (args.Length == 1)
                        {
                            return 0;
                        }
                    }
                    else if (arg.StartsWith("-xf:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string xmlFilename = arg.Substring(4);

                        // If Path only contains the filename then insert current directory as  path
                        string fullPath;

                        // Only a bare name with no directory separator gets the current directory
                        // prepended. For example, -xf:target.xml run from C:\tools becomes
                        // C:\tools\target.xml, while sub\target.xml is kept as given.
                        if (xmlFilename.IndexOf(Path.DirectorySeparatorChar) == -1)
                        {
                            fullPath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + xmlFilename;
                        }
                        else
                        {
                            fullPath = xmlFilename;
                        }

                        AppSettings.xmlFileName = fullPath;
                    }
                    else if (arg.StartsWith("-lf:", StringComparison.InvariantCultureIgnoreCase))
                    {
                        string logFilename = arg.Substring(4);

                        // If Path only contains the filename then insert current directory as  path
                        string fullPath;

                        if (logFilename.IndexOf(Path.DirectorySeparatorChar) == -1)
                        {
                            fullPath = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar + logFilename;
                        }
                        else
                        {
                            fullPath = logFilename;
                        }

                        StartLogtoFile(fullPath);
                    }
                    else if (arg.Equals("-dxf", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AppSettings.deleteXMLFile = true;
                    }
                    else if (arg.Equals("-mif", StringComparison.InvariantCultureIgnoreCase))
                    {
                        AppSettings.createMIFFile = true;
                    }
                    else
                    {
                        Utility.SeekHelp();
                        return -1;
                    }
                }

                // Checks run in a fixed order: the XML file exists, then administrator rights,
                // then XML validation and parsing, then the WMI provider. Each of the explicit
                // checks throws with its own code (-2, -3 or -4).
                if (File.Exists(AppSettings.xmlFileName) == false)
                {
                    throw new DASHConfigException(-2, "XML input file is invalid.");
                }

                if (Utility.IsUserAdministrator() == false)
                {
                    throw new DASHConfigException(-3, "Test for local Administrator privilege failed.");
                }

                Utility.ValidateXML();

                // Read XML File
                ParseXML(ref dtSettingsXML);

                // Make sure WMI providers are installed
                string strWmiProvider = String.Empty;

                // Fills strWmiProvider with the name of the provider it found, and that name
                // selects the configurator class inside the retry loop.
                if (Configurator.ProviderInstalled(ref strWmiProvider) == false)
                {
                    throw new DASHConfigException(-4, "Test for  WMI provider failed.");
                }

                int status = 0;

                // Attempts are numbered from 1, so the trace reads 1/3 through 3/3. A new
                // configurator is built on each attempt, and the loop stops at the first status of
                // 0.
                for (int i = 1; i <= Application.nMaxRetryCounts; i++)
                {
                    Utility.Trace(string.Format("Provisioning DASH Target. Attempt: {0}/{1}", i, Application.nMaxRetryCounts));

                    Configurator cfgClass = null;

                    if (strWmiProvider.Equals("WelnelorBnxNS", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Utility.Trace("WMI provider is Broadcom TruManage");
                        cfgClass = new WELNELORConfigurator();
                    }

                    if ((status = cfgClass.ConfigureTarget(dtSettingsXML)) == 0)
                    {
                        Utility.Trace("DASH system was successfully provisioned.");
                        break;
                    }
                    else
                    {
                        Utility.Trace("Provisioning of Dash System failed");
                    }
                }

                // Here status holds the last attempt's nonzero result, which becomes the exit
                // code.
                if (status != 0)
                {
                    throw new DASHConfigException(status, string.Format("Provisioning of Dash System failed after {0} attempts.", Application.nMaxRetryCounts));
                }

                PostParsingTasks(0, "The last settings file has been successfully applied");
            }
            catch (DASHConfigException e)
            {
                // A known failure returns its own code after cleanup. PostParsingTasks runs here
                // too, so -dxf deletes the XML file and -mif reports the failure even when
                // provisioning did not succeed.
                Utility.Trace(e._errormessage);

                PostParsingTasks(e._errorcode, e._errormessage);

                return e._errorcode;
            }
            catch (Exception e)
            {
                // Any other exception maps to exit code -100, and the exception's Source is
                // included in the status message.
                Utility.TraceException(e);

                PostParsingTasks(-100, e.Source + " Error !!Execution aborted!!");

                return -100;
            }

            Utility.Trace("Closing the utility..");

            return 0;
        }

        #region XML Support
        /// <summary>
        /// Reads the whole file first, then fails with code -2 in three cases: the content is
        /// empty, the content does not deserialize, or the result has no Target. On success the
        /// caller's variable is replaced through the ref parameter.
        /// </summary>
        protected static void ParseXML(ref DASHTargetSettings dtSettingsXML)
        {
            string XMLinputData = null;

            using (StreamReader SReader = new StreamReader(AppSettings.xmlFileName))
            {
                XMLinputData = SReader.ReadToEnd();
            }

            if ((XMLinputData == null) || (XMLinputData.Length <= 0))
            {
                throw new DASHConfigException(-2, "XML configuration file could not be read.");
            }

            // A null result here covers every deserialization error, because
            // DeserializeFromXmlString traces those errors and returns null instead of throwing.
            dtSettingsXML = (DASHTargetSettings)DeserializeFromXmlString(XMLinputData, typeof(DASHTargetSettings));

            if (dtSettingsXML == null)
            {
                throw new DASHConfigException(-2, "XML configuration file has an invalid XML node structure.");
            }

            if (dtSettingsXML.Target == null)
            {
                throw new DASHConfigException(-2, "'MANAGEMENTTARGET' XML instance was not found in the XML configuration file.");
            }
        }

        /// <summary>
        /// Returns null rather than throwing when the XML is malformed or does not fit targetType,
        /// after tracing the exception.
        /// </summary>
        protected static object DeserializeFromXmlString(string objectXml, System.Type targetType)
        {
            object theObject = null;

            try
            {
                XmlSerializer ser = new XmlSerializer(targetType);
                XmlTextReader reader = new XmlTextReader(new StringReader(objectXml));
                // Clearing the resolver stops the reader from loading external DTDs or entities
                // that the input refers to.
                reader.XmlResolver = null;
                theObject = ser.Deserialize(reader);
            }
            catch (Exception e)
            {
                Utility.TraceException(e);

                theObject = null;
            }

            return theObject;
        }
        #endregion Xml Support
    }
}
