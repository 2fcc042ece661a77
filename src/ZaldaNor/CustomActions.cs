/*
 * Provides Windows Installer custom actions that use the Session only to write a log line and
 * return an ActionResult for the installer to act on. AddFirewallSettings walks through
 * FirewallHelper's checks and then adds the UDP rule followed by the TCP inbound rule.
 * CheckDiskSpaceAndiToolsInstalltion gates setup on free space on drive C and on a version read
 * from the registry, and it tells the user about a failed check with a message box.
 * CloseEPackFWTool kills running copies of the tool and deletes its registry key. The static
 * helpers below perform the checks and swallow most of their own exceptions.
 */
using System;
using System.Diagnostics;
using NetFwTypeLib;
using System.IO;
using System.Windows.Forms;
using ZaldaNor.Helpers;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;

namespace ZaldaNor
{
    public class CustomActions
    {
        [CustomAction]
        public static ActionResult AddFirewallSettings(Session session)
        {
            // Logged before the try, so a failure while logging is not converted into an
            // ActionResult.
            session.Log("Begin  AddFirewallSettings CustomAction");
            try
            {
                FirewallHelper helper = new FirewallHelper();
                if (helper != null)
                {
                    // Every path that finishes without an exception returns Success, whether or
                    // not rules were added, and the bool results of the two Add calls are not
                    // checked.
                    if (helper.IsFirewallInstalled)
                    {
                        
                        if (helper.IsFirewallEnabled)
                        {
                            // Rules are added only when the firewall is installed and enabled and
                            // the current profile permits exceptions.
                            if(helper.AppAuthorizationsAllowed)
                            {
                                helper.AddInboundRulesForUDPPort();
                                helper.AddInboundRulesForTCPPort();
                            }
                        }
                        else
                        {
                            return ActionResult.Success;
                        }
                    }
                    else
                    {
                        return ActionResult.Success;
                    }

                }
                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // Failure is returned only when an exception escapes, such as a COM error raised
                // by one of the helper's property reads.
                return ActionResult.Failure;

            }
        }

        [CustomAction]
        public static ActionResult CheckDiskSpaceAndiToolsInstalltion(Session session)
        {
            session.Log("Begin  CheckiToolsInstalltion and Disk Space Check CustomAction");
            try
            {
                // Disk space is checked first, so when both checks would fail only the disk
                // message is shown.
                if (CheckifDiskSpaceIsAvailable() == false)
                {
                    // DefaultDesktopOnly shows the box on the active desktop without an owner
                    // window.
                    MessageBox.Show("The disk space is less than 1GB.\nKindly make sure the Diskspace is  more than 1 GB." + "\n\n" + "The SetUp  would be aborted now.",
                                     "Evritor Firmware Management Tool Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                                     MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return ActionResult.Failure;
                }


                if (CheckIfiToolsIsInstalled() == false)
                {
                    MessageBox.Show("iTools is required to use Evritor Firmware Management Tool." + "\n" + "Please install iTools version 9.85 or higher." + "\n"
                        + "It can be downloaded from : https://downloads.example/downloads " + "\n" +
                        "Evritor Firmware Management Tool Setup  would be aborted now.",
                                     "Evritor Firmware Management Tool Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation,
                                     MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                    return ActionResult.Failure;
                }

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                // An unexpected exception yields UserExit here, unlike the Failure returned by
                // AddFirewallSettings.
                return ActionResult.UserExit;
            }
        }

        [CustomAction]
        public static ActionResult CloseEPackFWTool(Session session)
        {
            session.Log("Begin  CloseEPackFWTool CustomAction");
            try
            {
                // The process is stopped before its key is removed. Both helpers catch their own
                // exceptions, so a missing process or a missing key still gives Success.
                TerminateEPackFWTool();
                DeleteRegistryKeys();

                return ActionResult.Success;
            }
            catch (Exception ex)
            {
                return ActionResult.UserExit;
            }
        }

        private static void DeleteRegistryKeys()
        {
            try
            {
                // Opens the 32-bit registry view explicitly, so on 64-bit Windows this targets the
                // redirected WOW6432Node branch. DeleteSubKey throws when the key is absent or has
                // subkeys, and either case is swallowed below.
                RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKey(@"SOFTWARE\Evritor\EvritorFirmwareManagementTool");
            }
            catch (Exception ex)
            { 
            }
            
        }

        public static void TerminateEPackFWTool()
        {
            try
            {
                // GetProcessesByName expects a name without an extension, so .exe is stripped
                // first. An exception from one Kill leaves the loop, so any matches after it are
                // not killed.
                foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension("EvritorFirmwareManagementTool.exe")))
                {
                    proc.Kill();
                }
            }
            catch (Exception ex)
            {
                //ignore the exception
            }
        }
        public static bool CheckifDiskSpaceIsAvailable()
        {
            DriveInfo CDrive = new DriveInfo("C");
            // Integer division on the long byte count truncates to whole MiB before the value
            // widens to double. For example, 1,073,741,824 bytes gives 1024 and passes, while
            // 1,073,741,823 bytes gives 1023 and fails.
            double availableFreeSpace = CDrive.TotalFreeSpace / (1024 * 1024);
            if (availableFreeSpace >= 1024.00)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        public static bool CheckIfiToolsIsInstalled()
        {
            int majorVersionRequired = 9;
            int minorVersionRequired = 85;
            try
            {
                // Reads the key's default value. A missing key leaves rk null, and the resulting
                // exception lands in the catch and yields false.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Evritor\Install History\iTools");
                // Only the first two dot-separated parts are parsed, so 9.85.3 reads as 9 and 85.
                // A value with no dot or with a non-numeric part throws and also yields false.
                string[] versions = (rk.GetValue(null).ToString()).Split('.');
                int majorVersion = Int32.Parse(versions[0]);
                int minorVersion = Int32.Parse(versions[1]);
                // A higher major version passes whatever its minor. For example, 10.0 passes, 9.85
                // passes and 9.84 fails.
                if (majorVersion > majorVersionRequired)
                {
                    return true;
                }
                else if ((majorVersion == majorVersionRequired) && (minorVersion >= minorVersionRequired))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }


        }
    }
}
