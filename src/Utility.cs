namespace DASHConfig
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using System.Security.Principal;
    using System.Xml;
    using System.Xml.Schema;

    public class Utility
    {
        /// <summary>
        /// Writes the debug output to Windows output debug string
        /// </summary>
        /// <param name="strMessage">message need to be printed into debug output</param>
        public static void Debug(string strMessage)
        {
            DateTime now = DateTime.Now;

            StringBuilder buf = new StringBuilder(string.Empty);

            buf.Append(now.ToString("s"));
            buf.Append(now.Millisecond);
            buf.AppendFormat("\t  [{0}]  \t",System.Threading.Thread.CurrentThread.ManagedThreadId);
            buf.Append(strMessage);
        }

        /// <summary>
        /// Writes the trace to Windows debug output
        /// </summary>
        /// <param name="strMessage">message need to be traced into Windows debug output</param>
        public static void Trace(string strMessage)
        {
            DateTime now = DateTime.Now;

            StringBuilder buf = new StringBuilder(string.Empty);

            buf.Append(now.ToString("s"));
            // The milliseconds follow the seconds with no separator or padding. So 5 seconds and 7
            // ms end in ":057", and 5 seconds and 70 ms end in ":0570".
            buf.Append(now.Millisecond);
            buf.AppendFormat("\t  [{0}]  \t", Thread.CurrentThread.ManagedThreadId);
            buf.Append(strMessage);

            System.Diagnostics.Trace.WriteLine(buf.ToString());
            // Flushing after each line lets the listeners keep the message even if the process
            // ends right after.
            System.Diagnostics.Trace.Flush();
        }

        /// <summary>
        /// Writes an exception to the trace and debug output
        /// </summary>
        /// <param name="ex">Exception object</param>
        /// <param name="strMessage">message need to be traced into Windows debug output</param>
        public static void TraceException(Exception ex, string strMessage)
        {
            Utility.Trace(strMessage);
            Utility.Debug(ex.ToString());
        }

        /// <summary>
        /// Writes an exception to the trace and debug output
        /// </summary>
        /// <param name="ex">Exception object</param>
        public static void TraceException(Exception ex)
        {
            // The message becomes the trace line, and the full exception text goes to the debug
            // output.
            Utility.TraceException(ex, ex.Message);
        }

        /// <summary>
        /// Output error to the console
        /// </summary>
        public static void SeekHelp()
        {
            Console.WriteLine("The syntax of the command is incorrect. Try [-help] option for usage information");
        }

        /// <summary>
        /// Print application version
        /// </summary>
        public static void PrintVersion()
        {
            Console.WriteLine("DASHConfig v" + Application.Version);
        }

        public static void PrintHelp()
        {
            Console.WriteLine("DASH systems provisioning tool v" + Application.Version);
            Console.WriteLine("DASHConfig [-v] [-help] [-xf:xmlfile] [-dxf] [-mif] [-lf:logfile]");
            Console.WriteLine();
            Console.WriteLine("Required parameters");
            Console.WriteLine("    -xf:xmlfile\tXML configuration input file");
            Console.WriteLine();
            Console.WriteLine("Optional parameters");
            Console.WriteLine("    -v\t\tDisplay version information");
            Console.WriteLine("    -help\tDisplay help information");
            Console.WriteLine("    -dxf\tDelete the <xmlfile> after processing");
            Console.WriteLine("    -mif\tGenerate SMS/SCCM status MIF file in the %WINDIR% directory");
            Console.WriteLine("    -lf:logfile\tLogfile path");
            Console.WriteLine();
            Console.WriteLine("Example:");
            Console.WriteLine("DASHConfig -xf:DASHConfigExample.xml -dxf -mif -lf:DASHConfig.log");
            Console.WriteLine();
        }

        /// <summary>
        /// Check if the user is the member of administrator group
        /// </summary>
        /// <returns>true if the user is a member of Administrator group, else returns false</returns>
        public static bool IsUserAdministrator()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (principal == null)
            {
                return false;
            }

            // Under UAC, a process that is not elevated gets false here even for an administrator
            // account.
            if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates an SMS/SCCM .MIF file, that is required for hardware inventory purpose
        /// </summary>
        public static void CreateSCCMStatusMIFFile(int nRetCode, string strErrDesc)
        {
            // Create MIF file
            // Status: Success/Failed
            // Description: 
            //      Success - The last settings file has been successfully applied
            //      Failed - The last applied DASHConfig failed with returncode nRetcodee. Error details ...
            // Version: 
            //      DASHConfig version v1.0.0.0               
            string strMIF = Properties.Resources.MIFTemplate;
            
            string strProductVersion = Application.Version;
            // This uses local time in the current culture's long formats, so the text varies with
            // the machine's regional settings.
            string strLastUpdateDateTime = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString();
            string strStatus = null;
            // Only zero counts as success. Every other code, negative ones included, is reported
            // as a failure.
            if (nRetCode == 0)
            {
                strStatus = "Success";
            }
            else
            {
                strStatus = "Failed";
            }

            // The template placeholders are filled in this order: {0} version, {1} date and time,
            // {2} status, {3} error text. Any literal braces in the template must be doubled, or
            // this throws FormatException.
            string formattedMIF = string.Format(strMIF, strProductVersion, strLastUpdateDateTime, strStatus, strErrDesc);
            
            // Try and write the MIF file to the Windows\DASHConfig.mif directory
            string mifFilePath = Path.Combine(Environment.GetEnvironmentVariable("windir"), "DASHConfig.mif");

            try
            {
                if (File.Exists(mifFilePath))
                {
                    File.Delete(mifFilePath);
                }
                
                // Write the .mif to the %WINDIR% directory.
                File.WriteAllText(mifFilePath, formattedMIF, Encoding.UTF8);
            }
            catch (System.Exception ex)
            {
                // If the .MIF file can not be saved in %WINDIR%, save to %USERPROFILE%\TEMP directory.
                if (ex.GetType().Equals(typeof(UnauthorizedAccessException)))
                {
                    // Only an exact UnauthorizedAccessException falls back to the user's temp
                    // folder. Subclasses and any other exception are dropped, and then no MIF file
                    // is written. A failure on this second write is not caught here.
                    mifFilePath = Path.Combine(Path.GetTempPath(), "DASHConfig.mif");
                    if (File.Exists(mifFilePath))
                    {
                        File.Delete(mifFilePath);
                    }
                    
                    // Write the .mif to the %USERPROFILE%\TEMP directory.
                    File.WriteAllText(mifFilePath, formattedMIF, Encoding.UTF8);
                }
            }
        }

        /// <summary>
        /// Validates provided XML against XSD before attempting XML parsing using DOM
        /// </summary>
        public static void ValidateXML()
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            // The schema is an embedded resource. Passing null takes the target namespace from the
            // schema itself.
            schemaSet.Add(null, XmlReader.Create(new StringReader(Properties.Resources.DASHConfigSchema)));

            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ValidationType = ValidationType.Schema;
            settings.Schemas = schemaSet;
            settings.ValidationEventHandler += new ValidationEventHandler(Settings_ValidationEventHandler);
            // The whole file is read into memory and then read to the end. Validation happens only
            // while the reader advances, so the empty loop body is what actually runs it.
            using (XmlReader reader = XmlReader.Create(new StringReader(File.ReadAllText(AppSettings.xmlFileName)), settings))
            {
                while (reader.Read()) ;
            }

            Trace("Input XML validation complete");
        }

        /// <summary>
        /// Delegate to handle errors in XML validation against the the provided XSD
        /// </summary>
        /// <param name="sender">DASHConfigException to be thrown</param>
        /// <param name="e">Exception encountered during XML validation</param>
        static void Settings_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            // This is logged before the severity check, so every validation event reaches the
            // trace even when it does not stop the run.
            Trace("Validation failed: " + e.Message);
            // Warnings abort the run just like errors. The first reported event throws, so at most
            // one problem is ever reported per run.
            if ((e.Severity == XmlSeverityType.Warning) || (e.Severity == XmlSeverityType.Error))
            {
                Utility.TraceException(e.Exception, string.Format("Input XML error. Line: {0}, Position: {1}", e.Exception.LineNumber, e.Exception.LinePosition));
                throw new DASHConfigException(ExitReturnCode.XML_VALIDATION_ERROR, "Input XML Validation failed");
            }
        }
    }
}
