using System;
using System.Management;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Resources;

namespace DASHConfig
{
	/// <summary>
	/// This will be the base class that each vendor implementation will have to
	/// extend prior to calling the Init method. This class will have to implement
	/// various methods that all vendors must support. (i.e. install/uninstall)
	/// </summary>
	internal abstract class Configurator
	{
		/// <summary>
		/// The proxy ManagementScope object to our provider on the computer that
		/// the script is executing on.
		/// </summary>
		protected ManagementScope ms;

		/// <summary>
		/// Reads the "dc.xml" file and populates the structure with the data that has been
		/// read from the XML file.
		/// </summary>
		/// <param name="dtSettingsXML">[OUT] The structure to hold the data from the xmlFile parameter.</param>
		/// <returns>Zero on success, non-zero otherwise</returns>
		public abstract int ConfigureTarget(DASHTargetSettings dtSettingsXML);

		/// <summary>
		/// Lists the namespaces directly under root on the local machine and matches their Name
		/// property, ignoring case. provider is written only on a match. No match and any exception
		/// both give false; the exception is traced first.
		/// </summary>
		public static bool ProviderInstalled(ref string provider)
		{
			try
			{
				// This local scope is separate from the ms field.
				ManagementScope ms = new ManagementScope();
				if (ms != null)
				{
					ms.Path = new ManagementPath("\\\\localhost\\root");
					ms.Connect();
					if (ms.IsConnected)
					{
						// Query all Namespace objects and check if the provider namespace is installed
						ManagementObjectSearcher searcher = new ManagementObjectSearcher(ms, new ObjectQuery("SELECT * from __Namespace"));
						if (searcher != null)
						{
							ManagementObjectCollection collection = searcher.Get();
							if (collection != null)
							{
								foreach (ManagementObject nsObjInstance in collection)
								{
									bool foundProvider = false;
									foreach (PropertyData pData in nsObjInstance.Properties)
									{
										if (pData.Type == CimType.String)
										{
											if (pData.Name.Equals("Name", StringComparison.InvariantCultureIgnoreCase))
											{
												string nsName = Convert.ToString(pData.Value);
												if (nsName.Equals("WelnelorBnxNS", StringComparison.InvariantCultureIgnoreCase))
												{
													provider = "WelnelorBnxNS";
													foundProvider = true;
													break;
												}
											}
										}
									}
									if (foundProvider)
									{
										return true;
									}
								}
							}
						}
					}
				}
				return false;
			}
			catch (Exception ex)
			{
				Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
				return false;
			}
		}

		/// <summary>
		/// Clears out the CIM_Role instances on the target.
		/// </summary>
		protected virtual void ClearVendorRoles()
		{
		}
		
		/// <summary>
		/// This method looks through the Embedded.xsd and Embedded.wsdl to find the Role Xml Nodes
		/// and Embedded Instances of Roles that need to be instantiated when creating a CIM_Account
		/// </summary>
		protected virtual void SetupVendorDefaultRoles()
		{
		}

		/// <summary>
		/// This method will be used to compare each of the role instances and settings from the WMI data
		/// with the values read from the XML file.
		/// </summary>
		virtual public int CompareXMLSettings(ref Dictionary<string, string> dictRoles,
		                                 DASHTargetSettings dtSettingsXML,
		                                 DASHTargetSettings dtSettingsWMI)
		{
			return 0;
		}

		virtual public int ReadDataFromWMI(ref Dictionary<string, string> dictRoles, DASHTargetSettings dtSettingsWMI, ActiveDirectorySettings ads)
		{
			return 0;
		}



		/// <summary>
		/// Vendor implementation will setup the USERACCESSTHROUGHHTTPSONLY,
		/// USERACCESSTHROUGHHTTPSIFAVAILABLE, APPLICATIONGROUPCASESENSITIVE,
		/// APPLICATIONGROUPDELIMITER, parameters and create, if needed, and enable/disable 
		/// the AdminZone if data is available for them.
		/// </summary>
		virtual protected int SetupVendorGlobalTargetSettings(GlobalSettings gs)
		{
			return 0; // This will be overridden by the vendor implementation
		}


		/// <summary>
		/// Vendor implementation should add any vendor specific configuration settings that
		/// need to be applied for the CIM_AdminDomain.
		/// </summary>
		virtual protected int SetupVendorActiveDirectorySettings(ActiveDirectorySettings ads, ref Dictionary<string, string> dictRoles)
		{
			return 0; // This will be overridden by the vendor implementation
		}

		/// <summary>
		/// Runs in a fixed order: roles are cleared and rebuilt before accounts, because
		/// SetupAccounts and ValidDASHUser only accept role names found in dictRoles. The ms field
		/// must be set before this is called. Any non-zero step result returns at once, so later
		/// steps and VerifySettings are skipped and earlier changes on the target stay in place.
		/// </summary>
		protected int ApplyXML(DASHTargetSettings dtSettingsXML)
		{
			// Try to connect to the WMI server to make sure it is running
			ms.Connect();
			// Connect reports failure through IsConnected or an exception. Both end processing
			// before the target is changed.
			if (!ms.IsConnected)
			{
				// Fatal error, cannot connect to the WMI server
				throw new DASHConfigException((int)ReturnCode.WMIConnectionError,
				                              "Unable to successfully connect to the WMI provider.");
			}
			// Save off the mapping of role names and their corresponding CIM_Role paths
			Dictionary<string, string> dictRoles = new Dictionary<string, string>();
			// Roles are rebuilt when there is at least one user or at least one AD group.
			// Otherwise dictRoles stays empty, and the AD step below gets an empty map.
			if (((dtSettingsXML.Target.ADSettings != null &&
			    dtSettingsXML.Target.ADSettings.ADGroups != null && dtSettingsXML.Target.ADSettings.ADGroups.Length > 0) ||
			    ((dtSettingsXML.Target.Users != null) && dtSettingsXML.Target.Users.Length > 0)))
			{
				//Clear the Roles section if there is at least one role to be added
				ClearRoles();
				ClearVendorRoles();

				//Setup default roles(Admin, Operator, Read only)
				SetupDefaultRoles(ref dictRoles);
				SetupVendorDefaultRoles();
			}

			if ((dtSettingsXML.Target.Users != null) && (dtSettingsXML.Target.Users.Length > 0))
			{
				//Clear all user accounts before setting up a new set.
				ClearAccounts();

				int retCode = SetupAccounts(dtSettingsXML.Target.Users, ref dictRoles);
				if (retCode != 0)
				{
					Utility.Trace(string.Format("SetupAccounts failed with return status: {0}", (ReturnCode)retCode));
					return retCode;
				}
			}
			else
			{
				Utility.Trace("No users were defined in the XML file, so no CIM_Accounts will be created or modified.");
			}

			//Setup the CIM_AdminDomain if its XML data is present
			if (dtSettingsXML.Target.ADSettings != null)
			{
				int retCode = SetupVendorActiveDirectorySettings(dtSettingsXML.Target.ADSettings, ref dictRoles);
				if (retCode != 0)
				{
					Utility.Trace(string.Format("SetupVendorActiveDirectorySettings failed with return status: {0}", (ReturnCode)retCode));
					return retCode;
				}
			}
			else
			{
				Utility.Trace("'ACTIVEDIRECTORY' XML instance was not found in the XML file, so the target's Active Directory settings will not be modified.");
			}
			
			if (dtSettingsXML.Target.Global != null)
			{
				// Only traces security warnings. The requested global settings are still applied.
				CheckForSecureSetup(dtSettingsXML.Target.Global);

				int retCode = SetupVendorGlobalTargetSettings(dtSettingsXML.Target.Global);
				if (retCode != 0)
				{
					Utility.Trace(string.Format("SetupVendorGlobalTargetSettings failed with return status: {0}", (ReturnCode)retCode));
					return retCode;
				}
			}
			else
			{
				Utility.Trace("'GLOBAL' XML instance was not found in the XML file, so the target's global settings will not be modified.");
			}

			Utility.Trace("DASHConfig has successfully processed the XML configuration file");
			int ret = VerifySettings(dictRoles, dtSettingsXML);
			Utility.Trace(string.Format("VerifySettings returned status: {0}", (ReturnCode)ret));

			return ret;
		}

		#region Common logic

		/// <returns>return 0 for Success case and return 1 for Failure cases</returns>
		protected int VerifySettings(Dictionary<string, string> dictRoles,
		                                  DASHTargetSettings dtSettingsXML)
		{
			Utility.Trace("Verification of settings between WMI and XML data started.");

			// Read in the rest of the data from WMI

			DASHTargetSettings dtSettingsWMI = new DASHTargetSettings();
			// Fills a new, empty settings object from WMI, so the comparison sees only what the
			// target now reports.
			ReadDataFromWMI(ref dictRoles, dtSettingsWMI, dtSettingsXML.Target.ADSettings);

			int retVal = CompareXMLSettings(ref dictRoles, dtSettingsXML, dtSettingsWMI);
			Utility.Trace(string.Format("CompareXMLSettings returned status: {0}", (ReturnCode)retVal));

			return retVal;
		}

		/// <summary>
		/// Gets a reference to the only instance for the requested class.
		/// </summary>
		/// <param name="strClassName">The name of the class to get the single instance
		/// of.</param>
		/// <returns>A reference to a ManagementObject or null if the class did not exist
		/// or the number of instances were not equal to 1.</returns>
		protected ManagementObject GetSingleInstance(string strClassName)
		{
			// Returns null when there are zero or more than one instances. There is no try here,
			// so WMI errors reach the caller.
			ManagementObject obj = null;
			ManagementClass serviceClass = new ManagementClass(ms,
			                                                   new ManagementPath(strClassName),
			                                                   new ObjectGetOptions());

			ManagementObjectCollection collection = serviceClass.GetInstances();

			if (collection.Count == 1)
			{
				ManagementObjectCollection.ManagementObjectEnumerator enumerator = collection.GetEnumerator();
				enumerator.MoveNext();
				obj = (ManagementObject)enumerator.Current;
			}

			return obj;
		}

		/// <summary>
		/// Gets a reference to an instance by its "WHERE" clause.
		/// </summary>
		/// <param name="strClassName">The name of the class to get the single instance
		/// of.</param>
		/// <param name="strWhereClause">The WHERE clause to find the instance</param>
		/// <returns>A reference to a ManagementObject or null if the class did not exist
		/// or the number of instances were not equal to 1.
		/// Null will also be returned if a failure occurs.</returns>
		protected ManagementObject GetSingleInstance(string strClassName,
		                                          string strWhereClause)
		{
			ManagementObject obj = null;
			try
			{
				// strWhereClause is appended as is, so it must begin with a space, for example "
				// WHERE Name=\"Admin\"". Query errors are traced and give null, the same as a
				// missing or duplicate instance.
				string tagSql = "SELECT * from " + strClassName + strWhereClause;
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(ms, new ObjectQuery(tagSql));
				if (searcher != null)
				{
					ManagementObjectCollection collection = searcher.Get();
					if (collection != null)
					{
						// The query should only return 1 result.
						if (collection.Count == 1)
						{
							ManagementObjectCollection.ManagementObjectEnumerator enumerator = collection.GetEnumerator();
							enumerator.MoveNext();
							obj = (ManagementObject)enumerator.Current;
						}
					}
				}

				return obj;
			}
			catch (Exception ex)
			{
				Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
				return null;
			}
		}

		/// <summary>
		/// Every single method that makes use of passing in an embedded instance to another WMI method
		/// has to first convert that embedded instance into an XML representation of itself, this is done
		/// using System.Xml.Serialization.XmlSerializer.
		/// </summary>
		/// <param name="objectXml">The XML representation of the EmbeddedInstance structure</param>
		/// <param name="targetType">The structure the objectXml should be deserialized to.</param>
		protected object DeserializeFromXmlString(string objectXml, Type targetType)
		{
			object targetInstance = null;
			try
			{
				XmlSerializer xmlSrlzr = new XmlSerializer(targetType);
				XmlTextReader xmlTxtReader = new XmlTextReader(new StringReader(objectXml));
				// With no resolver, external resources named in the document are not fetched.
				xmlTxtReader.XmlResolver = null;
				targetInstance = xmlSrlzr.Deserialize(xmlTxtReader);
			}
			catch (Exception ex)
			{
				// Callers get null on any parse or type error.
				Utility.TraceException(ex);
				targetInstance = null;
			}

			return targetInstance;
		}

		protected string SerializeToXmlString(object targetInstance)
		{
			string embeddedInstXml = null;
			try
			{
				Type embeddedInstType = targetInstance.GetType();
				//First create blank XML namespace so that it doesn't come up in the embedded instance string
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				// An empty prefix mapped to an empty namespace keeps the xmlns:xsi and xmlns:xsd
				// attributes out of the embedded instance string.
				ns.Add("", "");
				XmlSerializer xmlSrlzr = new XmlSerializer(embeddedInstType);
				XmlWriterSettings xmlSettings = new XmlWriterSettings();
				// Leaves out the <?xml ...?> header, so the result is only the element.
				xmlSettings.OmitXmlDeclaration = true;
				StringWriter strXmlWriter = new StringWriter();
				using (XmlWriter xw = XmlWriter.Create(strXmlWriter, xmlSettings))
				{
					xmlSrlzr.Serialize(xw, targetInstance, ns);
				}
				// Read after the using block so the XmlWriter has flushed everything into the
				// StringWriter.
				embeddedInstXml = strXmlWriter.ToString();
			}
			catch (Exception ex)
			{
				Utility.TraceException(ex);
				embeddedInstXml = null;
			}

			return embeddedInstXml;
		}

		protected void ClearRoles()
		{
			// Every error is traced and swallowed, so ApplyXML goes on even if roles were not
			// cleared. Nothing happens unless both the authorization service and the computer
			// system are single instances.
			try
			{
				Utility.Trace("Clearing all of the current CIM_Role instances.");
				ManagementObject authService = GetSingleInstance("CIM_RoleBasedAuthorizationService");
				ManagementObject computer = GetSingleInstance("CIM_ComputerSystem");

				// Make sure the Authorization Service is also valid
				if (authService != null && computer != null)
				{
					ManagementObjectSearcher searcher = new ManagementObjectSearcher(ms, new ObjectQuery("SELECT * from CIM_Role"));
					if (searcher != null)
					{
						ManagementObjectCollection collection = searcher.Get();
						if (collection != null)
						{
							// Clear all detected roles
							foreach (ManagementObject roleObj in collection)
							{
								// Setup the method parameters
								ManagementBaseObject roleMethodParams = authService.GetMethodParameters("ModifyRole");
								if (roleMethodParams != null)
								{
									Utility.Trace(string.Format("Clearing CIM_Role: {0}", roleObj.Path.Path));
									// Each role is sent to ModifyRole with only Role and
									// RoleLimitedToTargets set. A failure on one role is traced,
									// and the loop goes on to the next role.
									roleMethodParams["Role"] = roleObj.Path.Path;
									roleMethodParams["RoleLimitedToTargets"] = new string[] { computer.Path.Path };
									uint ret = Convert.ToUInt32(authService.InvokeMethod("ModifyRole",
									                                                     roleMethodParams,
									                                                     null).Properties["ReturnValue"].Value);
									if (ret != 0)
									{
										Utility.Trace(string.Format("Error calling CIM_RoleBasedAuthorizationService.ModifyRole with CIM_Role: {0}",
										                           roleObj.Path.Path));
										Utility.Trace(string.Format("Modify Role returned error: {0}", ret.ToString()));
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
			}
		}

		protected void ClearAccounts()
		{
			try
			{
				Utility.Trace("Deleting all of the current CIM_Account instances.");
				// Query all userAccount instances
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(ms, new ObjectQuery("SELECT * from CIM_Account"));
				if (searcher != null)
				{
					ManagementObjectCollection collection = searcher.Get();
					if (collection != null)
					{
						// Delete all detected accounts
						foreach (ManagementObject accountObj in collection)
						{
							Utility.Trace(string.Format("Deleting CIM_Account: {0}", accountObj.Path.Path));
							try
							{
								// A failed delete is traced, and the loop goes on, so later
								// accounts are still removed.
								accountObj.Delete();
							}
							catch (Exception ex)
							{
								Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
			}
		}

		protected void SetupDefaultRoles(ref Dictionary<string, string> dictRoles)
		{
			Utility.Trace("Setting up the default roles...");
			ManagementObject authService = GetSingleInstance("CIM_RoleBasedAuthorizationService");
			// Make sure the Authorization Service is also valid
			if (authService != null)
			{
				// Loop through all roles in the Roles class and create the three roles(Administrator, Operator and ReadOnly)
				Roles roles = (Roles)this.DeserializeFromXmlString(Properties.Resources.Roles, 
				                                                   typeof(Roles));
				// A role whose CIM_Role with this Name is not found is skipped. It is then missing
				// from dictRoles, so users or groups that name it do not match it.
				foreach (Role role in roles.Items)
				{
					String strWhereClause = " WHERE Name=\"" + role.Name + "\"";
					ManagementObject mi = this.GetSingleInstance("CIM_Role", 
					                                             strWhereClause);
					if (mi != null)
					{
						Utility.Trace(string.Format("Attaching Role \"{0}\" to CIM_Role: {1}", role.CommonName, mi.Path.Path));
						mi.SetPropertyValue("CommonName", role.CommonName);
						mi.SetPropertyValue("ElementName", role.ElementName);
						try
						{
							// A failed Put is traced only. The role is still added to the map and
							// given privileges.
							mi.Put();
						}
						catch (Exception ex)
						{
							Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
						}
						String rolePath = string.Format("CIM_Role.CreationClassName=\"CIM_Role\",Name=\"{0}\"", 
						                                role.Name);
						// Keys are ElementName and values are paths built from Name. Add throws on
						// a duplicate ElementName, so the resource must not repeat one.
						dictRoles.Add(role.ElementName, rolePath);

						// Setup the method parameters
						ManagementBaseObject roleMethodParams = authService.GetMethodParameters("ModifyRole");
						if (roleMethodParams != null)
						{
							roleMethodParams["Role"] = mi.Path.Path;
							// Only the first Instance element of the role is sent as its
							// privileges.
							roleMethodParams["Privileges"] = new string[] { role.Instance[0].OuterXml };
							Utility.Trace(string.Format("Adding default privileges to CIM_Role: {0}", mi.Path.Path));
							uint ret = Convert.ToUInt32(authService.InvokeMethod("ModifyRole",
							                                                    roleMethodParams,
							                                                    null).Properties["ReturnValue"].Value);
							if (ret != 0)
							{
								Utility.Trace(string.Format("Error calling CIM_RoleBasedAuthorizationService.ModifyRole with CIM Role: {0}",
								                            mi.Path.Path));
								Utility.Trace(string.Format("Modify Role returned error: {0}", ret.ToString()));
							}
						}
					}
				}
			}
		}

		protected int SetupAccounts(DASHUser[] Users, ref Dictionary<string, string>dictRoles)
		{
			int iResult = 0;

			Utility.Trace("Setup the CIM_Account instances using the XML configuration file's USER nodes.");
			// Setup the CIM_Account instances
			ManagementObject accountService = GetSingleInstance("CIM_AccountManagementService");
			ManagementObject computer = GetSingleInstance("CIM_ComputerSystem");
			ManagementObject authService = GetSingleInstance("CIM_RoleBasedAuthorizationService");
			int identityInstance = 0;
			// Reused for each trace line. It holds no state between users.
			string traceMsg = null;
			// Setup the method parameters
			if (accountService != null && computer != null && authService != null)
			{
				#region Adding all valid user's to the target
				foreach (DASHUser user in Users)
				{
					// identityInstance counts only accounts created in this run; invalid users
					// that are skipped do not count. The loop stops once ten accounts exist, even
					// if valid users remain.
					if (identityInstance >= 10)
					{
						// Can only handle a max of 10 users in the OEMPrivilege list
						Utility.Trace("Too many users defined in the XML configuration file, only ten users can be defined.");
						break;
					}
					if (!this.ValidDASHUser(user, ref dictRoles))
					{
						if (!user.USERIDSpecified || (user.USERID.Length == 0))
						{
							traceMsg = "Invalid USERID specified. Instance is with a missing UserID";
						}
						else if ((user.USERID.Length == 1) && user.USERID.Equals(" ",
						                                                         StringComparison.InvariantCultureIgnoreCase))
						{
							traceMsg = "Invalid USERID specified.";
						}
						else
						{
							traceMsg = "Invalid USER instance found";
						}
						Utility.Trace("Create account skipped for <" + user.USERID + ">, " + traceMsg);
						continue;
					}

					// This block is to create CIM_Account instances
					ManagementBaseObject accountMethodParams = accountService.GetMethodParameters("CreateAccount");
					if (accountMethodParams != null)
					{
						traceMsg = string.Format("Creating CIM_Account for UserID: {0}", user.USERID);
						Utility.Trace(traceMsg);
						Account account = new Account(user);
						accountMethodParams["AccountTemplate"] = SerializeToXmlString(new EmbeddedInstance(account));
						accountMethodParams["System"] = computer.Path.Path;
						uint ret = Convert.ToUInt32(accountService.InvokeMethod("CreateAccount",
						                                                       accountMethodParams,
						                                                       null).Properties["ReturnValue"].Value);
						if (ret != 0)
						{
							traceMsg = string.Format("Error calling CIM_AccountManagementService.CreateAccount for UserID: {0}", user.USERID);
							Utility.Trace(traceMsg);
							traceMsg = string.Format("Create Account returned error: {0}", ret.ToString());
							Utility.Trace(traceMsg);
							iResult = 1;
							// Any failure ends the loop and returns 1. Accounts created earlier in
							// this run are not removed.
							break;
						}
					}
					else
					{
						Utility.Trace("Failed to get method parameters of CreateAccount.");
						iResult = 1;
						break;
					}

					// The count is raised before the lookups below. The first created account
					// looks up "Identity:1" and "User:1", the second "Identity:2" and "User:2",
					// and so on. These lookups find the new account only if the provider names its
					// instances with this same count. ClearAccounts runs before this method, so
					// the count starts at zero.
					identityInstance++;
					// This block is to assign roles for the particular user
					string[] arrOfRolePath = new string[user.Roles.Length];
					int j = 0;
					// Role names missing from dictRoles are dropped. For example, three roles with
					// two known names give j = 2, and the array is cut to two paths.
					foreach (DASHRole role in user.Roles)
					{
						string rolePath = null;
						if (dictRoles.TryGetValue(role.Value, out rolePath))
						{
							arrOfRolePath[j] = rolePath;
							j++;
						}
					}
					// With no known role, no roles are assigned, but the account is still enabled
					// or disabled below.
					if (j > 0)
					{
						Array.Resize(ref arrOfRolePath, j);
						traceMsg = string.Format("Assigning Role(s) to the CIM_Account for UserID: {0}", user.USERID);
						Utility.Trace(traceMsg);
						string identityName = string.Format("Identity:{0}", identityInstance);
						String strWhereClause = " WHERE InstanceID=\"" + identityName + "\"";
						ManagementObject mi = this.GetSingleInstance("CIM_Identity",
						                                             strWhereClause);
						if (mi != null)
						{
							// This block is to assign roles to user
							ManagementBaseObject assignRoleMethodParams = authService.GetMethodParameters("AssignRoles");
							if (assignRoleMethodParams != null)
							{
								assignRoleMethodParams["Identity"] = mi.Path.Path;
								assignRoleMethodParams["Roles"] = arrOfRolePath;
								uint ret = Convert.ToUInt32(authService.InvokeMethod("AssignRoles", assignRoleMethodParams, null).Properties["ReturnValue"].Value);
								if(ret != 0)
								{
									traceMsg = string.Format("Error calling CIM_RoleBasedAuthorizationService.AssignRoles for UserID: {0}", user.USERID);
									Utility.Trace(traceMsg);
									traceMsg = string.Format("Assign Roles returned error: {0}", ret.ToString());
									Utility.Trace(traceMsg);
									iResult = 1;
									break;
								}
							}
							else
							{
								Utility.Trace("Failed to get Method parameters of AssignRoles to update roles to user account");
								iResult = 1;
								break;
							}
						}
						else
						{
							Utility.Trace("Failed to get ManagementObject for CIM_Identity to assign roles to user account");
							iResult = 1;
							break;
						}
					}

					// This block is to enable/disable the user account
					string identinfo = string.Format("User:{0}", identityInstance);
					String strWhereCl = " WHERE Name=\"" + identinfo + "\"";
					ManagementObject accountMi = this.GetSingleInstance("CIM_Account",
					                                                    strWhereCl);
					if (accountMi != null)
					{
						ManagementBaseObject requestStateChangeMethodParams = accountMi.GetMethodParameters("RequestStateChange");
						if (requestStateChangeMethodParams != null)
						{
							string strChangingUser = null;
							if (user.ENABLE)
							{
								strChangingUser = "Enabling";
								// "2" is sent when ENABLE is true and "6" when it is false.
								requestStateChangeMethodParams["RequestedState"] = "2";
							}
							else
							{
								strChangingUser = "Disabling";
								requestStateChangeMethodParams["RequestedState"] = "6";
							}
							traceMsg = string.Format("{0} CIM_Account for UserID: {1}", strChangingUser, user.USERID);
							Utility.Trace(traceMsg);
							uint ret = Convert.ToUInt32(accountMi.InvokeMethod("RequestStateChange", requestStateChangeMethodParams, null).Properties["ReturnValue"].Value);
							if (ret != 0)
							{
								traceMsg = string.Format("Error calling CIM_Account.RequestStateChange for UserID: {0}", user.USERID);
								Utility.Trace(traceMsg);
								traceMsg = string.Format("Request State Change returned error: {0}", ret.ToString());
								Utility.Trace(traceMsg);
								iResult = 1;
								break;
							}
						}
						else
						{
							Utility.Trace("Failed to get method parameters for RequestStateChange to enable/disable user acccount.");
							iResult = 1;
							break;
						}
					}
					else
					{
						Utility.Trace("Failed to get CIM_Account to enable/disable user acccount.");
						iResult = 1;
						break;
					}
				}
				#endregion
			}
			else
			{
				Utility.Trace("Failed to get instance of CIM_AccountManagementService, CIM_ComputerSystem and CIM_RoleBasedAuthorizationService to Setup user acccounts.");
				iResult = 1;
			}
			return iResult;
		}

		protected bool ValidDASHUser(DASHUser user, ref Dictionary<string, string> dictRoles)
		{
			// Must have a value for both of these
			bool validUser = false;
			// A user is valid only if all three fields are specified, USERID and PASSWORD are
			// non-empty and not a single space, and at least one role name is in dictRoles. Only a
			// one-character " " is rejected; a string of several spaces passes.
			if (user.USERIDSpecified && user.PASSWORDSpecified && user.ENABLESpecified &&
			    (user.USERID.Length > 0) && (user.PASSWORD.Length > 0))
			{
				if ((user.USERID.Length == 1) && user.USERID.Equals(" ", StringComparison.InvariantCultureIgnoreCase))
				{
					// The USERID is a single space character, which is invalid
					return false;
				}
				if ((user.PASSWORD.Length == 1) && user.PASSWORD.Equals(" ", StringComparison.InvariantCultureIgnoreCase))
				{
					// The PASSWORD is a single space character, which is invalid
					return false;
				}

				// Do we have any roles for the user?
				if ((user.Roles != null) && (user.Roles.Length > 0))
				{
					// Lets go through and verify the roles for the user
					foreach (DASHRole role in user.Roles)
					{
						// A null role makes the user invalid, even if an earlier role matched.
						if(role.Value == null)
						{
							validUser = false;							
							Utility.Trace(string.Format("Invalid role specified for user <{0}>",user.USERID));
							break;
						}
						if (dictRoles.ContainsKey(role.Value))
						{
							// Found one valid role
							validUser = true;
						}
					}
				}
			}
			return validUser;
		}

		/// <summary>
		/// listRolesInUse is only read here. A known role already used by an earlier group makes
		/// this group invalid. Unknown role names are ignored, but at least one known role is
		/// needed.
		/// </summary>
		protected bool ValidADGroup(DASHADGroup adGroup, ref Dictionary<string, string> dictRoles, 
		                            ref List<string> listRolesInUse)
		{
			// Must have a value for both of these
			bool validADGroup = false;
			if (adGroup.GROUPNAMESpecified && adGroup.OBJECTSIDSpecified &&
			    (adGroup.GROUPNAME.Length > 0) && (adGroup.OBJECTSID.Length > 0))
			{
				if ((adGroup.GROUPNAME.Length == 1) && adGroup.GROUPNAME.Equals(" ", StringComparison.InvariantCultureIgnoreCase))
				{
					// The GROUPNAME is a single space character, which is invalid
					return false;
				}
				if ((adGroup.OBJECTSID.Length == 1) && adGroup.OBJECTSID.Equals(" ", StringComparison.InvariantCultureIgnoreCase))
				{
					// The OBJECTSID is a single space character, which is invalid
					return false;
				}

				// Do we have any roles for the group?
				if ((adGroup.Roles != null) && (adGroup.Roles.Length > 0))
				{
					// Lets go through and verify the roles for the user
					foreach (DASHRole role in adGroup.Roles)
					{
						if(role.Value == null)
						{
							validADGroup = false;
							break;
						}
						if (dictRoles.ContainsKey(role.Value))
						{
							if (listRolesInUse.Contains(role.Value))
							{
								Utility.Trace(string.Format("Error Role \"{0}\" already defined for previous Active Directory Group", role.Value));
								validADGroup = false;
								break;
							}
							validADGroup = true;
						}
					}
				}
			}
			return validADGroup;
		}

		/// <summary>
		/// This will check if the GlobalSettings has any secure setup and will check on the
		/// following scenarios:
		/// HTTPS support is being requested, but not an HTTPS client certificate path.
		/// HTTP support is being requested, but no an HTTPS client certificate path,
		///    which would allow an unsecure HTTP connection to WS-Management.
		/// </summary>
		/// <param name="gs"></param>
		protected void CheckForSecureSetup(GlobalSettings gs)
		{
			// Enforce a secure setup if HTTPS is being supported
			if ((gs.HTTPS != null) && gs.HTTPS.ENABLESUPPORTSpecified && gs.HTTPS.ENABLESUPPORT)
			{
				// HTTPS support being requested, but is there a certificate path to the client certificate
				if ((gs.HTTPS.ConsoleToTarget != null) && (gs.HTTPS.ConsoleToTarget.CertificatePath != null) &&
				    (gs.HTTPS.ConsoleToTarget.CertificatePath.Length > 0))
				{
					// Client certificate has been provided, now do we only allow secure HTTPS connections
					if ((gs.HTTP != null) && gs.HTTP.ENABLESUPPORTSpecified && gs.HTTP.ENABLESUPPORT &&
					    gs.HTTP.LIMITTODISCOVERYSpecified && !gs.HTTP.LIMITTODISCOVERY)
					{
						// Could allow an unsecured HTTP connection, so log the security error
						Utility.Trace(Properties.Resources.SecurityErrorHTTPS1);
						// Returns after the first warning. The second check is reached only when
						// no certificate path is given.
						return;
					}
				}
				else
				{
					// No HTTPS client certificate path provided
					if ((gs.HTTP != null) && gs.HTTP.ENABLESUPPORTSpecified && gs.HTTP.ENABLESUPPORT &&
					    gs.HTTP.LIMITTODISCOVERYSpecified && !gs.HTTP.LIMITTODISCOVERY)
					{
						Utility.Trace(Properties.Resources.SecurityErrorHTTPS2);
					}
				}
			}
		}
		#endregion
	}
}
