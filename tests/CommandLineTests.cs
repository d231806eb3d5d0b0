/*
 * Runs DASHConfig.exe in a fresh Workspace for each case and checks only how it handles its
 * command line: the exit code and the printed text for help and version, bad or missing arguments,
 * a missing or schema-breaking XML file, appending the trace to a log file, and deleting the XML
 * and writing a MIF on a failed run.
 */
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using Xunit;

namespace DASHConfig.Tests
{
    public class CommandLineTests
    {
        [Theory]
        [InlineData("-help", "DASHConfig [-v] [-help] [-xf:xmlfile] [-dxf] [-mif] [-lf:logfile]")]
        [InlineData("-v", "DASHConfig v1.0.0.0")]
        public void HelpAndVersionPrintTheirTextAndSucceed(string option, string text)
        {
            using (Workspace ws = new Workspace())
            {
                // Help and version are expected to exit with 0 without any XML file.
                Assert.Equal(0, ws.Run(option));
                Assert.Contains(text, ws.Output);
            }
        }

        [Theory]
        [InlineData()]
        [InlineData("-xf:config.xml", "-unknown")]
        public void MissingOrUnknownArgumentPrintsTheSyntaxMessage(params string[] args)
        {
            using (Workspace ws = new Workspace())
            {
                // The empty InlineData runs with no arguments at all, and the second case adds an
                // unknown option beside a valid -xf; both must give -1.
                Assert.Equal(-1, ws.Run(args));
                Assert.Contains("The syntax of the command is incorrect", ws.Output);
            }
        }

        [Fact]
        public void MissingXmlFileExitsWithInvalidInputFile()
        {
            using (Workspace ws = new Workspace())
            {
                // A path under -xf that does not exist in the workspace gives -2 rather than the
                // validation code -7.
                Assert.Equal(-2, ws.Run("-xf:missing.xml"));
                Assert.Contains("XML input file is invalid.", ws.Output);
            }
        }

        [Theory]
        [InlineData("GLOBAL/ENABLEDASHTARGET", "yes")]
        [InlineData("ACTIVEDIRECTORY", null)]
        public void FileThatBreaksTheSchemaFailsValidation(string element, string value)
        {
            using (Workspace ws = new Workspace())
            {
                // A null value removes the element and any other value replaces its text, so this
                // run gets either an ENABLEDASHTARGET of "yes" or no ACTIVEDIRECTORY at all; the
                // test expects both to fail validation with ExitReturnCode.XML_VALIDATION_ERROR.
                string xml = ws.Example(t =>
                {
                    if (value == null)
                    {
                        t.XPathSelectElement(element).Remove();
                    }
                    else
                    {
                        t.XPathSelectElement(element).Value = value;
                    }
                });

                Assert.Equal(ExitReturnCode.XML_VALIDATION_ERROR, ws.Run("-xf:" + xml));
                Assert.Contains("Input XML Validation failed", ws.Output);
            }
        }

        [Fact]
        public void LogFileOptionAppendsTheTrace()
        {
            using (Workspace ws = new Workspace())
            {
                // The earlier text must still be there at the start of the log afterwards, which
                // shows that -lf appends rather than overwrites, even though this run fails on
                // missing.xml.
                File.WriteAllText(ws.PathOf("run.log"), "earlier run\n");

                ws.Run("-lf:run.log", "-xf:missing.xml");

                string log = File.ReadAllText(ws.PathOf("run.log"));
                Assert.StartsWith("earlier run\n", log);
                Assert.Contains("logging started in", log);
                Assert.Contains("XML input file is invalid.", log);
            }
        }

        [Fact]
        public void ErrorExitDeletesTheXmlAndWritesAFailedMif()
        {
            using (Workspace ws = new Workspace())
            {
                // A TCP port above 65535 has to fail validation, so with -dxf and -mif the run
                // must still delete its input and write a MIF that records both "Failed" and the
                // reason.
                string xml = ws.Example(t => t.Element("GLOBAL").Element("HTTP").Element("TCPIPPORT").Value = "70000");

                ws.Run("-xf:" + xml, "-dxf", "-mif");

                Assert.False(File.Exists(ws.PathOf(xml)));
                string mif = File.ReadAllText(ws.PathOf("DASHConfig.mif"));
                Assert.Contains("VALUE = \"Failed\"", mif);
                Assert.Contains("VALUE = \"Input XML Validation failed\"", mif);
            }
        }
    }
}
