using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace DASHConfig.Tests
{
    public class ProvisioningTests
    {
        private const string Provisioned = "DASH system was successfully provisioned.";

        /// <summary>
        /// Every user gets the same password and is enabled; only the USERID and the role names
        /// vary from case to case.
        /// </summary>
        private static XElement User(string id, params string[] roles)
        {
            return new XElement("USER", new XElement("USERID", id), new XElement("PASSWORD", "Passw0rd"),
                                new XElement("ENABLE", true), new XElement("ROLES", roles.Select(r => new XElement("ROLE", r))));
        }

        /// <summary>
        /// Searches the whole store across namespaces and compares class names case-sensitively.
        /// </summary>
        private static IEnumerable<XElement> Instances(XElement controller, string className)
        {
            return controller.Descendants("Instance").Where(i => (string)i.Attribute("Class") == className);
        }

        private static string Property(XElement instance, string name)
        {
            // Single throws when the property is missing or appears twice, so that case fails the
            // test rather than giving an empty value.
            return instance.Elements("Property").Single(p => (string)p.Attribute("Name") == name).Value;
        }

        private static XElement Single(XElement controller, string className)
        {
            return Instances(controller, className).Single();
        }

        /// <summary>The ElementNames of the roles whose member the instance with this key is.</summary>
        private static string[] RolesOf(XElement controller, string memberKey)
        {
            // The Member key includes its quotes, so "\"Identity:1\"" never matches a member
            // ending in Identity:11". The role's Name is taken from the Collection path, such as
            // Role:1 from CIM_Role.CreationClassName="CIM_Role",Name="Role:1", and is then mapped
            // to that role's ElementName.
            return controller.Descendants("Association")
                             .Where(a => ((string)a.Attribute("Member")).EndsWith(memberKey))
                             .Select(a => Regex.Match((string)a.Attribute("Collection"), ",Name=\"(.*)\"").Groups[1].Value)
                             .Select(name => Property(Instances(controller, "CIM_Role").Single(r => Property(r, "Name") == name), "ElementName"))
                             .ToArray();
        }

        /// <summary>UserID to its account's roles and requested state, the slot n of account User:n being Identity:n.</summary>
        private static Dictionary<string, string> Accounts(XElement controller)
        {
            // For Name "User:3", Substring(5) gives "3", so the account's roles are those of
            // "Identity:3". The value is the comma-joined roles, a space and RequestedState, such
            // as "Administrator 2"; ToDictionary throws if two accounts share a UserID.
            return Instances(controller, "CIM_Account").ToDictionary(
                a => Property(a, "UserID"),
                a => string.Join(",", RolesOf(controller, "\"Identity:" + Property(a, "Name").Substring(5) + "\"")) +
                     " " + Property(a, "RequestedState"));
        }

        [Fact]
        public void ExampleConfigurationProvisionsTheController()
        {
            using (Workspace ws = new Workspace())
            {
                Assert.Equal(0, ws.Run("-xf:" + ws.Example()));
                Assert.Contains(Provisioned, ws.Output);

                XElement controller = ws.Controller;
                Assert.Equal(new Dictionary<string, string> { { "dashadmin", "Administrator 2" }, { "dashoperator", "Operator 6" } },
                             Accounts(controller));
                // Each identity is keyed by its one role, and Single fails the test if an identity
                // belongs to no role or to several.
                Dictionary<string, string> sids = Instances(controller, "WELNELOR_ADIdentity").ToDictionary(
                    i => RolesOf(controller, "\"" + Property(i, "InstanceID") + "\"").Single(), i => Property(i, "SecurityIdentifier"));
                Assert.Equal("S-1-5-21-1004336348-1177238915-682003330-1001", sids["Administrator"]);
                Assert.Equal("S-1-5-21-1004336348-1177238915-682003330-1002", sids["ReadOnly"]);
                Assert.Equal("S-0-0", sids["Operator"]);
                Assert.Equal("623", Property(Single(controller, "WELNELOR_OOBManagementHTTPSetting"), "Port"));
                Assert.Equal("664", Property(Single(controller, "WELNELOR_OOBManagementHTTPSSetting"), "Port"));
                Assert.Equal("2", Property(Single(controller, "WELNELOR_OOBManagementService"), "RequestedState"));
                Assert.Equal("True", Property(Single(controller, "WELNELOR_OOBManagementADSetting"), "Enabled"));

                // This second run uses the same store with the last USER removed, and afterwards
                // only dashadmin may remain, so an account left out of the configuration must be
                // gone after the run.
                Assert.Equal(0, ws.Run("-xf:" + ws.Example(t => t.Element("USERS").Elements().Last().Remove())));
                Assert.Equal(new[] { "dashadmin" }, Accounts(ws.Controller).Keys);
            }
        }

        [Theory]
        [InlineData("", "Invalid USERID specified. Instance is with a missing UserID")]
        [InlineData("unknownrole", "Invalid USER instance found")]
        public void RejectedUserIsSkippedAndTheOthersAreCreated(string userId, string reason)
        {
            using (Workspace ws = new Workspace())
            {
                // AddFirst puts the rejected user ahead of the valid ones, so the run must still
                // exit 0 and create both example accounts after printing the skip message.
                string xml = ws.Example(t => t.Element("USERS").AddFirst(User(userId, "Auditor")));

                Assert.Equal(0, ws.Run("-xf:" + xml));
                Assert.Contains("Create account skipped for <" + userId + ">, " + reason, ws.Output);
                Assert.Equal(new[] { "dashadmin", "dashoperator" }, Accounts(ws.Controller).Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void UnknownRoleBesideAKnownOneIsLeftOutOfTheAssignment()
        {
            using (Workspace ws = new Workspace())
            {
                // Of ReadOnly and Auditor, only ReadOnly may end up among the account's roles, and
                // the account's RequestedState must still be 2.
                string xml = ws.Example(t => t.Element("USERS").AddFirst(User("auditor", "ReadOnly", "Auditor")));

                Assert.Equal(0, ws.Run("-xf:" + xml));
                Assert.Equal("ReadOnly 2", Accounts(ws.Controller)["auditor"]);
            }
        }

        [Fact]
        public void OnlyTenUsersAreCreated()
        {
            using (Workspace ws = new Workspace())
            {
                // This replaces every example user with eleven ReadOnly users, user1 to user11,
                // and the test expects the warning, ten accounts, and no account for user11.
                string xml = ws.Example(t => t.Element("USERS").ReplaceNodes(
                    Enumerable.Range(1, 11).Select(n => User("user" + n, "ReadOnly"))));

                Assert.Equal(0, ws.Run("-xf:" + xml));
                Assert.Contains("Too many users defined in the XML configuration file", ws.Output);
                Dictionary<string, string> accounts = Accounts(ws.Controller);
                Assert.Equal(10, accounts.Count);
                Assert.DoesNotContain("user11", accounts.Keys);
            }
        }

        [Fact]
        public void ConsoleToTargetCertificateIsTrustedByTheHttpsSetting()
        {
            using (Workspace ws = new Workspace())
            {
                // The bytes are arbitrary; the test only checks that the TrustedCACertificate
                // array holds them unchanged and in order, with each Value element parsed as one
                // byte.
                byte[] certificate = { 0x30, 0x82, 0x01, 0x0a, 0xff };
                File.WriteAllBytes(ws.PathOf("console.cer"), certificate);
                string xml = ws.Example(t => t.Element("GLOBAL").Element("HTTPS").Add(
                    new XElement("HTTPSCONSOLETOTARGET", new XElement("CERTIFICATEPATH", "console.cer"))));

                Assert.Equal(0, ws.Run("-xf:" + xml));
                XElement setting = Single(ws.Controller, "WELNELOR_OOBManagementHTTPSSetting");
                Assert.Equal(certificate, setting.Elements("Property").Single(p => (string)p.Attribute("Name") == "TrustedCACertificate")
                                                 .Elements("Value").Select(v => byte.Parse(v.Value)));
            }
        }
    
        [Theory]
        [InlineData("console.cer", "with a client certificate, but HTTP is enabled and not limited to discovery")]
        [InlineData(null, "without an HTTPS client certificate path, and HTTP is enabled and not limited to discovery")]
        public void HttpBeyondDiscoveryBesideHttpsIsWarnedAbout(string certificate, string warning)
        {
            using (Workspace ws = new Workspace())
            {
                // Only whether a certificate path is given matters here, so the file holds plain
                // text; with a null certificate, CERTIFICATEPATH is written as an empty element.
                File.WriteAllText(ws.PathOf("console.cer"), "certificate");
                string xml = ws.Example(t =>
                {
                    // HTTP stays enabled but is no longer limited to discovery, which must give a
                    // security warning while the run still exits 0.
                    t.Element("GLOBAL").Element("HTTP").Element("LIMITTODISCOVERY").Value = "false";
                    t.Element("GLOBAL").Element("HTTPS").Add(new XElement("HTTPSCONSOLETOTARGET", new XElement("CERTIFICATEPATH", certificate)));
                });

                Assert.Equal(0, ws.Run("-xf:" + xml));
                Assert.Contains("Security warning: HTTPS is enabled " + warning, ws.Output);
            }
        }

        [Fact]
        public void SuccessfulRunDeletesTheXmlAndWritesASuccessMif()
        {
            using (Workspace ws = new Workspace())
            {
                string xml = ws.Example();

                // -dxf deletes the input file on success as well as on failure.
                Assert.Equal(0, ws.Run("-xf:" + xml, "-dxf", "-mif"));
                Assert.False(File.Exists(ws.PathOf(xml)));
                Assert.Contains("VALUE = \"Success\"", File.ReadAllText(ws.PathOf("DASHConfig.mif")));
            }
        }

        [Fact]
        public void ProvisioningThatFailsEveryAttemptEndsAsAFailure()
        {
            using (Workspace ws = new Workspace())
            {
                XElement controller = ws.Controller;
                // Removing the HTTPS client setting from the workspace's store must make every
                // attempt fail, and the output has to reach "Attempt: 3/3" without the success
                // message.
                Single(controller, "WELNELOR_OOBManagementHTTPSClientSetting").Remove();
                // This saves to the workspace copy, the file that Run names in
                // DASHCONFIG_WMI_STORE, so the program sees the edit.
                controller.Save(ws.PathOf("TruManageController.xml"));

                Assert.NotEqual(0, ws.Run("-xf:" + ws.Example(), "-mif"));
                Assert.Contains("Attempt: 3/3", ws.Output);
                Assert.DoesNotContain(Provisioned, ws.Output);
                Assert.Contains("VALUE = \"Failed\"", File.ReadAllText(ws.PathOf("DASHConfig.mif")));
            }
        }

        [Fact]
        public void GroupWithoutObjectSidIsSkippedAndTheNextGroupIsVerified()
        {
            using (Workspace ws = new Workspace())
            {
                // Removing the first OBJECTSID must give a warning for that group while the run
                // still exits 0. The SID checked afterwards is the one the first test expects on
                // the ReadOnly identity.
                string xml = ws.Example(t => t.Element("ACTIVEDIRECTORY").Descendants("OBJECTSID").First().Remove());

                Assert.Equal(0, ws.Run("-xf:" + xml));
                Assert.Contains("Invalid ACTIVEDIRECTORY_GROUP instance is defined", ws.Output);
                Assert.Contains("S-1-5-21-1004336348-1177238915-682003330-1002",
                                Instances(ws.Controller, "WELNELOR_ADIdentity").Select(i => Property(i, "SecurityIdentifier")));
            }
        }
    }
}
