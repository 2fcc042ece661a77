/*
 * Wraps Windows Firewall COM access for the installer. It reports whether the firewall exists, is
 * enabled and accepts exceptions, and it adds or disables two named inbound allow rules for the
 * tool's executable. State checks go through a manager object that the constructor creates once
 * and keeps in fwMgr, and every property re-reads LocalPolicy and CurrentProfile from it. The rule
 * methods ignore that field: each creates a fresh FwPolicy2 object, finds a rule by its fixed name
 * and changes the live firewall through it. The rule methods do not consult the state properties
 * themselves; AddFirewallSettings checks those first.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using NetFwTypeLib;

namespace ZaldaNor.Helpers

{
    public class FirewallHelper
    {
        /// <summary>
        /// Null when the manager type is not registered or cannot be created; every state property
        /// tests for this through IsFirewallInstalled.
        /// </summary>
        private INetFwMgr fwMgr;       
        /// <summary>
        /// The rule names are the lookup keys: add, remove and disable all match on them exactly,
        /// so renaming one leaves rules created under the old name untouched.
        /// </summary>
        private const string TCPRuleName = "Evritor Firmware Management Tool - inbound TCP";
        private const string UDPRuleName = "Evritor Firmware Management Tool - inbound UDP";

        /// <summary>        
        /// Default constructor for this class        
        /// </summary>
        public FirewallHelper()
        {
            // Create the FirewallManager object.            
            Type objectType = Type.GetTypeFromProgID("HNetCfg.FwMgr", false);

            // Passing false to GetTypeFromProgID returns null for an unregistered ProgID instead
            // of throwing, and each creation failure listed below is swallowed. On either path
            // construction still succeeds and fwMgr stays null.
            this.fwMgr = null;
            if (objectType != null)
            {
                try
                {
                    this.fwMgr = (INetFwMgr)Activator.CreateInstance(objectType);
                }
                catch (ArgumentException)
                {
                }
                catch (System.NotSupportedException)
                {
                }
                catch (System.Reflection.TargetInvocationException)
                {
                }
                catch (System.MissingMethodException)
                {
                }
                catch (System.MethodAccessException)
                {
                }
                catch (System.MemberAccessException)
                {
                }
                catch (System.TypeLoadException)
                {
                }
            }
        }

        /// <summary>        
        /// Enabled state        
        /// </summary>
        public Boolean IsFirewallEnabled
        {
            get
            {

                // IsFirewallInstalled is evaluated first and && short-circuits, so LocalPolicy is
                // never read through a null fwMgr.
                if (this.IsFirewallInstalled && this.fwMgr.LocalPolicy.CurrentProfile.FirewallEnabled == true)
                {
                    // Firewall is Enabled.  
                    return true;
                }
                else
                {
                    // Firewall is not enabled.  
                    return false;
                }
            }
        }

        /// <summary>         
        /// Installed or not       
        /// </summary>
        public Boolean IsFirewallInstalled
        {
            get
            {
                // Each access is a separate COM call, so LocalPolicy is fetched twice here and
                // again by whichever property called this one.
                if (this.fwMgr != null && this.fwMgr.LocalPolicy != null
                   && this.fwMgr.LocalPolicy.CurrentProfile != null)
                {
                    // Firewall installed.  
                    return true;
                }
                else
                {
                    // Firewall not installed.  
                    return false;
                }
            }
        }

        /// <summary>        
        /// Check whether we may add exceptions        
        /// </summary>
        public Boolean AppAuthorizationsAllowed
        {
            get
            {
                // The profile flag is phrased negatively, so a false value means exceptions are
                // allowed.
                if (this.IsFirewallInstalled && this.fwMgr.LocalPolicy.CurrentProfile.ExceptionsNotAllowed == false)
                {
                    // Exceptions Allows.   
                    return true;
                }
                else
                {
                    // Exceptions not Allowed.  
                    return false;
                }
            }
        }

        /// <summary>        
        ///UDP port for our application        
        /// </summary>
        public bool AddInboundRulesForUDPPort()
        {
            try
            {

                // Uses the newer policy object instead of fwMgr. If the ProgID is unregistered,
                // GetTypeFromProgID returns null and CreateInstance throws, and the catch turns
                // that into false.
                var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                // OfType skips collection items that do not cast to INetFwRule2, and
                // FirstOrDefault takes only the first name match.
                var DalnovelFWToolUDPRules = policy.Rules.OfType<INetFwRule2>().Where(x => x.Name == UDPRuleName).FirstOrDefault();
                if (DalnovelFWToolUDPRules != null)
                {
                    // Firwall Rule is already there in policy
                    //Enable it 
                    DalnovelFWToolUDPRules.Enabled = true;
                    // An existing rule is removed by name and rebuilt below, so rerunning the
                    // installer applies the current settings instead of keeping the old rule's
                    // settings.
                    policy.Rules.Remove(UDPRuleName);
                }
                //Add the rule in the Firewall
                var inboundRule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                inboundRule.Enabled = true;
                inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                inboundRule.Protocol = 17;//UDP
                inboundRule.Description = "Inbound UDP for Evritor Firmware Management Tool ";
                inboundRule.Name = UDPRuleName;
                // Every bit below the sign bit is set, so the rule is not limited to a subset of
                // the profile mask.
                inboundRule.Profiles = 0x7fffffff;
                inboundRule.InterfaceTypes = "All";
                string ApplicationPath = "";
                // The path follows the operating system's bitness, not the process's: on 64-bit
                // Windows the Program Files (x86) path is used.
                if (Environment.Is64BitOperatingSystem)
                {
                    ApplicationPath = @"C:\Program Files (x86)\Evritor\Evritor Firmware Management Tool\EvritorFirmwareManagementTool.exe";
                }
                else
                {
                    ApplicationPath = @"C:\Program Files\Evritor\Evritor Firmware Management Tool\EvritorFirmwareManagementTool.exe";
                }
                
                inboundRule.ApplicationName = ApplicationPath;
                policy.Rules.Add(inboundRule);


                // True means the rule was added. Any COM or activation error, such as access being
                // denied, returns false instead.
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public bool AddInboundRulesForTCPPort()
        {
            try
            {

                // Mirrors AddInboundRulesForUDPPort step for step, differing only in protocol 6,
                // the rule name and the description.
                var policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                // Case - Remove Rule                
                var DalnovelFWToolTCPRules = policy.Rules.OfType<INetFwRule2>().Where(x => x.Name == TCPRuleName).FirstOrDefault();
                if (DalnovelFWToolTCPRules != null)
                {
                    // Firwall Rule is already there in policy
                    //Enable it 
                    DalnovelFWToolTCPRules.Enabled = true;
                    policy.Rules.Remove(TCPRuleName);
                }
                //Add the rule in the Firewall
                var inboundRule = (INetFwRule2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                inboundRule.Enabled = true;
                inboundRule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                inboundRule.Protocol = 6;
                inboundRule.Description = "Inbound TCP for Evritor Firmware Management Tool ";
                inboundRule.Name = TCPRuleName;
                inboundRule.Profiles = 0x7fffffff;
                inboundRule.InterfaceTypes = "All";
                string ApplicationPath = "";
                if (Environment.Is64BitOperatingSystem)
                {
                    ApplicationPath = @"C:\Program Files (x86)\Evritor\Evritor Firmware Management Tool\EvritorFirmwareManagementTool.exe";
                }
                else
                {
                    ApplicationPath = @"C:\Program Files\Evritor\Evritor Firmware Management Tool\EvritorFirmwareManagementTool.exe";
                }
                inboundRule.ApplicationName = ApplicationPath;
                policy.Rules.Add(inboundRule);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        public bool DisableInboundRulesForTCPPort()

        {
            try
            {
                var policy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                // Disabling leaves the rule in the firewall. When no rule matches, nothing changes
                // and the method still returns true.
                var DalnovelFWToolTCPRules = policy2.Rules.OfType<INetFwRule2>().Where(x => x.Name == TCPRuleName).FirstOrDefault();
                if (DalnovelFWToolTCPRules != null)
                {
                    // Firwall Rule is already there in policy
                    //Disable it 
                    DalnovelFWToolTCPRules.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        public bool DisableInboundRulesForUDPPort()

        {
            try
            {
                var policy2 = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                // As in the TCP variant, only the first rule named UDPRuleName is disabled.
                var DalnovelFWToolUDPRules = policy2.Rules.OfType<INetFwRule2>().Where(x => x.Name == UDPRuleName).FirstOrDefault();
                if (DalnovelFWToolUDPRules != null)
                {
                    // Firwall Rule is already there in policy
                    //Disable it 
                    DalnovelFWToolUDPRules.Enabled = false;

                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Nested exception type that only forwards its message to Exception.
        /// </summary>
        public class FirewallHelperException : Exception
        {
            public FirewallHelperException(string message)
                : base(message)
            {
            }
        }
    }
}
