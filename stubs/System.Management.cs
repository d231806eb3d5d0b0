// Stand-in for System.Management on systems other than Windows, where there is no WMI: only the
// types and members that DASHConfig calls. They work on the stand-in TruManage controller that
// TruManageController.cs keeps. Windows builds use the framework's System.Management instead.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace System.Management
{
    /// <summary>
    /// Members here take the default values 0 to 6, unlike System.Management, where for example
    /// String is 8 and Boolean is 11, so casting a CimType to int gives other numbers.
    /// </summary>
    public enum CimType { None, String, Boolean, UInt8, SInt16, UInt16, UInt32 }

    public class InvokeMethodOptions
    {
    }

    public class ObjectGetOptions
    {
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; set; }
    }

    public class ManagementScope
    {
        public ManagementPath Path { get; set; }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            TruManageController.Namespace(Path.Path);
            IsConnected = true;
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }

        public CimType Type
        {
            get { return TruManageController.CimTypeOf(Value); }
        }
    }

    public class PropertyDataCollection
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public PropertyData this[string name]
        {
            get { return new PropertyData(name, owner.GetPropertyValue(name)); }
        }

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return owner.Values.Select(v => new PropertyData(v.Key, v.Value)).GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementBaseObject()
        {
        }

        public object this[string name]
        {
            get { return GetPropertyValue(name); }
            // This setter adds any name, where System.Management throws a ManagementException for
            // a property the object lacks.
            set { Values[name] = value; }
        }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(this); }
        }

        public object GetPropertyValue(string name)
        {
            object value;
            if (!Values.TryGetValue(name, out value))
            {
                // System.Management throws a ManagementException with a not-found error here, not
                // an ArgumentException.
                throw new ArgumentException("Not found: " + name);
            }
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        /// <summary>The controller's instance that this object is a copy of.</summary>
        internal readonly XElement Instance;

        internal ManagementObject(XElement instance)
        {
            Instance = instance;
            Path = new ManagementPath(TruManageController.FullPath(instance));
            foreach (XElement property in instance.Elements("Property"))
            {
                Values[(string)property.Attribute("Name")] = TruManageController.Parse(property);
            }
        }

        public ManagementPath Path { get; private set; }

        /// <summary>Sets a property of this copy, converted to the property's type; Put stores it.</summary>
        public void SetPropertyValue(string name, object value)
        {
            object current = GetPropertyValue(name);
            Values[name] = current is Array ? value : Convert.ChangeType(value, current.GetType(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// This returns nothing, where System.Management's Put returns the ManagementPath of the
        /// stored instance.
        /// </summary>
        public void Put()
        {
            TruManageController.Put(this);
        }

        public void Delete()
        {
            TruManageController.Delete(this);
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            // This ignores the method name and gives an object with no parameters, unlike
            // System.Management, which defines the method's input parameters.
            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            // The options are ignored, and the result holds only ReturnValue, whatever output
            // parameters System.Management would give for the method.
            ManagementBaseObject outParameters = new ManagementBaseObject();
            outParameters["ReturnValue"] = TruManageController.Invoke(this, methodName, inParameters);
            return outParameters;
        }
    }

    public class ManagementObjectCollection
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(List<ManagementBaseObject> objects)
        {
            this.objects = objects;
        }

        public int Count
        {
            get { return objects.Count; }
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects.GetEnumerator());
        }

        public class ManagementObjectEnumerator
        {
            private readonly IEnumerator<ManagementBaseObject> enumerator;

            internal ManagementObjectEnumerator(IEnumerator<ManagementBaseObject> enumerator)
            {
                this.enumerator = enumerator;
            }

            public ManagementBaseObject Current
            {
                get { return enumerator.Current; }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(TruManageController.Query(scope.Path.Path, query.QueryString));
        }
    }

    public class ManagementClass
    {
        private readonly ManagementScope scope;
        private readonly ManagementPath path;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope;
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(TruManageController.Query(scope.Path.Path, "SELECT * from " + path.Path));
        }
    }
}
