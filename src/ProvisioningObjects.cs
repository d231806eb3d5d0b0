namespace DASHConfig
{
    using System;
    using System.Text;
    using System.Xml.Serialization;

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType("Role", AnonymousType = true)]
    public class Role
    {
        private string nameField;
        private string commonNameField;
        private string elementNameField;
        [System.NonSerialized]
        private System.Xml.XmlElement[] InstanceField;

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CommonName
        {
            get
            {
                return this.commonNameField;
            }
            set
            {
                this.commonNameField = value;
            }
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string ElementName
        {
            get
            {
                return this.elementNameField;
            }
            set
            {
                this.elementNameField = value;
            }
        }

        [XmlAnyElement]
        public System.Xml.XmlElement[] Instance
        {
            get
            {
                return this.InstanceField;
            }
            set
            {
                this.InstanceField = value;
            }
        }
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot("INSTANCE", Namespace = "", IsNullable = false)]
    public class EmbeddedInstance
    {
        private string attrClassName;
        private InstanceProperty[] ipProperties;
        private InstancePropertyArray[] ipaPropertyArrays;

        public EmbeddedInstance()
        {
        }

        public EmbeddedInstance(EmbeddedInstance inst)
        {
            this.attrClassName = inst.attrClassName;
            this.ipProperties = inst.ipProperties;
            this.ipaPropertyArrays = inst.ipaPropertyArrays;
        }

        [XmlElement("PROPERTY", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InstanceProperty[] Properties
        {
            get
            {
                return this.ipProperties;
            }
            set
            {
                this.ipProperties = value;
            }
        }

        [XmlElement("PROPERTY.ARRAY", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InstancePropertyArray[] PropertyArrays
        {
            get
            {
                return this.ipaPropertyArrays;
            }
            set
            {
                this.ipaPropertyArrays = value;
            }
        }

        [XmlAttribute("CLASSNAME", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string InstanceClassName
        {
            get
            {
                return this.attrClassName;
            }
            set
            {
                this.attrClassName = value;
            }
        }
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot("PROPERTY", IsNullable = false)]
    public class InstanceProperty
    {
        private string strValue;
        private string attrName;
        private string attrType;

        [XmlElement("VALUE", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Value
        {
            get
            {
                return this.strValue;
            }
            set
            {
                this.strValue = value;
            }
        }

        [XmlAttribute("NAME")]
        public string Name
        {
            get
            {
                return this.attrName;
            }
            set
            {
                this.attrName = value;
            }
        }

        [XmlAttribute("TYPE")]
        public string Type
        {
            get
            {
                return this.attrType;
            }
            set
            {
                this.attrType = value;
            }
        }
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot("PROPERTY.ARRAY", IsNullable = false)]
    public class InstancePropertyArray
    {
        private InstancePropertyArrayValue[] ipavValue;
        private string attrName;
        private string attrType;

        [XmlArray("VALUE.ARRAY", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("VALUE", typeof(InstancePropertyArrayValue), Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public InstancePropertyArrayValue[] ValueArray
        {
            get
            {
                return this.ipavValue;
            }
            set
            {
                this.ipavValue = value;
            }
        }

        [XmlAttribute("NAME")]
        public string Name
        {
            get
            {
                return this.attrName;
            }
            set
            {
                this.attrName = value;
            }
        }

        [XmlAttribute("TYPE")]
        public string Type
        {
            get
            {
                return this.attrType;
            }
            set
            {
                this.attrType = value;
            }
        }
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    public class InstancePropertyArrayValue
    {
        private string strValue;

        public InstancePropertyArrayValue()
        {
        }

        public InstancePropertyArrayValue(string val)
        {
            this.strValue = val;
        }

        [XmlText]
        public string Value
        {
            get
            {
                return this.strValue;
            }
            set
            {
                this.strValue = value;
            }
        }
    }

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [XmlType(AnonymousType = true)]
    [XmlRoot("DASHPROVISIONSETTINGS", Namespace = "", IsNullable = false)]
	public class DASHTargetSettings
    {
		private ManagementTarget mt;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("MANAGEMENTTARGET", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public ManagementTarget Target
        {
			get
            {
				return this.mt;
			}
			set
            {
				this.mt = value;
			}
		}
	}

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
	[XmlType(AnonymousType = true)]
    [XmlRoot("MANAGEMENTTARGET", IsNullable = false)]
	public class ManagementTarget
    {
		private GlobalSettings gs;
		private DASHUser[] arrayUsers;
		private ActiveDirectorySettings ads;

		[XmlElement("GLOBAL", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public GlobalSettings Global
        {
			get
            {
				return this.gs;
			}
			set
            {
				this.gs = value;
			}
		}

		[XmlArray("USERS", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("USER", typeof(DASHUser), IsNullable=false, Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DASHUser[] Users
        {
			get
            {
				return this.arrayUsers;
			}
			set
            {
				this.arrayUsers = value;
			}
		}

		[XmlElement("ACTIVEDIRECTORY", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public ActiveDirectorySettings ADSettings
        {
			get
            {
				return this.ads;
			}
			set
            {
				this.ads = value;
			}
		}
	}

    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
	[XmlType(AnonymousType = true)]
	[XmlRoot("GLOBAL", Namespace="", IsNullable=false)]
	public class GlobalSettings
	{
		private bool DASHTargetEnable;
		private bool DASHTargetSpecified;
		private HTTPSSettings hss;
		private HTTPSettings hs;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ENABLEDASHTARGET {
			get {
				return this.DASHTargetEnable;
			}
			set {
				this.DASHTargetEnable = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ENABLEDASHTARGETSpecified {
			get {
				return this.DASHTargetSpecified;
			}
			set {
				this.DASHTargetSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public HTTPSSettings HTTPS {
			get {
				return this.hss;
			}
			set {
				this.hss = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public HTTPSettings HTTP {
			get {
				return this.hs;
			}
			set {
				this.hs = value;
			}
		}
	}

	[XmlType(AnonymousType=true)]
    [System.Serializable()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.1432")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("HTTPS", Namespace="", IsNullable=false)]
	public class HTTPSSettings {
		private bool bEnableSupport;
		private bool EnableSpecified;
		private short nPort;
		private bool PortSpecified;
		private string strRealm;
		private bool RealmSpecified;
		private HTTPSTargetToConsole Target2Console;
		private HTTPSConsoleToTarget Console2Target;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ENABLESUPPORT {
			get
            {
				return this.bEnableSupport;
			}
			set
            {
				this.bEnableSupport = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ENABLESUPPORTSpecified {
			get
            {
				return this.EnableSpecified;
			}
			set
            {
				this.EnableSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public short TCPIPPORT {
			get
            {
				return this.nPort;
			}
			set
            {
				this.nPort = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool TCPIPPORTSpecified {
			get
            {
				return this.PortSpecified;
			}
			set
            {
				this.PortSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string HTTPREALM {
			get
            {
				return this.strRealm;
			}
			set
            {
				this.strRealm = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool HTTPREALMSpecified {
			get
            {
				return this.RealmSpecified;
			}
			set
            {
				this.RealmSpecified = value;
			}
		}

		[XmlElementAttribute("HTTPSTARGETTOCONSOLE", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public HTTPSTargetToConsole TargetToConsole {
			get
            {
				return this.Target2Console;
			}
			set
            {
				this.Target2Console = value;
			}
		}

		[XmlElementAttribute("HTTPSCONSOLETOTARGET", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public HTTPSConsoleToTarget ConsoleToTarget {
			get
            {
				return this.Console2Target;
			}
			set
            {
				this.Console2Target = value;
			}
		}
	}

	[XmlTypeAttribute(AnonymousType = true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("HTTPSTARGETTOCONSOLE", Namespace="", IsNullable=false)]
    public class HTTPSTargetToConsole
    {
		private string strCertificateFilePath;
		[XmlElement("CERTIFICATEPATH", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string CertificatePath {
			get
            {
				return this.strCertificateFilePath;
			}
			set
            {
				this.strCertificateFilePath = value;
			}
		}
	}

	[XmlType(AnonymousType = true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("HTTPSCONSOLETOTARGET", Namespace="", IsNullable=false)]
    public class HTTPSConsoleToTarget {
		private string strCertificateFilePath;

		[XmlElement("CERTIFICATEPATH", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string CertificatePath {
			get
            {
				return this.strCertificateFilePath;
			}
			set
            {
				this.strCertificateFilePath = value;
			}
		}
	}

	[XmlType(AnonymousType=true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("HTTP", Namespace="", IsNullable=false)]
    public class HTTPSettings {
		private bool bEnableSupport;
		private bool EnableSpecified;
		private bool bLimitToDiscovery;
		private bool LimitSpecified;
		private short nPort;
		private bool PortSpecified;
		private string strRealm;
		private bool RealmSpecified;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ENABLESUPPORT {
			get
            {
				return this.bEnableSupport;
			}
			set
            {
				this.bEnableSupport = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ENABLESUPPORTSpecified {
			get
            {
				return this.EnableSpecified;
			}
			set
            {
				this.EnableSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool LIMITTODISCOVERY {
			get
            {
				return this.bLimitToDiscovery;
			}
			set
            {
				this.bLimitToDiscovery = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool LIMITTODISCOVERYSpecified {
			get
            {
				return this.LimitSpecified;
			}
			set
            {
				this.LimitSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public short TCPIPPORT {
			get
            {
				return this.nPort;
			}
			set
            {
				this.nPort = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool TCPIPPORTSpecified {
			get
            {
				return this.PortSpecified;
			}
			set
            {
				this.PortSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string HTTPREALM {
			get
            {
				return this.strRealm;
			}
			set
            {
				this.strRealm = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool HTTPREALMSpecified {
			get
            {
				return this.RealmSpecified;
			}
			set
            {
				this.RealmSpecified = value;
			}
		}
	}

	[XmlType(AnonymousType=true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("USER", Namespace="", IsNullable=false)]
    public class DASHUser {
		private string strUserID;
		private bool UserIDSpecified;
		private string strPassword;
		private bool PasswordSpecified;
		private string strOrganization;
		private bool OrganizationSpecified;
		private bool bEnableAccount;
		private bool EnableSpecified;
		private DASHRole[] arrayRoles;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string USERID {
			get
            {
				return this.strUserID;
			}
			set
            {
				this.strUserID = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool USERIDSpecified {
			get
            {
				return this.UserIDSpecified;
			}
			set
            {
				this.UserIDSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string PASSWORD {
			get
            {
				return this.strPassword;
			}
			set
            {
				this.strPassword = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool PASSWORDSpecified {
			get
            {
				return this.PasswordSpecified;
			}
			set
            {
				this.PasswordSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string ORGANIZATION {
			get
            {
				return this.strOrganization;
			}
			set
            {
				this.strOrganization = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ORGANIZATIONSpecified {
			get
            {
				return this.OrganizationSpecified;
			}
			set
            {
				this.OrganizationSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ENABLE {
			get
            {
				return this.bEnableAccount;
			}
			set
            {
				this.bEnableAccount = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ENABLESpecified {
			get
            {
				return this.EnableSpecified;
			}
			set
            {
				this.EnableSpecified = value;
			}
		}

		[XmlArrayAttribute("ROLES", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItemAttribute("ROLE", typeof(DASHRole), IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DASHRole[] Roles {
			get
            {
				return this.arrayRoles;
			}
			set
            {
				this.arrayRoles = value;
			}
		}
	}
    
    [XmlType(AnonymousType = true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ROLE", Namespace="", IsNullable=false)]
    public class DASHRole
    {		
        private string strRole;        
               
        [System.Xml.Serialization.XmlTextAttribute()]
		public string Value {
			get
            {
				return this.strRole;
			}
			set
            {
				this.strRole = value;
			}
		}
    }

	[XmlTypeAttribute(AnonymousType = true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ACTIVEDIRECTORY", Namespace="", IsNullable=false)]
    public class ActiveDirectorySettings {
		private bool EnableADSupport;
		private bool bEnableSpecified;
		private string strAD_SPNAcct;
		private bool bSPNAcctSpecified;
		private string strPassword;
		private bool bPasswordSpecified;
		private DASHADGroup[] arrayADGroups;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public bool ENABLESUPPORT {
			get
            {
				return this.EnableADSupport;
			}
			set
            {
				this.EnableADSupport = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ENABLESUPPORTSpecified {
			get
            {
				return this.bEnableSpecified;
			}
			set
            {
				this.bEnableSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string ACTIVEDIRECTORY_SPNACCOUNT {
			get
            {
				return this.strAD_SPNAcct;
			}
			set
            {
				this.strAD_SPNAcct = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool ACTIVEDIRECTORY_SPNACCOUNTSpecified {
			get
            {
				return this.bSPNAcctSpecified;
			}
			set
            {
				this.bSPNAcctSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string SPNACCOUNT_PASSWORD {
			get
            {
				return this.strPassword;
			}
			set
            {
				this.strPassword = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool SPNACCOUNT_PASSWORDSpecified {
			get
            {
				return this.bPasswordSpecified;
			}
			set
            {
				this.bPasswordSpecified = value;
			}
		}

		[XmlArray("ACTIVEDIRECTORY_GROUPS", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("ACTIVEDIRECTORY_GROUP", typeof(DASHADGroup), IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DASHADGroup[] ADGroups {
			get
            {
				return this.arrayADGroups;
			}
			set
            {
				this.arrayADGroups = value;
			}
		}
	}

	[XmlTypeAttribute(AnonymousType = true)]
    [System.Serializable()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlRootAttribute("ACTIVEDIRECTORY_GROUP", Namespace="", IsNullable=false)]
    public class DASHADGroup {
		private string strGroupName;
		private bool bGroupNameSpecified;
		private string strObjectSID;
		private bool bObjectSIDSpecified;
		private DASHRole[] arrayRoles;

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string GROUPNAME {
			get
            {
				return this.strGroupName;
			}
			set
            {
				this.strGroupName = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool GROUPNAMESpecified {
			get
            {
				return this.bGroupNameSpecified;
			}
			set
            {
				this.bGroupNameSpecified = value;
			}
		}

		[XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string OBJECTSID {
			get
            {
				return this.strObjectSID;
			}
			set
            {
				this.strObjectSID = value;
			}
		}

		[XmlIgnoreAttribute()]
		public bool OBJECTSIDSpecified {
			get
            {
				return this.bObjectSIDSpecified;
			}
			set
            {
				this.bObjectSIDSpecified = value;
			}
		}

		[XmlArray("ROLES", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("ROLE", typeof(DASHRole), IsNullable=false, Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public DASHRole[] Roles {
			get
            {
				return this.arrayRoles;
			}
			set
            {
				this.arrayRoles = value;
			}
		}
	}

    /// <summary>
    /// Represents an Account instance
    /// </summary>
    public class Account : EmbeddedInstance
    {
        public Account()
        {
        }

        /// <summary>
        /// Constructor that takes DASHUser to construct an Account object
        /// </summary>
        /// <param name="user">the DASHUser object as input</param>
        public Account(DASHUser user)
        {
            this.InstanceClassName = "CIM_Account";
            
            //Associate attributes to the Account
            this.Properties = new InstanceProperty[1];
            InstanceProperty prop = new InstanceProperty();

            prop.Name = "UserID";
            prop.Type = "string";
            prop.Value = user.USERID;
            this.Properties[0] = prop;

            if (user.ORGANIZATIONSpecified)
                this.PropertyArrays = new InstancePropertyArray[2];
            else
                this.PropertyArrays = new InstancePropertyArray[1];
            InstancePropertyArray propArray = new InstancePropertyArray();

            propArray.Name = "UserPassword";
            propArray.Type = "string";
            propArray.ValueArray = new InstancePropertyArrayValue[1];
            propArray.ValueArray[0] = new InstancePropertyArrayValue(ConvertStringToLengthEncByteString(user.PASSWORD));
            this.PropertyArrays[0] = propArray;

            if (user.ORGANIZATIONSpecified)
            {
                propArray = new InstancePropertyArray();

                propArray.Name = "OrganizationName";
                propArray.Type = "string";
                propArray.ValueArray = new InstancePropertyArrayValue[1];
                propArray.ValueArray[0] = new InstancePropertyArrayValue(user.ORGANIZATION);
                this.PropertyArrays[1] = propArray;
            }
        }

        /// <summary>
        /// Converts a string to a length - encoded byte string
        /// </summary>
        /// <param name="strPassWord">string to be converted</param>
        /// <returns>the converted length - encoded byte string</returns>
        public string ConvertStringToLengthEncByteString(string strPassWord)
        {
            StringBuilder buf = new StringBuilder();
            int nLength = strPassWord.Length;
            buf.AppendFormat("0x{0:x8}", (nLength+4));
            foreach(Char b in strPassWord)
		    {
                // Since the intent is to place only extended ascii characters in the LEBS only
                // characters less than or equal to 255 are considered.
                if (b <= 255)
                {
                    buf.AppendFormat("{0:x2}", Convert.ToByte(b));
                }
		    }

            return buf.ToString();
        }
    }
}
