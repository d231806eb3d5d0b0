// Stand-in for the Broadcom TruManage controller and its WMI provider, on systems other than
// Windows. The controller's namespaces, instances and role memberships live in
// TruManageController.xml, read from beside DASHConfig.exe or from the file that the
// DASHCONFIG_WMI_STORE environment variable names. It answers the queries that DASHConfig sends,
// does the work of the methods that it invokes, and writes the file back after every change, so
// that the controller keeps its state from run to run.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    internal static class TruManageController
    {
        private const uint Done = 0;
        private const uint InvalidParameter = 1;
        private const uint NoFreeSlot = 2;
        private const int AccountSlots = 10;

        private static readonly Dictionary<CimType, Type> Types = new Dictionary<CimType, Type>
        {
            { CimType.String, typeof(string) },
            { CimType.Boolean, typeof(bool) },
            { CimType.UInt8, typeof(byte) },
            { CimType.SInt16, typeof(short) },
            { CimType.UInt16, typeof(ushort) },
            { CimType.UInt32, typeof(uint) },
        };

        private static readonly string StorePath = Environment.GetEnvironmentVariable("DASHCONFIG_WMI_STORE") ??
                                                   Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TruManageController.xml");

        private static XDocument store;

        private static XDocument Store
        {
            get { return store ?? (store = XDocument.Load(StorePath)); }
        }

        /// <summary>The namespace of a scope path such as \\localhost\root; fails as WMI does when there is none.</summary>
        internal static XElement Namespace(string scopePath)
        {
            string name = Regex.Replace(scopePath, @"^\\\\[^\\]*\\", "");
            XElement ns = Store.Root.Elements("Namespace").FirstOrDefault(n => Same((string)n.Attribute("Name"), name));
            if (ns == null)
            {
                // WMI reports an unknown namespace through a ManagementException, but this stub
                // throws InvalidOperationException.
                throw new InvalidOperationException("Invalid namespace: " + scopePath);
            }
            return ns;
        }

        internal static string FullPath(XElement instance)
        {
            return @"\\" + Environment.MachineName + @"\" + (string)instance.Parent.Attribute("Name") + ":" + RelativePath(instance);
        }

        internal static List<ManagementBaseObject> Query(string scopePath, string query)
        {
            XElement ns = Namespace(scopePath);
            IEnumerable<XElement> found;
            // Only two query shapes are understood here. One is SELECT * from a class with at most
            // one Property="value" test, and the other is ASSOCIATORS OF {path} with only a
            // ResultClass clause. Other WQL that WMI accepts, such as a property list or several
            // conditions, throws ArgumentException here instead of running.
            Match select = Regex.Match(query, @"^SELECT \* from (\w+)(?: WHERE (\w+)=""([^""]*)"")?$", RegexOptions.IgnoreCase);
            Match associators = Regex.Match(query, @"^ASSOCIATORS OF \{(.+)\} WHERE ResultClass = (\w+)$", RegexOptions.IgnoreCase);
            if (select.Success)
            {
                found = Instances(ns, select.Groups[1].Value)
                    .Where(i => !select.Groups[2].Success || Same(Value(i, select.Groups[2].Value), select.Groups[3].Value));
            }
            else if (associators.Success)
            {
                XElement source = Resolve(ns, associators.Groups[1].Value);
                if (source == null)
                {
                    // Where WMI reports an object it cannot find through a ManagementException,
                    // this stub throws ArgumentException.
                    throw new ArgumentException("Not found: " + associators.Groups[1].Value);
                }
                string path = RelativePath(source);
                found = AssociationsOf(ns, path)
                    .SelectMany(a => a.Attributes().Where(end => !Same(end.Value, path)))
                    .Select(end => Resolve(ns, end.Value))
                    .Where(i => Same((string)i.Attribute("Class"), associators.Groups[2].Value));
            }
            else
            {
                throw new ArgumentException("Invalid query: " + query);
            }
            return found.Select(i => (ManagementBaseObject)new ManagementObject(i)).ToList();
        }

        internal static void Put(ManagementObject obj)
        {
            obj.Instance.ReplaceNodes(obj.Values.Select(v => Property(v.Key, v.Value)));
            Save();
        }

        /// <summary>Removes an instance and the role memberships that name it.</summary>
        internal static void Delete(ManagementObject obj)
        {
            string path = RelativePath(obj.Instance);
            AssociationsOf(obj.Instance.Parent, path).Remove();
            obj.Instance.Remove();
            Save();
        }

        internal static uint Invoke(ManagementObject target, string methodName, ManagementBaseObject args)
        {
            XElement ns = target.Instance.Parent;
            uint result;
            switch (methodName)
            {
                case "CreateAccount":
                    result = CreateAccount(ns, args);
                    break;
                case "ModifyRole":
                    result = ModifyRole(ns, args);
                    break;
                case "AssignRoles":
                    result = AssignRoles(ns, args);
                    break;
                case "RequestStateChange":
                    ushort state;
                    result = ushort.TryParse(Convert.ToString(Argument(args, "RequestedState"), CultureInfo.InvariantCulture), out state)
                        ? SetProperty(target.Instance, "RequestedState", state) : InvalidParameter;
                    break;
                default:
                    // Only these four method names are known to this stub. WMI reports a method
                    // the class lacks through a ManagementException, but this stub throws
                    // InvalidOperationException.
                    throw new InvalidOperationException("Method not found: " + methodName);
            }
            if (result == Done)
            {
                Save();
            }
            return result;
        }

        /// <summary>
        /// Creates the CIM_Account "User:n" in the lowest free of the account slots, from the UserID,
        /// UserPassword and OrganizationName of the AccountTemplate embedded instance.
        /// </summary>
        private static uint CreateAccount(XElement ns, ManagementBaseObject args)
        {
            XElement system = Resolve(ns, Argument(args, "System") as string);
            string template = Argument(args, "AccountTemplate") as string;
            if (system == null || template == null)
            {
                return InvalidParameter;
            }
            XElement account = XElement.Parse(template);
            string userId = account.Elements("PROPERTY").Where(p => (string)p.Attribute("NAME") == "UserID")
                                   .Select(p => (string)p.Element("VALUE")).FirstOrDefault();
            string[] password = ArrayValues(account, "UserPassword");
            if (string.IsNullOrEmpty(userId) || password.Length == 0)
            {
                return InvalidParameter;
            }
            int slot = Enumerable.Range(1, AccountSlots)
                                 .FirstOrDefault(n => !Instances(ns, "CIM_Account").Any(a => Value(a, "Name") == "User:" + n));
            if (slot == 0)
            {
                return NoFreeSlot;
            }
            ns.Add(new XElement("Instance", new XAttribute("Class", "CIM_Account"), new XAttribute("Keys", "CreationClassName Name"),
                                Property("CreationClassName", "CIM_Account"),
                                Property("Name", "User:" + slot),
                                Property("SystemName", Value(system, "Name")),
                                Property("UserID", userId),
                                Property("UserPassword", password),
                                Property("OrganizationName", ArrayValues(account, "OrganizationName")),
                                Property("RequestedState", (ushort)2)));
            return Done;
        }

        /// <summary>Sets a role's privileges, or clears them when only RoleLimitedToTargets is given.</summary>
        private static uint ModifyRole(XElement ns, ManagementBaseObject args)
        {
            XElement role = Resolve(ns, Argument(args, "Role") as string);
            string[] privileges = Argument(args, "Privileges") as string[];
            string[] targets = Argument(args, "RoleLimitedToTargets") as string[];
            if (role == null || (privileges == null && (targets == null || targets.Any(t => Resolve(ns, t) == null))))
            {
                return InvalidParameter;
            }
            return SetProperty(role, "Privileges", privileges ?? new string[0]);
        }

        /// <summary>Makes an identity a member of the given roles, and of no others.</summary>
        private static uint AssignRoles(XElement ns, ManagementBaseObject args)
        {
            XElement identity = Resolve(ns, Argument(args, "Identity") as string);
            string[] roles = Argument(args, "Roles") as string[];
            if (identity == null || roles == null || roles.Any(r => r == null || Resolve(ns, r) == null))
            {
                return InvalidParameter;
            }
            string member = RelativePath(identity);
            ns.Elements("Association").Where(a => Same((string)a.Attribute("Member"), member)).Remove();
            ns.Add(roles.Select(r => new XElement("Association",
                                                   new XAttribute("Collection", RelativePath(Resolve(ns, r))),
                                                   new XAttribute("Member", member))));
            return Done;
        }

        internal static CimType CimTypeOf(object value)
        {
            Type type = value is Array ? value.GetType().GetElementType() : value?.GetType();
            return Types.FirstOrDefault(t => t.Value == type).Key;
        }

        internal static object Parse(XElement property)
        {
            string cimType = (string)property.Attribute("Type");
            Type type = Types[(CimType)Enum.Parse(typeof(CimType), cimType.TrimEnd('[', ']'))];
            if (!cimType.EndsWith("[]"))
            {
                return Convert.ChangeType(property.Value, type, CultureInfo.InvariantCulture);
            }
            object[] items = property.Elements("Value").Select(v => Convert.ChangeType(v.Value, type, CultureInfo.InvariantCulture)).ToArray();
            Array array = Array.CreateInstance(type, items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }

        private static XElement Property(string name, object value)
        {
            Array array = value as Array;
            XElement property = new XElement("Property", new XAttribute("Name", name),
                                             new XAttribute("Type", CimTypeOf(value) + (array != null ? "[]" : "")));
            if (array != null)
            {
                property.Add(array.Cast<object>().Select(v => new XElement("Value", Convert.ToString(v, CultureInfo.InvariantCulture))));
            }
            else
            {
                property.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return property;
        }

        private static uint SetProperty(XElement instance, string name, object value)
        {
            instance.Elements("Property").Where(p => (string)p.Attribute("Name") == name).Remove();
            instance.Add(Property(name, value));
            return Done;
        }

        private static object Argument(ManagementBaseObject args, string name)
        {
            object value;
            return args != null && args.Values.TryGetValue(name, out value) ? value : null;
        }

        private static string[] ArrayValues(XElement embeddedInstance, string name)
        {
            return embeddedInstance.Elements("PROPERTY.ARRAY").Where(p => (string)p.Attribute("NAME") == name)
                                   .SelectMany(p => p.Descendants("VALUE")).Select(v => v.Value).ToArray();
        }

        /// <summary>The role memberships that name the instance at this relative path at either end.</summary>
        private static IEnumerable<XElement> AssociationsOf(XElement ns, string path)
        {
            return ns.Elements("Association").Where(a => a.Attributes().Any(end => Same(end.Value, path)));
        }

        private static IEnumerable<XElement> Instances(XElement ns, string className)
        {
            return ns.Elements("Instance").Where(i => Same((string)i.Attribute("Class"), className));
        }

        private static string Value(XElement instance, string name)
        {
            return instance.Elements("Property").Where(p => Same((string)p.Attribute("Name"), name)).Select(p => p.Value).FirstOrDefault();
        }

        /// <summary>The path of an instance relative to its namespace, such as CIM_Role.CreationClassName="CIM_Role",Name="Role:1".</summary>
        private static string RelativePath(XElement instance)
        {
            return (string)instance.Attribute("Class") + "." +
                   string.Join(",", ((string)instance.Attribute("Keys")).Split(' ').Select(k => k + "=\"" + Value(instance, k) + "\""));
        }

        /// <summary>The instance that a full or relative object path names, or null.</summary>
        private static XElement Resolve(XElement ns, string path)
        {
            if (path == null)
            {
                return null;
            }
            string relative = path.StartsWith(@"\\") ? path.Substring(path.IndexOf(':') + 1) : path;
            return ns.Elements("Instance").FirstOrDefault(i => Same(RelativePath(i), relative));
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static void Save()
        {
            Store.Save(StorePath);
        }
    }
}
