/*
 * Provisions the local management controller through the WelnelorBnxNS WMI namespace by mapping
 * the deserialized DASHTargetSettings onto WELNELOR_ WMI instances. ConfigureTarget points the
 * inherited scope at that namespace and delegates to the inherited ApplyXML. The overrides here
 * supply the vendor steps: writing global HTTP and HTTPS settings and the enablement state,
 * linking AD group SIDs to role identities, clearing and defaulting roles, and reading current
 * values back into a second DASHTargetSettings. CompareXMLSettings checks the XML against such a
 * readback, and AD groups line up between the two objects only through a count of the groups that
 * ValidADGroup accepts. Methods return 0 for success and 1 for failure, and most WMI write errors
 * are traced rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;

namespace DASHConfig
{
    /// <summary>
    /// A Configurator that works Broadcom's TruManage WMI.
    /// </summary>
    internal class WELNELORConfigurator : Configurator
    {
        public WELNELORConfigurator()
        {
            // The scope created here has no path until ConfigureTarget sets one.
            ms = new ManagementScope();

            if (ms == null)
            {
                throw new DASHConfigException(-5, "General .NET WMI error. Attempt to create a WMI ManagementScope instance failed.");
            }
        }

        /// <inheritdoc/>
        public override int ConfigureTarget(DASHTargetSettings dtSettingsXML)
        {
            // The namespace is on localhost, so only the controller of the computer running the
            // tool is configured.
            ms.Path = new ManagementPath("\\\\localhost\\root\\WelnelorBnxNS");

            return ApplyXML(dtSettingsXML);
        }


        /// <inheritdoc/>
        public override int CompareXMLSettings(ref Dictionary<string, string> dictRoles, DASHTargetSettings dtSettingsXML, DASHTargetSettings dtSettingsWMI)
        {
            // Returns 1 at the first mismatch and 0 when every checked value agrees. Only values
            // whose Specified flag is set in the XML are compared, so an omitted XML setting never
            // causes a mismatch. For example, an XML HTTP port of 623 checked against a WMI value
            // of 664 returns 1 before HTTPS or AD groups are examined.
            Utility.Trace("Comparing settings between WMI and XML");

            int nCompareResult = 1;

            if (dtSettingsXML.Target.Global.ENABLEDASHTARGETSpecified &&
                dtSettingsXML.Target.Global.ENABLEDASHTARGET != dtSettingsWMI.Target.Global.ENABLEDASHTARGET)
            {
                Utility.Trace("ENABLEDASHTARGET does not match between XML and WMI settings");

                return nCompareResult;
            }

            // When the XML has no HTTP block, the whole HTTP section is skipped; the HTTPS block
            // below follows the same rule.
            if (dtSettingsXML.Target.Global.HTTP != null)
            {
                if ((dtSettingsXML.Target.Global.HTTP.ENABLESUPPORTSpecified &&
                    dtSettingsXML.Target.Global.HTTP.ENABLESUPPORT != dtSettingsWMI.Target.Global.HTTP.ENABLESUPPORT) ||
                    (dtSettingsXML.Target.Global.HTTP.TCPIPPORTSpecified &&
                    dtSettingsXML.Target.Global.HTTP.TCPIPPORT != dtSettingsWMI.Target.Global.HTTP.TCPIPPORT) ||
                    (dtSettingsXML.Target.Global.HTTP.LIMITTODISCOVERYSpecified &&
                    dtSettingsXML.Target.Global.HTTP.LIMITTODISCOVERY != dtSettingsWMI.Target.Global.HTTP.LIMITTODISCOVERY))
                {
                    Utility.Trace("HTTP settings does not match between XML and WMI settings");

                    return nCompareResult;
                }
            }

            if (dtSettingsXML.Target.Global.HTTPS != null)
            {
                if ((dtSettingsXML.Target.Global.HTTPS.ENABLESUPPORTSpecified &&
                    dtSettingsXML.Target.Global.HTTPS.ENABLESUPPORT != dtSettingsWMI.Target.Global.HTTPS.ENABLESUPPORT) ||
                    (dtSettingsXML.Target.Global.HTTPS.TCPIPPORTSpecified &&
                    dtSettingsXML.Target.Global.HTTPS.TCPIPPORT != dtSettingsWMI.Target.Global.HTTPS.TCPIPPORT))
                {
                    Utility.Trace("HTTPS settings does not match between XML and WMI settings");

                    return nCompareResult;
                }
            }

            List<string> lstFoundRole = new List<string>();

            // Counts only the groups that ValidADGroup accepts, the same way ReadDataFromWMI fills
            // its group array. Index n here therefore means the n-th accepted group in both
            // objects, which holds only while both passes see the same groups and the same role
            // map.
            int nADGroupCount = 0;

            // A null XML group list is treated as empty, so no group comparison runs and the
            // method returns 0.
            foreach (DASHADGroup adgrp in dtSettingsXML.Target.ADSettings.ADGroups ?? new DASHADGroup[0])
            {
                if (ValidADGroup(adgrp, ref dictRoles, ref lstFoundRole))
                {
                    // A group with no OBJECTSID in the XML still advances the counter but is not
                    // compared.
                    if ((adgrp.OBJECTSIDSpecified) &&
                        (CompareObjectSID(dtSettingsWMI.Target.ADSettings.ADGroups[nADGroupCount].OBJECTSID, adgrp.OBJECTSID) == -1))
                    {
                        Utility.Trace("Object SID does not match between XML and WMI settings");

                        return nCompareResult;
                    }

                    nADGroupCount++;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns 0 when the two SID strings match and -1 otherwise. Two nulls count as a match;
        /// exactly one null is a mismatch.
        /// </summary>
        public int CompareObjectSID(string strWmiSid, string strXmlSid)
        {
            if (strWmiSid == null && strXmlSid == null)
            {
                return 0;
            }

            if (strWmiSid == null || strXmlSid == null)
            {
                return -1;
            }

            // When the lengths differ, zeros directly after each dash in the longer string are
            // skipped, so a zero-padded subauthority matches the plain one. For example, with
            // S-1-5-21-007 against S-1-5-21-7, the 00 after the last dash is skipped and 7 matches
            // 7, giving 0.
            bool hasPaddedSubAuthority = true;

            string strLong = strXmlSid, strShort = strWmiSid;

            // Equal lengths mean no padding is assumed, and the strings are compared character by
            // character.
            if (strWmiSid.Length == strXmlSid.Length)
            {
                hasPaddedSubAuthority = false;
            }
            else if (strWmiSid.Length > strXmlSid.Length)
            {
                strLong = strWmiSid;
                strShort = strXmlSid;
            }
            else
            {
                strLong = strXmlSid;
                strShort = strWmiSid;
            }

            // Cycle through each char
            int index = 0;
            bool isSkippingLeadingZeros = false;

            for (int i = 0; i < strLong.Length; i++)
            {
                if (hasPaddedSubAuthority)
                {
                    if (isSkippingLeadingZeros && strLong[i] == '0')
                    {
                        continue;
                    }
                    else
                    {
                        isSkippingLeadingZeros = false;
                    }
                }

                // index walks the shorter string in step with each character of the longer string
                // that is not skipped. Running past the end of the shorter string counts as a
                // mismatch.
                if (index >= strShort.Length || strLong[i] != strShort[index++])
                {
                    return -1;
                }

                // The flag is set only after the dash itself has been compared, so the skipping
                // applies to the characters that follow it.
                if (hasPaddedSubAuthority && strLong[i] == '-')
                {
                    isSkippingLeadingZeros = true;
                }
            }

            return 0;
        }

        /// <inheritdoc/>
        public override int ReadDataFromWMI(ref Dictionary<string, string> dictRoles, DASHTargetSettings dtSettingsWMI, ActiveDirectorySettings ads)
        {
            // nRetVal is never changed, so the method returns 0 whenever it returns normally.
            // Missing instances and failed queries leave the matching fields unset rather than
            // causing a failure.
            int nRetVal = 0;

            Utility.Trace("Reading Data from WMI.");

            // The service instance is read first because Target and Global are created only inside
            // this branch, and the HTTP and HTTPS blocks below write into them.
            ManagementObject objBRCMservice = GetSingleInstance("WELNELOR_OOBManagementService");

            if (objBRCMservice != null)
            {
                // RequestedState is compared by its string form, so only values that print as 2 or
                // 3 set ENABLEDASHTARGET; any other value leaves it unassigned here.
                object objRequestedState = objBRCMservice.GetPropertyValue("RequestedState");
                Utility.Trace("WELNELOR_OOBManagementService::RequestStateChange = " + objRequestedState);

                dtSettingsWMI.Target = new ManagementTarget();
                dtSettingsWMI.Target.Global = new GlobalSettings();

                // check for 2="Enabled"
                if (objRequestedState.ToString() == "2")
                {
                    dtSettingsWMI.Target.Global.ENABLEDASHTARGET = true;
                }
                else if (objRequestedState.ToString() == "3") // check for 3="Disabled"
                {
                    dtSettingsWMI.Target.Global.ENABLEDASHTARGET = false;
                }
            }

            ManagementObject objBRCMhttpsetting = GetSingleInstance("WELNELOR_OOBManagementHTTPSetting");

            if (objBRCMhttpsetting != null)
            {
                object objEnabled = objBRCMhttpsetting.GetPropertyValue("Enabled");
                Utility.Trace("WELNELOR_OOBManagementHTTPSetting::Enabled = " + objEnabled);

                dtSettingsWMI.Target.Global.HTTP = new HTTPSettings();
                // The direct cast expects a boolean property value; a null value throws out of
                // this method.
                dtSettingsWMI.Target.Global.HTTP.ENABLESUPPORT = (bool)objEnabled;

                object objPort = objBRCMhttpsetting.GetPropertyValue("Port");
                Utility.Trace("WELNELOR_OOBManagementHTTPSetting::Port = " + objPort);
                // The port is parsed from its string form into a 16-bit value. For example, 623
                // converts, but a value above 32767 throws OverflowException.
                dtSettingsWMI.Target.Global.HTTP.TCPIPPORT = Convert.ToInt16(objPort.ToString());

                object objWSIdentify = objBRCMhttpsetting.GetPropertyValue("WSIdentifyOnly");
                Utility.Trace("WELNELOR_OOBManagementHTTPSetting::WSIdentifyOnly = " + objWSIdentify);

                dtSettingsWMI.Target.Global.HTTP.LIMITTODISCOVERY = (bool)objWSIdentify;
            }

            // The same variable is reused for the HTTPS setting instance; HTTPS values are read
            // only when that instance exists.
            objBRCMhttpsetting = GetSingleInstance("WELNELOR_OOBManagementHTTPSSetting");

            if (objBRCMhttpsetting != null)
            {
                dtSettingsWMI.Target.Global.HTTPS = new HTTPSSettings();

                object objEnabled = objBRCMhttpsetting.GetPropertyValue("Enabled");
                Utility.Trace("WELNELOR_OOBManagementHTTPSSetting::Enabled = " + objEnabled);
                dtSettingsWMI.Target.Global.HTTPS.ENABLESUPPORT = (bool)objEnabled;

                object objPort = objBRCMhttpsetting.GetPropertyValue("Port");
                Utility.Trace("WELNELOR_OOBManagementHTTPSSetting::Port = " + objPort);
                dtSettingsWMI.Target.Global.HTTPS.TCPIPPORT = Convert.ToInt16(objPort.ToString());
            }

            ManagementObjectSearcher msSearcher;

            string strCurrObj = null;
            
            List<string> lstFoundRoles = new List<string>();

            int nADGroupCount = 0;

            // AD groups are always rebuilt from the groups passed in ads, not from WMI. WMI
            // supplies only the SID of each accepted group.
            dtSettingsWMI.Target.ADSettings = new ActiveDirectorySettings();
            DASHADGroup[] adGroups = ads.ADGroups ?? new DASHADGroup[0];
            // Sized for every group passed in, but filled only at the indexes of accepted groups,
            // in order. When some groups are rejected, the trailing slots stay null.
            dtSettingsWMI.Target.ADSettings.ADGroups = new DASHADGroup[adGroups.Length];

            foreach (DASHADGroup grp in adGroups)
            {
                if (ValidADGroup(grp, ref dictRoles, ref lstFoundRoles))
                {
                    if (dtSettingsWMI.Target.ADSettings.ADGroups[nADGroupCount] == null)
                    {
                        // A slot is created only for an accepted group, even if none of its roles
                        // yields a SID.
                        dtSettingsWMI.Target.ADSettings.ADGroups[nADGroupCount] = new DASHADGroup();
                    }

                    foreach (DASHRole role in grp.Roles)
                    {
                        // dictRoles maps a role name to the WMI object path that the ASSOCIATORS
                        // OF query starts from. Roles with no entry are skipped.
                        if (dictRoles.TryGetValue(role.Value, out strCurrObj))
                        {
                            ManagementObject objWELNELORInstance = null;
                            System.Text.StringBuilder sbQuery = new System.Text.StringBuilder("ASSOCIATORS OF {");
                            sbQuery.Append(strCurrObj);
                            sbQuery.Append("} WHERE ResultClass = WELNELOR_ADIdentity");

                            try
                            {
                                msSearcher = new ManagementObjectSearcher(ms, new ObjectQuery(sbQuery.ToString()));

                                if (msSearcher != null)
                                {
                                    ManagementObjectCollection adIdentityCollection = msSearcher.Get();

                                    // An identity is used only when exactly one is associated;
                                    // zero or several leave the SID unset. When a group has
                                    // several roles, each SID found overwrites the previous one,
                                    // so the last matching role wins.
                                    if ((adIdentityCollection != null) && (adIdentityCollection.Count == 1))
                                    {
                                        ManagementObjectCollection.ManagementObjectEnumerator moe = adIdentityCollection.GetEnumerator();
                                        moe.MoveNext();

                                        // Get the first instance (there will be only one instance of a particular role object)
                                        objWELNELORInstance = (ManagementObject)moe.Current;

                                        if (objWELNELORInstance != null)
                                        {
                                            object objSecurityID = objWELNELORInstance.GetPropertyValue("SecurityIdentifier");
                                            Utility.Trace("WELNELOR_ADIdentity::SecurityIdentifier = " + objSecurityID);

                                            dtSettingsWMI.Target.ADSettings.ADGroups[nADGroupCount].OBJECTSID = objSecurityID.ToString();
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Query failures are traced, and the loop moves on to the next
                                // role.
                                Utility.Trace(e.ToString());
                            }
                        }
                    }

                    nADGroupCount++;
                }
            }

            return nRetVal;
        }

        /// <inheritdoc/>
        protected override void ClearVendorRoles()
        {
            // Turns off AD authentication and blanks the SPN account password on the single AD
            // setting instance. Changes take effect only at Put, and a Put failure is traced, not
            // reported. If the instance is missing, nothing is changed.
            ManagementObject objBRCMADSettings = GetSingleInstance("WELNELOR_OOBManagementADSetting");

            if (objBRCMADSettings != null)
            {
                // Disable support for Domain Authentication
                Utility.Trace("Setting Active Directory support enablement to: False");
                objBRCMADSettings.SetPropertyValue("Enabled", false);

                Utility.Trace("Clearing target's Active Directory SPN Account Password");
                // Clear the password
                objBRCMADSettings.SetPropertyValue("Password", string.Empty);

                try
                {
                    objBRCMADSettings.Put();
                }
                catch (Exception ex)
                {
                    Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                }
            }
        }

        /// <inheritdoc/>
        protected override void SetupVendorDefaultRoles()
        {
            try
            {
                // Writes the fixed SID string S-0-0 into every WELNELOR_ADIdentity instance. Each
                // one is committed separately, so one failed Put does not stop the rest; a failure
                // of the query itself lands in the outer catch.
                ManagementObjectSearcher msSearcher = new ManagementObjectSearcher(ms, new ObjectQuery("SELECT * from WELNELOR_ADIdentity"));

                if (msSearcher != null)
                {
                    Utility.Trace("Setting all WELNELOR_ADIdentitys to their default values...");

                    ManagementObjectCollection mocADIdentityCollection = msSearcher.Get();

                    if (mocADIdentityCollection != null)
                    {
                        foreach (ManagementObject mo in mocADIdentityCollection)
                        {
                            Utility.Trace(string.Format("Adding default value to WELNELOR_ADIdentity: {0}", mo.Path.Path));
                            mo.SetPropertyValue("SecurityIdentifier", "S-0-0");

                            try
                            {
                                mo.Put();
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

        /// <summary>
        /// Uses the physical address of the first Ethernet interface that is up, as uppercase hex
        /// digits with no separators (for example 001A2B3C4D5E). Falls back to the machine name
        /// when no interface qualifies. The result depends on the order in which interfaces are
        /// enumerated.
        /// </summary>
        private string GetUniqueRealm()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet) &&
                    (networkInterface.OperationalStatus == OperationalStatus.Up))
                {
                    return networkInterface.GetPhysicalAddress().ToString();
                }
            }

            return System.Environment.MachineName;
        }

        /// <inheritdoc/>
        protected override int SetupVendorGlobalTargetSettings(GlobalSettings gs)
        {
            //  Method return value. 0 indicates success.
            int nMethodStatus = 0;

            // Temporary used for storing a certificate retrieved from the file.
            byte[] byNewCertificateData = null;

            // Settings are written in a fixed order: the HTTPS client certificate, the HTTPS
            // server settings, the HTTP settings, then the enablement state. A missing WMI
            // instance returns 1 at once and skips every later step, while Put failures are only
            // traced and do not change the result.
            ManagementObject objWELNELORService = null;

            if (gs.HTTPS != null)
            {
                Utility.Trace("Setup the HTTPS protocol settings.");

                // A null or empty path takes the else branch and is treated as "not specified"; a
                // path of exactly one space is treated the same way below.
                if ((gs.HTTPS.TargetToConsole != null) &&
                    (gs.HTTPS.TargetToConsole.CertificatePath != null) &&
                    (gs.HTTPS.TargetToConsole.CertificatePath.Length > 0))
                {
                    // Check if no file was specified! This is a valid path to specify no file, press on.
                    if ((gs.HTTPS.TargetToConsole.CertificatePath.Length == 1) &&
                        (gs.HTTPS.TargetToConsole.CertificatePath.Equals(" ", System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Utility.Trace("TargetToConsole Certificate file was not specified by XML file.");
                    }
                    else // File Path was specified, attempt to read it in
                    {
                        // Create a full path to the certificate
                        string strCertPath = null;

                        // If Path only contains the filename then insert current directory as certificate path
                        if (gs.HTTPS.TargetToConsole.CertificatePath.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1)
                        {
                            // Same rule as Main: only a name with no directory separator is
                            // resolved against the current directory.
                            strCertPath = System.IO.Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar + gs.HTTPS.TargetToConsole.CertificatePath;
                        }
                        else
                        {
                            strCertPath = gs.HTTPS.TargetToConsole.CertificatePath;
                        }

                        if (System.IO.File.Exists(strCertPath))
                        {
                            Utility.Trace("Loading TargetToConsole certificate file: " + strCertPath);

                            byNewCertificateData = System.IO.File.ReadAllBytes(strCertPath);
                        }
                        else
                        {
                            // A missing file is only traced. The empty array below is still
                            // written to TrustedCACertificate.
                            Utility.Trace(string.Format("TargetToConsole Certificate file \"{0}\" was specified, but could not be found by DASHConfig.", strCertPath));
                        }
                    }
                }
                else
                {
                    Utility.Trace("TargetToConsole Certificate file was not specified by XML file.");
                }

                objWELNELORService = GetSingleInstance("WELNELOR_OOBManagementHTTPSClientSetting");

                if (objWELNELORService != null)
                {
                    if (byNewCertificateData == null)
                    {
                        // Pass in an empty array instead of null.
                        byNewCertificateData = new byte[0];
                    }
                    else
                    {
                        Utility.Trace("TargetToConsole Certificate has been set");
                    }

                    // The TargetToConsole certificate goes to the HTTPS client setting and the
                    // ConsoleToTarget certificate to the HTTPS server setting. Both are written on
                    // every run that has an HTTPS block, even when no file was named.
                    objWELNELORService.SetPropertyValue("TrustedCACertificate", byNewCertificateData);

                    try
                    {
                        objWELNELORService.Put();
                    }
                    catch (Exception ex)
                    {
                        Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                    }
                }
                else
                {
                    Utility.Trace("Failed to get WELNELOR_OOBManagementHTTPSClientSetting to update TargetToConsole Certificate");

                    return 1;
                }

                // Reset data
                objWELNELORService = null;
                // Both are cleared so that the ConsoleToTarget step cannot reuse the
                // TargetToConsole bytes or instance.
                byNewCertificateData = null;

                if ((gs.HTTPS.ConsoleToTarget != null) &&
                    (gs.HTTPS.ConsoleToTarget.CertificatePath != null) &&
                    (gs.HTTPS.ConsoleToTarget.CertificatePath.Length > 0))
                {
                    // Check if no file was specified! This is a valid path to specify no file, press on.
                    if ((gs.HTTPS.ConsoleToTarget.CertificatePath.Length == 1) &&
                        (gs.HTTPS.ConsoleToTarget.CertificatePath.Equals(" ", System.StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Utility.Trace("ConsoleToTarget Certificate file was not specified by XML file.");
                    }
                    else // File Path was specified, attempt to read it in
                    {
                        // Create a full path to the certificate
                        string strCertPath = null;

                        // If Path only contains the filename then insert current directory as certificate path
                        if (gs.HTTPS.ConsoleToTarget.CertificatePath.IndexOf(System.IO.Path.DirectorySeparatorChar) == -1)
                        {
                            strCertPath = System.IO.Directory.GetCurrentDirectory() + System.IO.Path.DirectorySeparatorChar + gs.HTTPS.ConsoleToTarget.CertificatePath;
                        }
                        else
                        {
                            strCertPath = gs.HTTPS.ConsoleToTarget.CertificatePath;
                        }

                        if (System.IO.File.Exists(strCertPath))
                        {
                            Utility.Trace("Loading ConsoleToTarget certificate file: " + strCertPath);

                            byNewCertificateData = System.IO.File.ReadAllBytes(strCertPath);
                        }
                        else
                        {
                            Utility.Trace(string.Format("ConsoleToTarget Certificate file \"{0}\" was specified, but could not be found by DASHConfig.", strCertPath));
                        }
                    }
                }
                else
                {
                    Utility.Trace("ConsoleToTarget Certificate file was not specified by XML file.");
                }

                objWELNELORService = GetSingleInstance("WELNELOR_OOBManagementHTTPSSetting");

                if (objWELNELORService != null)
                {
                    Utility.Trace("Setting WELNELOR_OOBManagementHTTPSSetting information...");

                    // Enabled and Port are set only when flagged as specified. Without the flag,
                    // this method does not set those properties.
                    if (gs.HTTPS.ENABLESUPPORTSpecified)
                    {
                        objWELNELORService.SetPropertyValue("Enabled", gs.HTTPS.ENABLESUPPORT);
                        Utility.Trace("Setting HTTPS protocol enablement to: " + gs.HTTPS.ENABLESUPPORT.ToString());
                    }

                    if (gs.HTTPS.TCPIPPORTSpecified)
                    {
                        objWELNELORService.SetPropertyValue("Port", gs.HTTPS.TCPIPPORT);
                        Utility.Trace("Setting HTTPS TCP/IP port number to: " + gs.HTTPS.TCPIPPORT.ToString());
                    }

                    // Always ensure HTTPS has a unique realm. Overwrite whatever the hardware's default might be.
                    string strUniqueRealm = GetUniqueRealm();
                    // The realm is overwritten on every run regardless of any Specified flag, so
                    // the controller takes the host-specific value from GetUniqueRealm.
                    objWELNELORService.SetPropertyValue("Realm", strUniqueRealm);
                    Utility.Trace("Setting HTTPS Realm value to: " + strUniqueRealm);

                    if (byNewCertificateData == null)
                    {
                        // Pass in an empty array instead of null.
                        byNewCertificateData = new byte[0];
                    }
                    else
                    {
                        Utility.Trace("ConsoleToTarget Certificate has been set");
                    }

                    objWELNELORService.SetPropertyValue("TrustedCACertificate", byNewCertificateData);

                    try
                    {
                        objWELNELORService.Put();
                    }
                    catch (Exception ex)
                    {
                        Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                    }
                }
                else
                {
                    Utility.Trace("Failed to get WELNELOR_OOBManagementHTTPSSetting to update HTTPS Settings");

                    return 1;
                }
            }

            // HTTP is configured after HTTPS, so a failure to find the HTTPS instances returns 1
            // before any HTTP change is made.
            if (gs.HTTP != null)
            {
                Utility.Trace("Setup the HTTP protocol settings.");

                objWELNELORService = GetSingleInstance("WELNELOR_OOBManagementHTTPSetting");

                if (objWELNELORService != null)
                {
                    Utility.Trace("Setting WELNELOR_OOBManagementHTTPSetting information...");

                    if (gs.HTTP.ENABLESUPPORTSpecified)
                    {
                        objWELNELORService.SetPropertyValue("Enabled", gs.HTTP.ENABLESUPPORT);
                        Utility.Trace("Setting HTTP protocol enablement to: " + gs.HTTP.ENABLESUPPORT.ToString());
                    }

                    if (gs.HTTP.TCPIPPORTSpecified)
                    {
                        objWELNELORService.SetPropertyValue("Port", gs.HTTP.TCPIPPORT);
                        Utility.Trace("Setting HTTP TCP/IP port number to: " + gs.HTTP.TCPIPPORT.ToString());
                    }

                    // Always ensure HTTP has a unique realm. Overwrite whatever the hardware's default might be.
                    string strUniqueRealm = GetUniqueRealm();
                    objWELNELORService.SetPropertyValue("Realm", strUniqueRealm);
                    Utility.Trace("Setting HTTP Realm value to: " + strUniqueRealm);

                    // WSIdentifyOnly is the property that ReadDataFromWMI reads back as
                    // LIMITTODISCOVERY.
                    if (gs.HTTP.LIMITTODISCOVERYSpecified)
                    {
                        objWELNELORService.SetPropertyValue("WSIdentifyOnly", gs.HTTP.LIMITTODISCOVERY);
                        Utility.Trace("Setting HTTP to Discovery value to: " + gs.HTTP.LIMITTODISCOVERY.ToString());
                    }

                    try
                    {
                        objWELNELORService.Put();
                    }
                    catch (Exception ex)
                    {
                        Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                    }
                }
                else
                {
                    Utility.Trace("Failed to get WELNELOR_OOBManagementHTTPSetting to update HTTP Settings");

                    return 1;
                }
            }

            // Enablement is changed last, by invoking RequestStateChange rather than by writing a
            // property.
            if (gs.ENABLEDASHTARGETSpecified)
            {
                ManagementObject objBRCMman = GetSingleInstance("WELNELOR_OOBManagementService");

                if (objBRCMman != null)
                {
                    // Get the paramaters to execute the method
                    ManagementBaseObject methodParams = objBRCMman.GetMethodParameters("RequestStateChange");

                    if (methodParams != null)
                    {
                        string strStatus = null;

                        if (gs.ENABLEDASHTARGET)
                        {
                            strStatus = "Enabling";
                            // These are the same codes that ReadDataFromWMI maps back: "2" for
                            // enabled and "3" for disabled.
                            methodParams["RequestedState"] = "2";
                        }
                        else
                        {
                            strStatus = "Disabling";
                            methodParams["RequestedState"] = "3";
                        }

                        Utility.Trace(string.Format("{0} target management controller.", strStatus));

                        // Invoke the method
                        ManagementBaseObject outParams = objBRCMman.InvokeMethod("RequestStateChange", methodParams, null);

                        // outParams will contain the return value of the method
                        uint nRetVal = System.Convert.ToUInt32(outParams.Properties["ReturnValue"].Value);

                        // A nonzero return marks the method as failed but does not stop it, unlike
                        // a missing instance; the method then returns 1 at the end.
                        if (nRetVal != 0)
                        {
                            Utility.Trace("Error calling WELNELOR_OOBManagementService.RequestStateChange to change target enablement state to: " + gs.ENABLEDASHTARGET.ToString());
                            Utility.Trace("Request State Change returned error: " + nRetVal.ToString());

                            nMethodStatus = 1;
                        }
                    }
                    else
                    {
                        Utility.Trace("Failed to get method parameters for RequestStateChange");

                        nMethodStatus = 1;
                    }
                }
                else
                {
                    Utility.Trace("Failed to get WELNELOR_OOBManagementService to update Global Settings");

                    return 1;
                }
            }

            return nMethodStatus;
        }

        /// <inheritdoc/>
        protected override int SetupVendorActiveDirectorySettings(ActiveDirectorySettings ads, ref Dictionary<string, string> dictRoles)
        {
            // Returns 1 when a single associated identity comes back null or the AD setting
            // instance is missing, and 0 otherwise. Exceptions from queries and from Put are only
            // traced. When no groups are listed, nothing is written at all, including enablement
            // and password.
            int nRetVal = 0;

            Utility.Trace("Setup the Active Directory Settings using the XML configuration file's ACTIVEDIRECTORY node.");

            if ((ads.ADGroups != null) && (ads.ADGroups.Length > 0))
            {
                // Each role that is successfully linked is added here, and the same list is passed
                // to ValidADGroup for every later group.
                List<string> lstFoundRole = new List<string>();

                ManagementObject objWELNELORInstance;

                foreach (DASHADGroup grp in ads.ADGroups)
                {
                    if (ValidADGroup(grp, ref dictRoles, ref lstFoundRole))
                    {
                        foreach (DASHRole role in grp.Roles)
                        {
                            string strCurrObj = null;

                            // Roles with no entry, or a null path, in dictRoles are skipped
                            // silently.
                            if (dictRoles.TryGetValue(role.Value, out strCurrObj) && (strCurrObj != null))
                            {
                                objWELNELORInstance = null;
                                System.Text.StringBuilder strQuery = new System.Text.StringBuilder("ASSOCIATORS OF {");
                                strQuery.Append(strCurrObj);
                                strQuery.Append("} WHERE ResultClass = WELNELOR_ADIdentity");

                                try
                                {
                                    ManagementObjectSearcher msSearcher = new ManagementObjectSearcher(ms, new ObjectQuery(strQuery.ToString()));

                                    if (msSearcher != null)
                                    {
                                        ManagementObjectCollection adIdentityCollection = msSearcher.Get();

                                        // A role object with zero or several associated identities
                                        // is skipped without error.
                                        if ((adIdentityCollection != null) && (adIdentityCollection.Count == 1))
                                        {
                                            ManagementObjectCollection.ManagementObjectEnumerator moe = adIdentityCollection.GetEnumerator();
                                            moe.MoveNext();

                                            // Get the first instance (there will be only one instance of a particular role object)
                                            objWELNELORInstance = (ManagementObject)moe.Current;

                                            if (objWELNELORInstance != null)
                                            {
                                                Utility.Trace(string.Format("Associating Active Directory Group \"{0}\" with \"{1}\" DASH Role", grp.GROUPNAME, role.Value));
                                                // OBJECTSID is written as given. CompareObjectSID
                                                // later accepts a zero-padded subauthority when the
                                                // XML and WMI strings differ in length.
                                                objWELNELORInstance.SetPropertyValue("SecurityIdentifier", grp.OBJECTSID);

                                                try
                                                {
                                                    objWELNELORInstance.Put();
                                                }
                                                catch (Exception ex)
                                                {
                                                    Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                                                }

                                                // The role is recorded after the Put attempt,
                                                // whether or not Put succeeded.
                                                lstFoundRole.Add(role.Value);
                                            }
                                            else
                                            {
                                                Utility.Trace("Failed to get instance of AD Identity to associate AD Group.");

                                                return 1;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        Utility.Trace("Invalid ACTIVEDIRECTORY_GROUP instance is defined in the XML configuration file.");
                    }
                }

                // The AD setting instance is written after all group links, and only when at least
                // one group was listed.
                ManagementObject objWELNELORService = GetSingleInstance("WELNELOR_OOBManagementADSetting");

                if (objWELNELORService != null)
                {
                    // Set the Active Directory Enable state if in the XML file
                    if (ads.ENABLESUPPORTSpecified)
                    {
                        Utility.Trace("Setting Active Directory support enablement to: " + ads.ENABLESUPPORT.ToString());
                        objWELNELORService.SetPropertyValue("Enabled", ads.ENABLESUPPORT);
                    }

                    // Set SPNAccount password if specified in XML file
                    if (ads.SPNACCOUNT_PASSWORDSpecified)
                    {
                        // Without the Specified flag, this method does not set Password. The trace
                        // names only the SPN account, not the password.
                        objWELNELORService.SetPropertyValue("Password", ads.SPNACCOUNT_PASSWORD);
                        Utility.Trace(string.Format("Password of domain SPN account <{0}> set in the controller.", ads.ACTIVEDIRECTORY_SPNACCOUNT));
                    }

                    try
                    {
                        objWELNELORService.Put();
                    }
                    catch (Exception ex)
                    {
                        Utility.Trace(ex.ToString() + ex.StackTrace.ToString());
                    }
                }
                else
                {
                    Utility.Trace("Failed to instance of WELNELOR_OOBManagementADSetting to update SPN account details.");

                    nRetVal = 1;
                }
            }

            return nRetVal;
        }
    }
}
